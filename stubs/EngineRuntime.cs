// Stand-in for the Unity engine: time, screen, input, log, application, preferences, JSON and audio.
// The player sets time, screen size, platform, data folder and input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width = 540;
        public static int height = 960;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum KeyCode { None, Escape, F1, F2, F3, F4, F5, F6 }

    /// <summary>Touches, the mouse (which follows the first finger), the wheel and keys, all set by the player.</summary>
    public static class Input
    {
        static readonly List<Touch> fingers = new List<Touch>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector2 mouseScrollDelta { get; private set; }
        public static int touchCount { get { return fingers.Count; } }
        public static Touch[] touches { get { return fingers.ToArray(); } }
        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Only button 0 is known, tied to finger 0, and any other button gives false, while Unity
        /// reports the other mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && fingers.Any(t => t.fingerId == 0); }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && fingers.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Began);
        }

        /// <summary>Finger fingerId touches (Began) or moves to (Moved) a screen pixel.</summary>
        public static void SetFinger(int fingerId, Vector2 position)
        {
            int i = fingers.FindIndex(t => t.fingerId == fingerId);
            var touch = new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began };
            if (i >= 0)
            {
                touch.deltaPosition = position - fingers[i].position;
                touch.phase = fingers[i].phase == TouchPhase.Began ? TouchPhase.Began : TouchPhase.Moved;
                fingers[i] = touch;
            }
            else
            {
                fingers.Add(touch);
                fingers.Sort((a, b) => a.fingerId.CompareTo(b.fingerId));
            }
            if (fingerId == 0) mousePosition = position;
        }

        /// <summary>Finger fingerId leaves the screen: Ended for one frame.</summary>
        public static void LiftFinger(int fingerId)
        {
            int i = fingers.FindIndex(t => t.fingerId == fingerId);
            if (i < 0) return;
            var touch = fingers[i];
            touch.phase = TouchPhase.Ended;
            touch.deltaPosition = Vector2.zero;
            fingers[i] = touch;
        }

        public static void PressKey(KeyCode key) { keysDown.Add(key); }
        public static void Scroll(float deltaY) { mouseScrollDelta = new Vector2(0f, deltaY); }

        internal static void EndFrame()
        {
            keysDown.Clear();
            mouseScrollDelta = Vector2.zero;
            fingers.RemoveAll(t => t.phase == TouchPhase.Ended);
            for (int i = 0; i < fingers.Count; i++)
            {
                var t = fingers[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                fingers[i] = t;
            }
        }

        internal static void Clear()
        {
            fingers.Clear();
            keysDown.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static string persistentDataPath = "data";
        public static int targetFrameRate = -1;

        public static bool isEditor
        {
            get { return platform == RuntimePlatform.LinuxEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor; }
        }

        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }

        /// <summary>
        /// Only prints the link, while Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        /// <summary>Ends the run after this frame.</summary>
        public static void Quit() { EngineLoop.QuitRequested = true; }
    }

    public static class SystemInfo
    {
        public static int processorCount { get { return Environment.ProcessorCount; } }
    }

    /// <summary>Kept in prefs.json of the data folder; written by Save and on quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        internal static void Unload() { values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    /// <summary>Writes and reads the public fields (not properties) of serializable classes (System.Text.Json).</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// Only public fields are handled. Unlike Unity's JsonUtility, private fields marked
        /// SerializeField are left out, and public fields marked NonSerialized are still written.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Kind != JsonTypeInfoKind.Object) return;
                        for (int i = info.Properties.Count - 1; i >= 0; i--)
                        {
                            if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
                        }
                    }
                }
            }
        };

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }

    public class AudioClip : Object { }

    /// <summary>A device: plays nothing.</summary>
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) { }
    }
}
