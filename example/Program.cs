// The start (not Unity): a console program that does Unity's part on the engine stand-in. It loads the
// Login scene, runs frames in real time and passes on a player's commands, one a line on standard input:
// type FIELD TEXT, click NAME [ARG], key KEYCODE, wait SECONDS, load SCENE, show. At the end of input it
// stops. Settings: GAME_PORT (9933) and WEB_ROOT (http://127.0.0.1:8080), the stand-in server's ports.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player
{
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double last;
    static bool quit;

    public static void Main()
    {
        Application.quitting += () => quit = true;
        Environment.SetEnvironmentVariable("WEB_ROOT", Environment.GetEnvironmentVariable("WEB_ROOT") ?? "http://127.0.0.1:8080");
        Scenes.GamePort = int.Parse(Environment.GetEnvironmentVariable("GAME_PORT") ?? "9933");
        SceneManager.Builder = Scenes.Build;
        SceneManager.LoadScene("Login");
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!quit && !lines.IsCompleted)
        {
            Frames(0);
            if (!lines.TryTake(out string line)) continue;
            try
            {
                Console.Write(Run(line));
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidCastException)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    /// <summary>Runs frames in real time for the given seconds, at least one.</summary>
    public static void Frames(double seconds)
    {
        double end = clock.Elapsed.TotalSeconds + seconds;
        do
        {
            Thread.Sleep(15);
            double now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)(now - last));
            last = now;
        } while (clock.Elapsed.TotalSeconds < end && !quit);
    }

    /// <summary>Carries out one command; returns what it prints.</summary>
    public static string Run(string line)
    {
        string[] words = line.Trim().Split(' ', 3);
        string arg = words.Length > 2 ? words[2] : null;
        switch (words[0])
        {
            case "type":
                var field = GameObject.Find(words[1]);
                if (field?.GetComponent<InputField>() is InputField input && input.interactable) input.text = arg ?? "";
                else if (field?.GetComponent<TMP_InputField>() is TMP_InputField tmpInput && tmpInput.interactable) tmpInput.text = arg ?? "";
                else return $"no input field {words[1]} to type in\n";
                return "";
            case "click":
                return Click(line.Trim().Substring(5).Trim());
            case "key":
                Input.Press(Enum.Parse<KeyCode>(words[1]));
                Frames(0);
                return "";
            case "wait":
                Frames(double.Parse(words[1], CultureInfo.InvariantCulture));
                return "";
            case "load":
                SceneManager.LoadScene(words[1]);
                Frames(0);
                return "";
            case "show":
                return Show();
            default:
                return "commands: type FIELD TEXT, click NAME [ARG], key KEYCODE, wait SECONDS, load SCENE, show\n";
        }
    }

    /// <summary>Presses a shown button, or calls a public method of a script of the scene, as a linked button does.</summary>
    static string Click(string what)
    {
        string[] words = what.Split(' ', 2);
        string name = words[0], arg = words.Length > 1 ? words[1] : null;
        try
        {
            var button = GameObject.Find(what)?.GetComponent<Button>();
            if (button != null)
            {
                if (!button.interactable) return $"{what} is not interactable\n";
                button.onClick.Invoke();
                return "";
            }
            foreach (var script in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                var method = script.GetType().GetMethods().FirstOrDefault(m => m.Name == name
                    && m.DeclaringType.Assembly == typeof(BasePanel).Assembly && m.GetParameters().Length == (arg == null ? 0 : 1));
                if (method == null) continue;
                method.Invoke(script, arg == null ? null : new[] { Convert.ChangeType(arg, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) });
                return "";
            }
        }
        catch (TargetInvocationException e)
        {
            UnityEngine.Debug.LogError(e.InnerException.ToString());
            return "";
        }
        return $"no button or script method {what}\n";
    }

    /// <summary>The scene's name, then each shown text, input field, button and panel with its text.</summary>
    static string Show()
    {
        var shown = new StringBuilder(SceneManager.CurrentScene + "\n");
        foreach (var g in Engine.Objects.Where(g => g.activeInHierarchy))
        {
            string text = g.GetComponent<Text>() is Text t ? t.text
                : g.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI tmp ? tmp.text
                : g.GetComponent<InputField>() is InputField input ? "[input] " + input.text
                : g.GetComponent<TMP_InputField>() is TMP_InputField tmpInput ? "[input] " + tmpInput.text
                : g.GetComponent<Button>() != null ? "[button]"
                : g.GetComponent<BasePanel>() != null || g.GetComponents<Component>().Length == 1 ? "[panel]"
                : null;
            if (text != null) shown.Append(g.name + ": " + text.TrimEnd('\n').Replace("\n", " | ") + "\n");
        }
        return shown.ToString();
    }
}
