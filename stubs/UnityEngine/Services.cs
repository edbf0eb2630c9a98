// Stand-in for Unity's engine services: Time, Input, Debug, Application, Screen, PlayerPrefs, Resources, LayerMask.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD;
        internal static bool inFixed;
        internal static float frameDelta;

        /// <summary>1/60 s times timeScale in a frame; the fixed step inside FixedUpdate and physics.</summary>
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : frameDelta; } }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get { return (float)timeD; } }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static int frameCount;
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    /// <summary>Driven by the host through SetMousePosition, SetMouseButton, PressKey and SetAxis.</summary>
    public static class Input
    {
        static bool held, down, up;
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        /// <summary>Mouse position in screen pixels (0,0 at the bottom left).</summary>
        public static void SetMousePosition(Vector3 screen) { mousePosition = screen; }

        /// <summary>Holds or releases the left button; a press gives GetMouseButtonDown and a release
        /// GetMouseButtonUp for the next frame.</summary>
        public static void SetMouseButton(bool pressed)
        {
            if (pressed && !held) down = true;
            if (!pressed && held) up = true;
            held = pressed;
        }

        /// <summary>GetKeyUp(key) is true during the next frame.</summary>
        public static void PressKey(KeyCode key) { keysUp.Add(key); }

        /// <summary>The axis keeps this value until set again.</summary>
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void EndFrame()
        {
            down = up = false;
            keysUp.Clear();
        }

        internal static void Reset()
        {
            held = down = up = false;
            keysUp.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    /// <summary>Writes to Engine.Log (errors prefixed "Error: ", warnings "Warning: ").</summary>
    public static class Debug
    {
        public static void Log(object message) { Engine.Write(Convert.ToString(message)); }
        public static void LogError(object message) { Engine.Write("Error: " + message); }
        public static void LogException(Exception exception) { Engine.Write("Exception: " + exception); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxEditor = 16,
    }

    public static class Application
    {
        static string persistent = Path.Combine(Path.GetTempPath(), "stubs-persistent-" + Environment.ProcessId);
        static string created;

        /// <summary>Where the game's data lives (Unity's Assets folder); the host sets it.</summary>
        public static string dataPath { get; set; } = Environment.CurrentDirectory;

        /// <summary>Where saves go; the host sets it. PlayerPrefs reload from the new folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (created != persistent)
                {
                    Directory.CreateDirectory(persistent);
                    created = persistent;
                }
                return persistent;
            }
            set { persistent = value; }
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static void OpenURL(string url) { Engine.Write("OpenURL " + url); }

        public static void Quit()
        {
            Engine.Write("Quit");
            Engine.HasQuit = true;
        }
    }

    public static class Handheld
    {
        public static void StartActivityIndicator() { }
    }

    /// <summary>The device screen in pixels; cameras take their pixel size from it.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 720;
        public static int height { get; private set; } = 1280;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>Kept in persistentDataPath/PlayerPrefs.json; every change is written at once.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string loadedFrom;

        static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null || loadedFrom != File)
                {
                    loadedFrom = File;
                    values = System.IO.File.Exists(loadedFrom)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(loadedFrom))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static void Reset() { values = null; }
    }

    /// <summary>Layers by name: Unity's built-in ones and the game's.</summary>
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "BG", "block", "ball" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
    }

    /// <summary>Art and sound are blank placeholders: a sprite or clip asked for by name is a blank one of
    /// that name (the same object each time); there are no other assets.</summary>
    public static class Resources
    {
        static readonly Dictionary<(Type, string), Object> blanks = new Dictionary<(Type, string), Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Sprite) && typeof(T) != typeof(AudioClip)) return null;
            if (!blanks.TryGetValue((typeof(T), path), out Object blank))
            {
                blank = (Object)Activator.CreateInstance(typeof(T), true);
                blank.objName = Path.GetFileName(path);
                blanks[(typeof(T), path)] = blank;
            }
            return (T)blank;
        }

        /// <summary>No prefabs are kept as assets: the folder is empty.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }

        internal static void Reset()
        {
            blanks.Clear();
        }
    }
}
