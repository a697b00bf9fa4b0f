using System;

/// <summary>
/// The answer of the sign-in and registration service.
/// </summary>
[Serializable]
public class AuthResponse
{
    public bool success;
    public string message;
    public string username;
    public int loonies;
    public int points;
    public int coins;
    public string special;
}
