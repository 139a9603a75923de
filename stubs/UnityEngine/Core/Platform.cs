// Stand-in for the Unity engine: Application, Debug, Screen, PlayerPrefs, SystemInfo and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class SpaceAttribute : Attribute { }
    /// <summary>Components that AddComponent adds first when the object lacks them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] Types;
        public RequireComponent(params Type[] types) { Types = types; }
    }
    public sealed class DisallowMultipleComponent : Attribute { }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }

    /// <summary>Log lines go to the console, warnings and errors marked as such.</summary>
    public static class Debug
    {
        static void Write(string kind, object message) => Console.WriteLine(kind == null ? $"{message}" : $"{kind}: {message}");
        public static void Log(object message) => Write(null, message);
        public static void LogFormat(string format, params object[] args) => Write(null, string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception in " + context, exception);
        /// <summary>
        /// Draws nothing, unlike Unity, where the line shows in the Scene view for a frame.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WSAPlayerX64, PS4, XboxOne }
    public enum NetworkReachability { ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum UserAuthorization { Microphone }

    public static class Application
    {
        public static event Action quitting;
        /// <summary>WindowsPlayer, the desktop target the code supports, unless BRITENEX_PLATFORM names another.</summary>
        public static RuntimePlatform platform => Enum.TryParse(Environment.GetEnvironmentVariable("BRITENEX_PLATFORM"), true, out RuntimePlatform p) ? p : RuntimePlatform.WindowsPlayer;
        /// <summary>BRITENEX_DATA_PATH, else ~/.britenex; made when missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("BRITENEX_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".britenex");
                Directory.CreateDirectory(p); return p;
            }
        }
        /// <summary>
        /// isEditor, isPlaying, version and productName are fixed here, unlike Unity, which reports
        /// the real run state and the project's version and product name settings.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => "1.0";
        public static string productName => "BriteNex";
        /// <summary>
        /// Always a local network and every authorization granted, unlike Unity, which reports the
        /// device's real network state and the user's answer.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool HasUserAuthorization(UserAuthorization mode) => true;
        /// <summary>Raises OnApplicationQuit and quitting, then destroys every scene object; the frame loop stops.</summary>
        public static void Quit()
        {
            if (Player.HasQuit) return;
            Engine.Broadcast("OnApplicationQuit", null);
            quitting?.Invoke();
            Player.HasQuit = true;
            foreach (var g in Engine.Objects.ToArray()) if (!g._destroyed && g._transform._parent == null) Engine.DestroyNow(g);
        }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }
    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080 screen, unlike Unity's current resolution; sleepTimeout is kept but
        /// changes nothing.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static string _file;
        static Dictionary<string, object> Values
        {
            get
            {
                // Prefs live in a tab-separated PlayerPrefs.txt under persistentDataPath, read
                // again when that path changes, unlike Unity, which stores them per platform, in
                // the registry on Windows.
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (_values != null && file == _file) return _values;
                _file = file; _values = new Dictionary<string, object>();
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file))
                    {
                        var p = line.Split('\t'); if (p.Length != 3) continue;
                        var k = Uri.UnescapeDataString(p[1]); var v = Uri.UnescapeDataString(p[2]);
                        _values[k] = p[0] == "i" ? int.Parse(v) : p[0] == "f" ? (object)float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : v;
                    }
                return _values;
            }
        }
        static T Get<T>(string key, T def) => Values.TryGetValue(key, out var v) && v is T t ? t : def;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        /// <summary>
        /// Only this writes the file, and Quit does not call it, unlike Unity, which also saves
        /// prefs on quitting.
        /// </summary>
        public static void Save() => File.WriteAllLines(Values == null ? null : _file, _values.Select(kv =>
            (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : kv.Value.ToString())));
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Derived from the machine name alone, so two machines with one name share it.
        /// </summary>
        public static string deviceUniqueIdentifier => BitConverter.ToString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").ToLowerInvariant();
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static float batteryLevel => -1f;
        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
    }
    public enum BatteryStatus { Unknown, Charging, Full }
}
