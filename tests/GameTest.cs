using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Util;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the stand-in server on free loopback ports (its clock still unless asked) and the
/// Login scene as the example builds it, with its own PlayerPrefs and Player.log.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const string Zone = "Acro Rage Beta 1";
    protected readonly GameServer Server;

    protected GameTest(string version = "0.33", double tickSeconds = 3600)
    {
        Engine.Reset();
        string dir = Directory.CreateTempSubdirectory().FullName;
        PlayerPrefs.FilePath = Path.Combine(dir, "PlayerPrefs.json");
        UnityEngine.Debug.LogFile = Path.Combine(dir, "Player.log");
        Server = NewServer(version, tickSeconds);
        Environment.SetEnvironmentVariable("WEB_ROOT", $"http://127.0.0.1:{Server.WebPort}");
        Scenes.GamePort = Server.GamePort;
        SceneManager.Builder = Scenes.Build;
        Load("Login");
    }

    public void Dispose()
    {
        Engine.Reset();
        Server.Dispose();
    }

    /// <summary>A stand-in server on free ports; tried again when another socket took the web port first.</summary>
    protected static GameServer NewServer(string version, double tickSeconds = 1)
    {
        for (int tries = 1; ; tries++)
            try { return new GameServer(0, FreePort(), version, tickSeconds); }
            catch (HttpListenerException) when (tries < 5) { }
    }

    protected static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected static string Run(string command) => Player.Run(command);

    /// <summary>Loads a scene and runs the frame that starts it.</summary>
    protected static void Load(string scene)
    {
        Run("load " + scene);
        Player.Frames(0);
    }

    /// <summary>Runs frames (and the other players' events) until done holds, for at most five seconds.</summary>
    protected static void Until(Func<bool> done, params SmartFox[] others)
    {
        var deadline = DateTime.UtcNow.AddSeconds(5);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Player.Frames(0);
            foreach (var other in others) other.ProcessEvents();
        }
    }

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).First();

    /// <summary>The text of a shown text, input field or panel text by name, or null.</summary>
    protected static string Text(string name)
    {
        var g = GameObject.Find(name);
        return g?.GetComponent<Text>()?.text ?? g?.GetComponent<TextMeshProUGUI>()?.text ?? g?.GetComponent<InputField>()?.text ?? g?.GetComponent<TMP_InputField>()?.text;
    }

    protected static bool Shown(string name) => GameObject.Find(name) != null;

    protected static string Log => File.Exists(UnityEngine.Debug.LogFile) ? File.ReadAllText(UnityEngine.Debug.LogFile) : "";

    protected static void LoginAs(string name)
    {
        Run("type nameInput " + name);
        Run("click loginButton");
        Until(() => SceneManager.CurrentScene == "Lobby");
    }

    /// <summary>Logs in by name and loads the Game scene from the Lobby, as a player does.</summary>
    protected static GameSceneController EnterGame(string name)
    {
        LoginAs(name);
        Load("Game");
        Player.Frames(0.1);
        return Find<GameSceneController>();
    }

    /// <summary>Another player, on a SmartFox client of its own, logged into the same zone.</summary>
    protected SmartFox OtherPlayer(string name)
    {
        var sfs = new SmartFox();
        sfs.Connect(new ConfigData { Host = "127.0.0.1", Port = Server.GamePort, Zone = Zone });
        Until(() => sfs.IsConnected, sfs);
        sfs.Send(new LoginRequest(name));
        Until(() => sfs.LastJoinedRoom != null, sfs);
        return sfs;
    }

    protected static string Variable(SmartFox sfs, string name) => sfs.LastJoinedRoom.GetVariable(name)?.GetStringValue();
}
