// Stand-in for Unity's runtime services: Debug, Time, Application, PlayerPrefs, JsonUtility, SystemInfo,
// Screen, Input, value types, textures and Ping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Debug
    {
        static void Write(string level, object message)
        {
            var line = level + message;
            lock (Host.Log)
            {
                Host.Log.Add(line);
                Console.WriteLine(line);
            }
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; set; }
    }

    public static class Application
    {
        /// <summary>Where Unity's Linux player keeps an app's data: under HOME.</summary>
        public static string persistentDataPath
        {
            get
            {
                var p = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/tmp", ".config/unity3d/welsaza/vrcontrol");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>The project's own version setting (Assembly-CSharp's informational version).</summary>
        public static string version => AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "Assembly-CSharp")
            .Select(a => a.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion).FirstOrDefault();

        /// <summary>
        /// Stored only; nothing here limits the frame rate as Unity does.
        /// </summary>
        public static int targetFrameRate { get; set; }
    }

    public static class PlayerPrefs
    {
        static string File => Path.Combine(Application.persistentDataPath, "prefs");

        static Dictionary<string, string> Load() => System.IO.File.Exists(File)
            ? System.IO.File.ReadAllLines(File).Select(l => l.Split(new[] { '\t' }, 2)).ToDictionary(p => Unescape(p[0]), p => Unescape(p[1]))
            : new Dictionary<string, string>();

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");

        /// <summary>
        /// Every write rewrites the prefs file at once, where Unity keeps changes in memory until
        /// PlayerPrefs.Save or quitting.
        /// </summary>
        static void Change(Action<Dictionary<string, string>> change)
        {
            lock (typeof(PlayerPrefs))
            {
                var d = Load();
                change(d);
                System.IO.File.WriteAllLines(File, d.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
            }
        }

        static string Get(string key) { lock (typeof(PlayerPrefs)) return Load().TryGetValue(key, out var v) ? v : null; }

        public static bool HasKey(string key) => Get(key) != null;
        public static string GetString(string key) => Get(key) ?? "";
        public static string GetString(string key, string defaultValue) => Get(key) ?? defaultValue;
        /// <summary>
        /// All values are stored as strings, so GetInt reads a key written by SetString if it
        /// parses; Unity keeps the types apart and gives 0 there.
        /// </summary>
        public static int GetInt(string key) => int.TryParse(Get(key), out var v) ? v : 0;
        public static void SetString(string key, string value) => Change(d => d[key] = value ?? "");
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static void DeleteKey(string key) => Change(d => d.Remove(key));
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => LitJson.JsonMapper.ToObject<T>(json);
    }

    public static class SystemInfo
    {
        /// <summary>Stable per machine: a hash of the machine id.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(id)).Select(b => b.ToString("x2")));
            }
        }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; }
        public static bool fullScreen { get; set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Completes at once and frees nothing, unlike Unity.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };
    }

    public static class Input
    {
        /// <summary>
        /// Always false: no mouse input is read here.
        /// </summary>
        public static bool GetMouseButton(int button) => false;
    }

    public class AsyncOperation
    {
        internal volatile bool done;
        public bool isDone => done;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x}, {y})";
    }

    public struct Rect
    {
        /// <summary>
        /// x and y are dropped and only the size is kept, where Unity's Rect keeps its position.
        /// </summary>
        public Rect(float x, float y, float width, float height) { size = new Vector2(width, height); }
        public Vector2 size { get; }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { ARGB32 = 5 }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Format and mipChain are ignored, and no pixel storage exists.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }

        /// <summary>Takes PNG or JPEG bytes (the size is read from the header); anything else returns false.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the dimensions are read from the header; no pixels are decoded, unlike Unity,
            // which fills the texture with the image.
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            if (data[0] != 0xFF || data[1] != 0xD8) return false;
            for (int i = 2; i + 9 < data.Length;)
            {
                if (data[i] != 0xFF) return false;
                int marker = data[i + 1], len = BigEndian(data, i + 2, 2);
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    height = BigEndian(data, i + 5, 2);
                    width = BigEndian(data, i + 7, 2);
                    return true;
                }
                i += 2 + len;
            }
            return false;
        }

        static int BigEndian(byte[] d, int at, int n)
        {
            int v = 0;
            for (int i = 0; i < n; i++) v = (v << 8) | d[at + i];
            return v;
        }
    }

    public class Animator : Behaviour { }
    public class AudioSource : Behaviour { }

    /// <summary>A real ICMP echo, sent in the background.</summary>
    public class Ping
    {
        volatile bool finished;
        public Ping(string address)
        {
            Task.Run(() =>
            {
                try
                {
                    var reply = new System.Net.NetworkInformation.Ping().Send(address, 1000);
                    time = reply.Status == System.Net.NetworkInformation.IPStatus.Success ? (int)reply.RoundtripTime : -1;
                }
                catch (Exception) { time = -1; }
                finished = true;
            });
        }
        public bool isDone => finished;
        public int time { get; private set; } = -1;
        public void DestroyPing() { }
    }
}
