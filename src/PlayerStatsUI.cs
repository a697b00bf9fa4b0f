/*
 * Shows player loonies, points, coins and special in TextMeshPro labels. The first instance to
 * wake becomes the static Instance, and any later copy destroys its own GameObject.
 * LoginSceneController calls the five-argument UpdateStats after a successful auth check.
 */
using UnityEngine;
using TMPro;

public class PlayerStatsUI : MonoBehaviour
{
    public TextMeshProUGUI looniesText;
    public TextMeshProUGUI pointsText;
    public TextMeshProUGUI coinsText;
    public TextMeshProUGUI specialText;
    public TextMeshProUGUI welcomeText;

    public static PlayerStatsUI Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void UpdateStats(int loonies, int points, int coins, string special, string username)
    {
        looniesText.text = "Loonies: " + loonies;
        pointsText.text = "Points: " + points;
        coinsText.text = "Coins: " + coins;
        specialText.text = "Welcome " + username + " (" + special + ") Coins: " + coins;
        welcomeText.text = "Welcome " + username + ")" + "\nPoints: " + points + "\nCoins: " + coins;
    }
    
    /// <summary>
    /// Same as the overload above, but with no username, so the special value takes its place in
    /// the welcome lines.
    /// </summary>
    public void UpdateStats(int loonies, int points, int coins, string special)
    {
        looniesText.text = "Loonies: " + loonies;
        pointsText.text = "Points: " + points;
        coinsText.text = "Coins: " + coins;
        specialText.text = "Special: " + special;
        welcomeText.text = "Welcome " + special + ")" + "\n Points: " + points + "Coins: " + coins;
    }
}
