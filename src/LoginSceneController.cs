/*
 * Runs the login screen in two stages: an HTTP check of username and password against an auth
 * endpoint, then a SmartFox connection and login that loads the Lobby scene. Guest login and plain
 * name login skip the HTTP stage and call InitializeSmartFox, then ConnectToSmartFox. Registration
 * posts JSON, then polls the auth endpoint until the new account verifies, and hands off to
 * VerifyPassword. The connect call stores the name in loginUsername because OnConnection reads it
 * only when the asynchronous connection event arrives. Stats from the server go to PlayerPrefs and
 * to PlayerStatsUI when one exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine.Networking;
using System.Collections;

public class LoginSceneController : BaseSceneController
{
    /// <summary>
    /// Passed as ConfigData.Debug when ConnectToSmartFox builds the connection settings.
    /// </summary>
    public bool debug;

    [Tooltip("SmartFox Server Info")]
    public string host = "game.example";
    public int tcpPort = 9933;
    public int httpPort = 8443;
    public string zone = "Acro Rage Beta 1";

    [Tooltip("UI Elements")]
    public InputField nameInput;
    public Button loginButton;
    public Button guestLoginButton;
    public Text errorText;
    
    /// <summary>
    /// Set before RegisterNewUser starts and cleared when it ends, so extra register clicks during
    /// a request are ignored.
    /// </summary>
    private bool isRegistering = false; // Track registration attempts
    
    [Header("Authentication UI")]
    public InputField authUsernameInput;
    public InputField authPasswordInput;
    public Button authLoginButton;
    public Button registerButton;
    
    public Text authErrorText;

    /// <summary>
    /// Filled from the auth reply inside VerifyPassword, then written to PlayerPrefs.
    /// </summary>
    private int coins;
    private string special;
    
    /// <summary>
    /// Blocks repeat guest clicks; only a failed connection or a login error clears it, since a
    /// successful login leaves the scene.
    /// </summary>
    private bool isGuestLoginInProgress = false;

    /// <summary>
    /// Null until the first InitializeSmartFox call, which gets it from gm.CreateSfsClient.
    /// </summary>
    private SmartFox sfs;
    private string loginUsername; // the name that OnConnection logs in with

    /// <summary>
    /// Focuses the username field, then prefills it from a saved name and shows any message left
    /// from a lost connection.
    /// </summary>
    void Start()
    {
        // ✅ Ensure the username field is focused at the start
        authUsernameInput.Select();
        // Select alone highlights the field; ActivateInputField also puts the caret in it for
        // typing.
        authUsernameInput.ActivateInputField();

        // ✅ Load saved username and highlight password field if a username exists
        if (PlayerPrefs.HasKey("SavedUsername"))
        {
            authUsernameInput.text = PlayerPrefs.GetString("SavedUsername");
            authPasswordInput.Select();
            authPasswordInput.ActivateInputField();
            // SavedUsername is only written after a successful auth login, so a returning player
            // has no register button.
            registerButton.gameObject.SetActive(false);
            Debug.Log($"🔄 Loaded saved username: {authUsernameInput.text}");
        }
     string savedMessage = gm.ConnectionLostMessage;
           // A null message leaves errorText as it was set in the scene.
           if (savedMessage != null)
        {
        errorText.text = savedMessage;
        }
        
        
    }
    

    public void OnGuestLoginButtonClick()
    {
        // A second click while a guest connect is pending returns here without creating another
        // name.
        if (isGuestLoginInProgress) return;
        isGuestLoginInProgress = true;

        // Random.Range with ints excludes the upper bound, so names run from Guest_1000 to
        // Guest_9998.
        string guestUsername = "Guest_" + UnityEngine.Random.Range(1000, 9999).ToString();
        
        PlayerPrefs.SetString("GuestUsername", guestUsername);
        PlayerPrefs.Save();
        
        nameInput.text = ""; // Force clear the input field

        Debug.Log($"👤 Guest username assigned: {guestUsername}");

        // InitializeSmartFox must come first, because ConnectToSmartFox returns early when sfs is
        // null.
        InitializeSmartFox();
        ConnectToSmartFox(guestUsername);
    }
    public void QuitApp()
    {
        Application.Quit();
        // The log runs after Quit is called; in the Unity Editor Quit is ignored, so this line is
        // still reached.
        Debug.Log("❌ Application.Quit() called - Closing application.");
        
    }
    
    public void OnLoginButtonClick()
    {
        string username = nameInput.text.Trim();

        // Checked after Trim, so " ab " becomes "ab", length 2, and is rejected.
        if (string.IsNullOrEmpty(username) || username.Length < 3)
        {
            ShowError("⚠️ Username must be at least 3 characters long.");
            return;
        }

        Debug.Log($"🔑 Attempting SmartFox login with username: {username}");

        InitializeSmartFox();
        ConnectToSmartFox(username);
    }

    /// <summary>
    /// Only checks that both fields are filled; the three-character rule is applied later, when
    /// VerifyPassword calls OnLoginButtonClick.
    /// </summary>
    public void OnAuthLoginButtonClick()
    {
        string username = authUsernameInput.text.Trim();
        // The password is trimmed too, so leading or trailing spaces are never sent.
        string password = authPasswordInput.text.Trim();
    
        Debug.Log($"🟢 AUTH username entered: {username}");
    
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            ShowAuthError("⚠️ Username and Password cannot be empty.");
            return;
        }

        StartCoroutine(VerifyPassword(username, password));
    }

    /// <summary>
    /// Posts the credentials as form fields, parses the AuthResponse and, on success, stores the
    /// stats, locks the auth controls and starts the SmartFox login through OnLoginButtonClick.
    /// </summary>
    IEnumerator VerifyPassword(string username, string password)
    {
        string serverURL = "https://game.example/auth/auth.php";

        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);

        using (UnityWebRequest request = UnityWebRequest.Post(serverURL, form))
        {
            yield return request.SendWebRequest();

            // Covers transport and HTTP errors only; a reached server that rejects the password
            // comes back as success false.
            if (request.result != UnityWebRequest.Result.Success)
            {
                ShowAuthError("❌ Server connection failed.");
                yield break;
            }

            // JsonUtility leaves fields whose keys are missing at their defaults, so a reply
            // without success reads as a failed login.
            AuthResponse response = JsonUtility.FromJson<AuthResponse>(request.downloadHandler.text);
            if (response.success)
            {
                string responseUsername = response.username;
                int loonies = response.loonies;
                int points = response.points;
                int coins = response.coins;
                string special = response.special;
                // These keys are capitalised; PlayerPrefs keys are case-sensitive, so the
                // lowercase keys from RegisterNewUser are separate entries.
                PlayerPrefs.SetInt("Loonies", loonies);
                PlayerPrefs.SetInt("Points", points);
                PlayerPrefs.SetInt("Coins", coins);
                PlayerPrefs.SetString("Special", special);
                PlayerPrefs.SetString("Username", responseUsername);
                PlayerPrefs.Save();

                // The null-conditional skips the update when no PlayerStatsUI has registered
                // itself.
                PlayerStatsUI.Instance?.UpdateStats(loonies, points, coins, special, responseUsername);
            }
            else
            {
                Debug.LogError("Auth Failed: " + request.downloadHandler.text);
            }
            
            
            string jsonResponse = request.downloadHandler.text;
            Debug.Log($"🔍 Server Response: {jsonResponse}");

            if (response.success)
            {
                authUsernameInput.interactable = false;
                authPasswordInput.interactable = false;
                guestLoginButton.gameObject.SetActive(false);
                registerButton.gameObject.SetActive(false);
                authLoginButton.gameObject.SetActive(false);
                loginButton.gameObject.SetActive(true);
                // Copied before OnLoginButtonClick, which reads nameInput.text; a name under three
                // characters is stopped there by ShowError.
                nameInput.text = authUsernameInput.text; // ✅ Copy username into game field

                // Only starts the connection and returns at once; the scene changes later in
                // OnLogin, so the lines below still run.
                OnLoginButtonClick();
                
                if (response.success)
                {
                    // These assign the class fields, not the locals declared in the earlier block.
                    coins = response.coins;
                    special = response.special;

                    // Stores the typed name, not response.username; Start reads this key on the
                    // next visit to prefill the field.
                    PlayerPrefs.SetString("SavedUsername", username);
                    PlayerPrefs.SetInt("Coins", coins);
                    PlayerPrefs.SetString("Special", special);
                    PlayerPrefs.Save();

                    Debug.Log("💾 Data saved to PlayerPrefs: Username, Coins, Special.");
                    authUsernameInput.interactable = false;
                    authPasswordInput.interactable = false;
                    guestLoginButton.gameObject.SetActive(false);
                    registerButton.gameObject.SetActive(false);
                    authLoginButton.gameObject.SetActive(false);
                    loginButton.gameObject.SetActive(true);
                    nameInput.text = authUsernameInput.text; // Copy username to login field
                    Debug.Log($"✅ Auth Login Successful: {response.username}");
                }
            }
            else
            {
                ShowAuthError($"❌ Login Failed: {response.message}");
            }
        }
    } 

    /// <summary>
    /// Deletes only these three keys; Loonies, Points and Username from VerifyPassword stay stored.
    /// </summary>
    public void ClearSavedData()
    {
        PlayerPrefs.DeleteKey("SavedUsername");
        PlayerPrefs.DeleteKey("Coins");
        PlayerPrefs.DeleteKey("Special");
        PlayerPrefs.Save();
        Debug.Log("🗑️ PlayerPrefs data cleared.");
    }

    public void OnRegisterButtonClick()
    {
        // isRegistering is set in the same call that starts the coroutine, so a second click in
        // the same frame already returns here.
        if (isRegistering) return;

        string username = authUsernameInput.text.Trim();
        string password = authPasswordInput.text.Trim();

        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
        {
            ShowAuthError("⚠️ Username and Password cannot be empty.");
            return;
        }

        if (username.Length < 3)
        {
            ShowAuthError("⚠️ Username must be at least 3 characters long.");
            return;
        }

        isRegistering = true; // Set registration flag
        StartCoroutine(RegisterNewUser(username, password));
    }


    /// <summary>
    /// Sends the new account as a JSON body; on success it stores the returned stats and starts
    /// ConfirmRegistrationAndLogin, which finishes the login on its own.
    /// </summary>
    IEnumerator RegisterNewUser(string username, string password)
    {
        isRegistering = true; 
        string serverURL = "https://game.example/auth/register.php";

        // Both values go through EscapeJson so a quote or backslash in them cannot end the JSON
        // string early.
        string jsonData = "{\"username\": \"" + EscapeJson(username) + "\", \"password\": \"" + EscapeJson(password) + "\"}";
        byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonData);

        Debug.Log($"📡 Sending registration request to {serverURL}");
        Debug.Log($"➡ JSON Payload for user: {username}");

        using UnityWebRequest request = new UnityWebRequest(serverURL, "POST");
        request.uploadHandler = new UploadHandlerRaw(jsonBytes);
        request.downloadHandler = new DownloadHandlerBuffer();
        // The JSON content type is needed here; the auth endpoint receives form fields instead.
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        // The button and flag are restored before yield break, because the reset at the end of the
        // method is skipped on this path.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"❌ HTTP Error: {request.error}");
            ShowError("❌ Server connection failed.");
            loginButton.interactable = true;
            isRegistering = false;
            yield break;
        }

        string jsonResponse = request.downloadHandler.text;
        Debug.Log($"📩 Server Response: {jsonResponse}");

        AuthResponse response = JsonUtility.FromJson<AuthResponse>(jsonResponse);

        // Server-reported failures reach the else branch and are shown through ShowError, not the
        // auth error text.
        if (response.success) 
        {
            Debug.Log($"✅ Registration Successful: {response.username}");
            PlayerPrefs.SetString("username", response.username);
            PlayerPrefs.SetInt("loonies", response.loonies);
            PlayerPrefs.SetInt("points", response.points);
            PlayerPrefs.SetString("special", response.special ?? "");
            PlayerPrefs.SetInt("coins", response.coins); // Save regular coins
            PlayerPrefs.Save();
            
            authUsernameInput.interactable = false;
            authPasswordInput.interactable = false;
            Debug.Log("🔒 Inputs disabled after successful registration.");

            // Runs as its own coroutine, so this method carries on at once and clears
            // isRegistering before the login completes.
            StartCoroutine(ConfirmRegistrationAndLogin(username, password));

            Debug.Log("🔄 Now attempting login after registration...");
      
            loginButton.interactable = true; 
   
            
            
            
        }
        else
        {
            Debug.LogError("❌ Registration Failed: " + response.message);
            ShowError("❌ " + response.message);
            loginButton.interactable = true; 
        }

        // Reached on both the success and the server-failure paths.
        isRegistering = false;
    }

    /// <summary>
    /// Backslashes are doubled first so the ones added for quotes are not doubled again: a"b
    /// becomes a\"b, while the reverse order would give a\\"b.
    /// </summary>
    private static string EscapeJson(string value)
    {
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
    
    /// <summary>
    /// Tries the auth endpoint up to 5 times, waiting 1.5 seconds before each, so it gives up after
    /// about 7.5 seconds of waiting plus request time.
    /// </summary>
    IEnumerator ConfirmRegistrationAndLogin(string username, string password)
    {
        Debug.Log("⏳ Waiting for database to recognize new user...");
        bool userExists = false;
        int attempts = 0;

        while (!userExists && attempts < 5)
        {
            yield return new WaitForSeconds(1.5f);  // Small wait before checking
            attempts++;

            using UnityWebRequest request = UnityWebRequest.PostWwwForm("https://game.example/auth/auth.php", "POST");
            // The form is built after the request so its encoded bytes can replace the body that
            // PostWwwForm set.
            WWWForm form = new WWWForm();
            form.AddField("username", username);
            form.AddField("password", password);

            request.uploadHandler.Dispose(); // the handler that PostWwwForm made, replaced by the form's
            request.uploadHandler = new UploadHandlerRaw(form.data);
            request.downloadHandler = new DownloadHandlerBuffer();
            // form.data holds URL-encoded fields, which this header declares.
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");

            yield return request.SendWebRequest();

            // A failed request and a success-false reply both just fall through to the next
            // attempt.
            if (request.result == UnityWebRequest.Result.Success)
            {
                AuthResponse response = JsonUtility.FromJson<AuthResponse>(request.downloadHandler.text);
                if (response.success)
                {
                    Debug.Log("✅ Database confirmed user exists! Proceeding with login...");
                    userExists = true;

                    // Now proceed with login
                    StartCoroutine(VerifyPassword(username, password));
                    // Stopping here keeps the not-found error below from showing; VerifyPassword
                    // checks the credentials again and starts the SmartFox login.
                    yield break;
                }
            }
        }

        if (!userExists)
        {
            Debug.LogError("🚨 User was not found in database after registration.");
            ShowError("❌ Login failed: User not found.");
        }
    }

    // ✅ Initialize SmartFox once
    void InitializeSmartFox()
    {
        // An existing client is reused only while connected or connecting; otherwise a new client
        // is created and given the listeners.
        if (sfs != null)
        {
            if (sfs.IsConnected || sfs.IsConnecting)
            {
                Debug.Log("✅ Already connected or connecting to SmartFox, skipping duplicate attempt.");
                return;
            }
        }

        Debug.Log("🔄 Initializing SmartFox client...");
        sfs = gm.CreateSfsClient();
        // Listeners go on before Connect is ever called, so the CONNECTION event is not missed.
        AddSmartFoxListeners();      // ✅ Register event listeners safely
    }



    // ✅ Connect to SmartFoxServer
    void ConnectToSmartFox(string username)
    {
        Debug.Log($"🔌 Connecting to SmartFoxServer with username: {username}");
        // Stored before any early return, so OnConnection always logs in with the name from the
        // latest call.
        loginUsername = username;

        if (sfs == null) 
        { 
            Debug.LogError("❌ SmartFox instance is null. Cannot connect!");
            return;
        }

        // A connected client raises no new CONNECTION event, so the login request is sent
        // directly.
        if (sfs.IsConnected)
        {
            Debug.Log("✅ Already connected to SmartFox, sending login...");
            sfs.Send(new LoginRequest(username));
            return;
        }

        ConfigData configData = new ConfigData
        {
            Host = host,
            Port = tcpPort,
            Zone = zone,
            Debug = debug
        };

        Debug.Log($"🔌 Attempting to connect to SmartFox: {configData.Host}:{configData.Port}");
        // Connect is asynchronous; its result arrives in OnConnection.
        sfs.Connect(configData);
    }





    
    // ✅ Register SmartFox event listeners
    void AddSmartFoxListeners()
    {
        if (sfs == null) return;
       
        Debug.Log("🔗 Adding SmartFox event listeners...");
        sfs.AddEventListener(SFSEvent.CONNECTION, OnConnection);
        sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        sfs.AddEventListener(SFSEvent.LOGIN, OnLogin);
        sfs.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
    }

    // ✅ Handle SmartFox connection
    void OnConnection(BaseEvent evt)
    {
        // The success flag decides whether to send the login or report a failed connection.
        if ((bool)evt.Params["success"])
        {
            Debug.Log("✅ Connected to SmartFoxServer.");
            
            string username = loginUsername;
            Debug.Log($"🔑 Sending SmartFox login request for: {username}");
            sfs.Send(new LoginRequest(username));
        }
        else
        {
            errorText.text = "❌ Connection failed. Is the server running?";
            // Cleared so the guest button works again after a failed connection.
            isGuestLoginInProgress = false;
        }
    }

    // ✅ Handle successful login
    void OnLogin(BaseEvent evt)
    {
        Debug.Log("✅ SmartFox Login Successful!");
        // Loaded only once SmartFox accepts the login, whichever button started it.
        SceneManager.LoadScene("Lobby");
    }

    // ✅ Handle login errors
    void OnLoginError(BaseEvent evt)
    {
        string message = (string)evt.Params["errorMessage"];
        ShowError("Login failed: " + message);
        // Lets a guest try again after the server refuses the login.
        isGuestLoginInProgress = false;
    }

    // ✅ Handle SmartFox disconnection
    void OnConnectionLost(BaseEvent evt)
    {
        // The reason is shown in both cases; a manual disconnect only skips the error log and
        // leaves sfs in place for reuse.
        string reason = (string)evt.Params["reason"];
        ShowError("Connection lost: " + reason);
        
        if (reason == ClientDisconnectionReason.MANUAL)
        {
            Debug.Log("🔌 Manual disconnect detected, keeping SmartFox initialized.");
            return;
        }
             
        Debug.LogError($"❌ SmartFoxServer connection lost: {reason}");
         
    }

    // ✅ Show errors in the UI
    void ShowError(string message)
    {
        // Writes to errorText, which is separate from authErrorText used by ShowAuthError.
        errorText.text = message;
        Debug.LogError(message);
    }

    // ✅ Override HideModals to satisfy BaseSceneController
    protected override void HideModals()
    {
        // Not needed in LoginSceneController but required by BaseSceneController
    }

    // ✅ Override RemoveSmartFoxListeners to match BaseSceneController
    protected override void RemoveSmartFoxListeners()
    {
        // Removes the same four handlers that AddSmartFoxListeners adds; the null check covers a
        // scene where no client was created.
        if (sfs != null)
        {
            sfs.RemoveEventListener(SFSEvent.CONNECTION, OnConnection);
            sfs.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            sfs.RemoveEventListener(SFSEvent.LOGIN, OnLogin);
            sfs.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
        }
    }

    private void ShowAuthError(string message)
    {
        authErrorText.text = message;
        // The error text object is switched on here, since it may start hidden.
        authErrorText.gameObject.SetActive(true);
        Debug.LogError(message);
    }
}
