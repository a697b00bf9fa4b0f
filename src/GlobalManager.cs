using UnityEngine;
using UnityEngine.SceneManagement;
using Sfs2X;
using Sfs2X.Core;

/// <summary>
/// Lives across scenes: holds the SmartFox client and processes its events every frame. When the
/// connection is lost it keeps a message naming the reason and goes back to the login screen.
/// </summary>
public class GlobalManager : MonoBehaviour
{
    private static GlobalManager instance;

    private SmartFox sfs;
    private string connectionLostMessage;

    public static GlobalManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("GlobalManager");
                instance = go.AddComponent<GlobalManager>();
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    /// <summary>
    /// The message of the last lost connection, given once: reading it clears it.
    /// </summary>
    public string ConnectionLostMessage
    {
        get
        {
            string message = connectionLostMessage;
            connectionLostMessage = null;
            return message;
        }
    }

    public SmartFox CreateSfsClient()
    {
        sfs = new SmartFox();
        sfs.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        return sfs;
    }

    public SmartFox GetSfsClient()
    {
        return sfs;
    }

    void Update()
    {
        // The login screen never processes events itself: its listeners fire from here.
        sfs?.ProcessEvents();
    }

    private void OnConnectionLost(BaseEvent evt)
    {
        connectionLostMessage = "Connection lost: " + (string)evt.Params["reason"];
        SceneManager.LoadScene("Login");
    }
}
