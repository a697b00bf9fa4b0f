// Stand-in for the Unity engine (not Unity): time, input, logging, saved preferences, JSON, maths, audio
// and the application, plain, with only the members that the game's scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode { Return, Escape, KeypadEnter }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        /// <summary>Holds a key down for the next frame: the example's key command.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }
    }

    /// <summary>Writes to a log file, as a Unity player writes Player.log; nothing goes to the screen.</summary>
    public static class Debug
    {
        public static string LogFile = "Player.log";

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);

        static void Write(string level, object message) => File.AppendAllText(LogFile, level + message + Environment.NewLine);
    }

    /// <summary>Kept in a JSON file, so that what is saved survives a restart.</summary>
    public static class PlayerPrefs
    {
        static string filePath = "PlayerPrefs.json";
        static Dictionary<string, string> prefs;

        public static string FilePath
        {
            get => filePath;
            set { filePath = value; prefs = null; }
        }

        static Dictionary<string, string> Prefs => prefs ??= File.Exists(filePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath))
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void SetString(string key, string value) => Prefs[key] = value;
        public static void SetInt(string key, int value) => Prefs[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => Prefs[key] = value.ToString(CultureInfo.InvariantCulture);
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var value) ? value : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) =>
            int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            float.TryParse(GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : defaultValue;

        public static void Save() => File.WriteAllText(filePath, JsonSerializer.Serialize(Prefs));
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json also fills public properties, while Unity's JsonUtility fills only
        /// serializable fields.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public static class Application
    {
        /// <summary>Raised by Quit: the example's loop ends on it.</summary>
        public static event Action quitting;

        /// <summary>
        /// Quit here only raises quitting. Unsaved PlayerPrefs are not written, while Unity saves
        /// them when the player quits.
        /// </summary>
        public static void Quit() => quitting?.Invoke();

        /// <summary>There is no browser here: prints the address it would open.</summary>
        public static void OpenURL(string url) => Console.WriteLine("Open URL: " + url);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color Lerp(Color a, Color b, float t) =>
            new Color(Mathf.Lerp(a.r, b.r, t), Mathf.Lerp(a.g, b.g, t), Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x; this.y = y;
        }
    }

    public class AudioClip : Object { }
    public class Texture2D : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f;

        /// <summary>
        /// Play makes no sound in this stub.
        /// </summary>
        public void Play() { }
    }

    public class Canvas : Component
    {
        /// <summary>
        /// ForceUpdateCanvases does nothing here, since there is no layout to rebuild.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
}
