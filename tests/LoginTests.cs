/*
 * Drives the login scene through guest login, login by name, account sign-in and registration, the
 * saved name, a lost connection and quitting. Accounts are created ahead of time by an HTTP POST
 * to the registration endpoint under WEB_ROOT. Refusals are checked through the error texts;
 * success by waiting for the Lobby scene and reading the name the client logged in with.
 */
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LoginTests : GameTest
{
    static void Register(string name, string password)
    {
        var web = new HttpClient();
        // The JSON is built by interpolation, so names and passwords passed here must not contain
        // quotes.
        string json = $"{{\"username\": \"{name}\", \"password\": \"{password}\"}}";
        // Blocks until the request finishes, so the account exists before the test goes on; the
        // response itself is not checked.
        web.PostAsync(System.Environment.GetEnvironmentVariable("WEB_ROOT") + "/auth/register.php", new StringContent(json, Encoding.UTF8, "application/json")).Wait();
    }

    [Fact]
    public void ShortNameIsRefusedOnTheShownScreen()
    {
        Run("type nameInput ab");
        Run("click OnLoginButtonClick");
        // Two letters is under the three-letter minimum; reading the error from the show dump
        // checks it is on the visible screen.
        Assert.Contains("errorText: ⚠️ Username must be at least 3 characters long.", Run("show"));
    }

    [Fact]
    public void GuestLoginEntersTheLobbyAndCanBeTriedAgainAfterAFailure()
    {
        var login = Find<LoginSceneController>();
        // No server listens on a free port, so the first guest login fails; restoring the port and
        // clicking again shows the button still works after a failure.
        login.tcpPort = FreePort();
        Run("click guestLoginButton");
        Until(() => Text("errorText") == "❌ Connection failed. Is the server running?");
        login.tcpPort = Server.GamePort;
        Run("click guestLoginButton");
        Until(() => SceneManager.CurrentScene == "Lobby");
        Assert.Matches(new Regex(@"^Guest_\d{4}$"), GlobalManager.Instance.GetSfsClient().MySelf.Name);
    }

    [Fact]
    public void LoginByNameEntersTheLobbyOrShowsTheServersRefusal()
    {
        // Bob is already logged in, so the server refuses the same name and its reason follows the
        // Login failed prefix.
        OtherPlayer("bob");
        Run("type nameInput bob");
        Run("click loginButton");
        Until(() => Text("errorText").StartsWith("Login failed: "));
        Assert.Equal("Login failed: The user name bob is already logged in", Text("errorText"));

        LoginAs("alice");
        Assert.Equal("alice", GlobalManager.Instance.GetSfsClient().MySelf.Name);
    }

    [Fact]
    public void LoginWithNoServerListeningShowsConnectionFailed()
    {
        Find<LoginSceneController>().tcpPort = FreePort();
        Run("type nameInput alice");
        Run("click loginButton");
        Until(() => Text("errorText") == "❌ Connection failed. Is the server running?");
    }

    [Fact]
    public void AccountSignInSavesTheStatsLocksTheFormAndLogsIn()
    {
        Register("carol", "secret");
        Run("type authUsernameInput carol");
        Run("type authPasswordInput wrong");
        Run("click authLoginButton");
        // A wrong password is refused first; the same form then signs in with the right one.
        Until(() => Text("authErrorText") == "❌ Login Failed: Invalid username or password.");

        Run("type authPasswordInput secret");
        Run("click authLoginButton");
        Until(() => Text("welcomeText") != "");
        // An account with no special status shows none in brackets and zero coins.
        Assert.Equal("Welcome carol (none) Coins: 0", Text("specialText"));
        Assert.False(Find<LoginSceneController>().authUsernameInput.interactable);
        // After sign-in the form is locked: the name field cannot be edited and the three login
        // buttons are hidden.
        Assert.False(Shown("registerButton") || Shown("authLoginButton") || Shown("guestLoginButton"));
        Assert.Equal("carol", Text("nameInput"));
        Until(() => SceneManager.CurrentScene == "Lobby");
        Assert.Equal("carol", PlayerPrefs.GetString("SavedUsername"));
        Assert.Equal("none", PlayerPrefs.GetString("Special"));
    }

    [Fact]
    public void EmptySignInFieldsShowTheirError()
    {
        Run("click authLoginButton");
        // Both fields are empty; the error is set at once, without waiting for a server.
        Assert.Equal("⚠️ Username and Password cannot be empty.", Text("authErrorText"));
    }

    [Fact]
    public void RegistrationCreatesTheAccountThenLogsInOnce()
    {
        OtherPlayer("bob");
        Run("type authUsernameInput bob");
        Run("type authPasswordInput pw");
        Run("click registerButton");
        // Bob exists in the database after registration, but the login that follows is refused
        // because bob is already logged in.
        Until(() => Log.Contains("Database confirmed user exists"));
        Player.Frames(1);
        // A further second runs so that a repeated login would show; exactly one refusal must
        // appear in the log.
        Assert.Single(Regex.Matches(Log, "Login failed: The user name bob is already logged in"));

        // The saved name hides the register button, so it is cleared and the scene reloaded before
        // registering dave.
        Run("click ClearSavedData");
        Load("Login");
        Run("type authUsernameInput dave");
        Run("type authPasswordInput pw");
        Run("click registerButton");
        Until(() => SceneManager.CurrentScene == "Lobby");
        Assert.Equal("dave", GlobalManager.Instance.GetSfsClient().MySelf.Name);
    }

    [Fact]
    public void RegistrationRefusesATakenOrShortName()
    {
        Register("erin", "pw");
        Run("type authUsernameInput erin");
        Run("type authPasswordInput pw2");
        Run("click registerButton");
        // A taken name is reported in errorText, not in the sign-in form's own error text.
        Until(() => Text("errorText") == "❌ Username already taken.");

        Run("type authUsernameInput ed");
        Run("click registerButton");
        // A two-letter name is refused locally and at once in the sign-in form's error text.
        Assert.Equal("⚠️ Username must be at least 3 characters long.", Text("authErrorText"));
    }

    [Fact]
    public void TheSavedNameFillsTheNextLoginScreenUntilCleared()
    {
        PlayerPrefs.SetString("SavedUsername", "frank");
        PlayerPrefs.Save();
        PlayerPrefs.FilePath = PlayerPrefs.FilePath; // read back from the file, as after a restart
        Load("Login");
        Assert.Equal("frank", Text("authUsernameInput"));
        // While a name is saved, the register button stays hidden.
        Assert.False(Shown("registerButton"));

        Run("click ClearSavedData");
        Load("Login");
        Assert.Equal("", Text("authUsernameInput"));
        Assert.True(Shown("registerButton"));
    }

    [Fact]
    public void ALostConnectionBringsBackTheLoginScreenWithItsReason()
    {
        LoginAs("gina");
        Server.Dispose();
        Until(() => SceneManager.CurrentScene == "Login");
        // One frame after the scene change lets the reason appear; the server closing gives the
        // reason unknown.
        Player.Frames(0);
        Assert.Equal("Connection lost: unknown", Text("errorText"));
    }

    [Fact]
    public void QuitAppEndsTheProgram()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Run("click QuitApp");
        Assert.True(quit);
    }
}
