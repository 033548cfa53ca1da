// Stand-in for the Unity engine (UnityEngine.dll): logging, application paths, resources, player
// preferences, JSON utility, colours, vectors, textures, WWW and scenes. Only what src/ calls, plus
// the host side (marked) used by the start and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object sync = new object();
        /// <summary>Host side: every line logged so far.</summary>
        public static readonly List<string> Lines = new List<string>();

        static void Write(string text)
        {
            lock (sync)
            {
                Lines.Add(text);
                Console.WriteLine(text);
            }
        }
        public static void Log(object message) { Write(Convert.ToString(message)); }
        public static void LogWarning(object message) { Write("[Warning] " + message); }
        public static void LogError(object message) { Write("[Error] " + message); }
        public static void LogException(Exception exception) { Write("[Exception] " + exception); }
    }

    public static class Application
    {
        static string dataRoot;
        internal static bool quitRequested;
        /// <summary>Host side: the URLs and files the program asked to open.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        /// <summary>Host side: puts the persistent data and the cache under one folder (tests).</summary>
        public static void SetDataRoot(string root) { dataRoot = root; }
        /// <summary>Host side: true once the program called Quit.</summary>
        public static bool IsQuitRequested { get { return quitRequested; } }

        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity, which builds this path from the company and product names, the
                // stub uses a fixed folder under local application data, or dataRoot/persistent
                // once SetDataRoot was called.
                return dataRoot != null ? Path.Combine(dataRoot, "persistent")
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PritaDex");
            }
        }
        public static string streamingAssetsPath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets"); } }
        public static string temporaryCachePath
        {
            get
            {
                string path = dataRoot != null ? Path.Combine(dataRoot, "cache") : Path.Combine(Path.GetTempPath(), "PritaDex");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static bool runInBackground { get; set; }
        public static void OpenURL(string url)
        {
            // Only logs and records the URL; unlike Unity, nothing opens in a browser.
            Debug.Log("OpenURL " + url);
            OpenedURLs.Add(url);
        }
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            // Only logs and sets the flag; unlike Unity, the process keeps running, so code after
            // a Quit call, such as a popup's Close, still runs.
            quitRequested = true;
        }
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        /// <summary>The object the host registered for the path, else a blank placeholder named after the path.</summary>
        public static Object Load(string path)
        {
            Object found;
            if (registry.TryGetValue(path, out found) && found != null) return found;
            // Unlike Unity, which returns null for a path with no resource, a missing path gives
            // an empty GameObject named after its last segment ("Prefabs/Popups/Quit" gives
            // "Quit"), registered so that later loads return the same object.
            var placeholder = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            Register(path, placeholder);
            return placeholder;
        }

        /// <summary>Host side: makes a GameObject the prefab for a path; it leaves the scene.</summary>
        public static GameObject Register(string path, GameObject prefab)
        {
            prefab.isAsset = true;
            registry[path] = prefab;
            Engine.UpdateActivation(prefab);
            return prefab;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Values.TryGetValue(key, out value) ? Convert.ToString(value) : defaultValue;
        }
        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            // A value stored by another setter is converted here (a string "abc" throws
            // FormatException, a float is rounded), whereas Unity gives defaultValue for a key of
            // another type.
            return Values.TryGetValue(key, out value) ? Convert.ToInt32(value) : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object value;
            return Values.TryGetValue(key, out value) ? Convert.ToSingle(value) : defaultValue;
        }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        /// <summary>
        /// Only this call writes the file; Unity also writes preferences when the application
        /// quits, but here values set without Save are lost when the process ends.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }

    /// <summary>Unity's JSON utility: the public and [SerializeField] fields, never properties.</summary>
    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Unlike Unity, a field whose custom class lacks [Serializable] is still
                // serialized here.
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized)
                    .Cast<MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }
    }

    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1); } }
        public bool Equals(Color o) { return r == o.r && g == o.g && b == o.b && a == o.a; }
        public override bool Equals(object o) { return o is Color && Equals((Color)o); }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1; }
        public static bool operator ==(Color x, Color y)
        {
            float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
        }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
        public static implicit operator Color32(Color c)
        {
            Func<float, byte> toByte = v => (byte)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
            return new Color32(toByte(c.r), toByte(c.g), toByte(c.b), toByte(c.a));
        }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public class ScriptableObject : Object { }
    public class Sprite : Object { }

    public class Animator : Behaviour
    {
        /// <summary>Host side: the triggers set so far, in order.</summary>
        public readonly List<string> Triggers = new List<string>();
        public void SetTrigger(string name) { Triggers.Add(name); }
    }

    public enum TextureFormat { RGB24 = 3 }

    /// <summary>A texture kept as pixels; EncodeToPNG writes a real PNG through System.Drawing.</summary>
    public class Texture2D : Object
    {
        readonly Color[,] pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            // format and mipChain are ignored, so the alpha set through SetPixel reaches the PNG,
            // although Unity's RGB24 has no alpha channel.
            pixels = new Color[width, height];
        }
        public void SetPixel(int x, int y, Color color) { pixels[x, y] = color; }
        public void Apply() { }
        public byte[] EncodeToPNG()
        {
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                // Unity's rows start at the bottom; the image's at the top.
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                    {
                        Color32 c = pixels[x, y];
                        bitmap.SetPixel(x, height - 1 - y, System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b));
                    }
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }

    /// <summary>Loads file URLs at once (the only ones the program asks for).</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly byte[] bytes;
        public string text { get { return bytes == null ? string.Empty : System.Text.Encoding.UTF8.GetString(bytes); } }
        public override bool keepWaiting { get { return false; } }
        public void Dispose() { }

        public WWW(string url)
        {
            // A file that cannot be read leaves the text empty.
            try { bytes = File.ReadAllBytes(new Uri(url).LocalPath); }
            catch (Exception) { }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Main" };
        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string name)
        {
            Debug.Log("LoadScene " + name);
            // Only renames the active scene; unlike Unity, no scene objects are unloaded or
            // loaded.
            active = new Scene { name = name };
        }
    }
}
