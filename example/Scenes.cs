// Does Unity's part (not Unity): builds the game's scenes as their scene files would, since no scene files
// are written here. Each script of a scene sits on a GameObject of its own, each of its serialized widget
// and panel fields is filled with a new object named after the field, and buttons and events are linked as
// the Inspector would link them. A scene of any other name, such as the Lobby, is empty.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes
{
    public static string Host = "127.0.0.1";
    public static int GamePort = 9933;

    public static void Build(string scene)
    {
        if (scene == "Login")
        {
            var login = Add<LoginSceneController>();
            login.host = Host;
            login.tcpPort = GamePort;
            login.loginButton.onClick.AddListener(login.OnLoginButtonClick);
            login.guestLoginButton.onClick.AddListener(login.OnGuestLoginButtonClick);
            login.authLoginButton.onClick.AddListener(login.OnAuthLoginButtonClick);
            login.registerButton.onClick.AddListener(login.OnRegisterButtonClick);
            login.authErrorText.gameObject.SetActive(false);
            Add<PlayerStatsUI>();
            Add<VersionChecker>().updateText.gameObject.SetActive(false);
            Add<MusicManager>().musicTracks = new[] { new AudioClip { name = "Track 1" }, new AudioClip { name = "Track 2" } };
            typeof(BackgroundColorCycler).GetField("colors", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Add<BackgroundColorCycler>(), new[]
            {
                new Color(1f, 0f, 0f), new Color(1f, 0.5f, 0f), new Color(1f, 1f, 0f),
                new Color(0f, 1f, 0f), new Color(0f, 0f, 1f), new Color(0.5f, 0f, 1f),
            });
            var warning = Add<WarningPanel>();
            warning.warningText.transform.parent = warning.transform;
            warning.gameObject.SetActive(false);
        }
        else if (scene == "Game")
        {
            var game = Add<GameSceneController>();
            // Each answer text sits inside its own vote button, and the vote buttons inside the voting round.
            for (int i = 1; i <= 20; i++)
            {
                int n = i;
                var button = new GameObject("Vote Button" + n).AddComponent<Button>();
                button.transform.parent = game.votingRound.transform;
                button.onClick.AddListener(() => game.SubmitVote(n));
                button.onClick.AddListener(() => game.AwardPoint(n));
                button.onClick.AddListener(() => game.UpdatePNTZForOwner(n));
                var answer = (TextMeshProUGUI)typeof(GameSceneController).GetField(n == 1 ? "output" : "Acronym" + n).GetValue(game);
                answer.text = "Waiting for answer...";
                answer.transform.parent = button.transform;
            }
            game.userName.transform.parent = game.BringItBack.transform;
            game.leavePanel.onLeaveGameConfirm.AddListener(game.OnLeaveButtonClick);
            foreach (var hidden in new[] { game.BringItBack, game.LCDDisplay, game.votingRound, game.leavePanel.gameObject })
                hidden.SetActive(false);
        }
    }

    static T Add<T>() where T : MonoBehaviour => (T)Fill(new GameObject(typeof(T).Name).AddComponent(typeof(T)));

    /// <summary>Fills the serialized widget, panel and event fields that the scene file would fill.</summary>
    static Component Fill(Component script)
    {
        for (var type = script.GetType(); type != typeof(Component); type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(script) != null) continue;
                if (field.FieldType == typeof(GameObject)) field.SetValue(script, new GameObject(field.Name));
                else if (typeof(Component).IsAssignableFrom(field.FieldType)) field.SetValue(script, Fill(new GameObject(field.Name).AddComponent(field.FieldType)));
                else if (field.FieldType == typeof(UnityEvent)) field.SetValue(script, new UnityEvent());
            }
        return script;
    }
}
