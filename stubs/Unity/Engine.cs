// Stand-in for UnityEngine's services and drawing types (Debug, Time, Screen, Application, PlayerPrefs,
// Input, Texture2D, Material, Sprite, Camera, Canvas): the members the app's scripts and the example
// host call. It draws nothing. Not the Unity engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes that change only when assigned; Unity reports the real screen through
        /// read-only properties.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Gives the computer's name, so every copy on one machine shares it, unlike Unity's
        /// per-device identifier.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
    }

    public static class Application
    {
        /// <summary>
        /// A fixed, assignable path under the user profile; in Unity it is read-only and chosen by
        /// the platform and product.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "MapApp");
        public static bool isEditor { get { return false; } }
        public static bool runInBackground;
        /// <summary>Ends the host loop.</summary>
        public static void Quit() { StandInHost.quitRequested = true; }
    }

    /// <summary>A key/value store kept in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        public class Store
        {
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
        }

        static Store s_store;
        static string s_loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Store Values
        {
            get
            {
                if (s_store == null || s_loadedFrom != FilePath)
                {
                    s_loadedFrom = FilePath;
                    s_store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return s_store;
            }
        }

        /// <summary>Forgets what is in memory, so the next read comes from the file, as in a new process.</summary>
        internal static void Reload() { s_store = null; }

        public static void SetString(string key, string value) { Values.Strings[key] = value; }
        public static void SetInt(string key, int value) { Values.Ints[key] = value; }
        public static void SetFloat(string key, float value) { Values.Floats[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return Values.Strings.GetValueOrDefault(key, defaultValue); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.Ints.GetValueOrDefault(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.Floats.GetValueOrDefault(key, defaultValue); }

        /// <summary>
        /// Values reach the file only through this call, unlike Unity, which also writes
        /// PlayerPrefs to disk when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude, longitude, altitude;
        public double timestamp;
    }

    public class LocationService
    {
        internal bool started;
        internal LocationInfo? fix;
        public void Start() { started = true; }
        public LocationServiceStatus status
        {
            get { return !started ? LocationServiceStatus.Stopped : fix == null ? LocationServiceStatus.Initializing : LocationServiceStatus.Running; }
        }
        public LocationInfo lastData { get { return fix ?? default(LocationInfo); } }
    }

    public class Compass
    {
        public bool enabled;
        public float trueHeading;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        public static Vector3 acceleration;
        public static Compass compass = new Compass();
        public static LocationService location = new LocationService();
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        /// <summary>Takes the size from a PNG header; false for anything that isn't a PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(signature)) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            // Pixel data is not decoded, so every pixel stays default(Color), and JPG data is
            // refused; Unity decodes PNG and JPG images.
            m_pixels = new Color[width * height];
            return true;
        }

        public void SetPixel(int x, int y, Color color) { m_pixels[y * width + x] = color; }
        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge, whatever wrapMode holds;
        /// Unity repeats them when wrapMode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) { return m_pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)]; }

        /// <summary>Bilinear sample at normalised coordinates, texel centres at (i + 0.5) / size.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = GetPixel(x0, y0) * (1 - tx) + GetPixel(x0 + 1, y0) * tx;
            Color top = GetPixel(x0, y0 + 1) * (1 - tx) + GetPixel(x0 + 1, y0 + 1) * tx;
            return bottom * (1 - ty) + top * ty;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public int renderQueue = 2000;
        /// <summary>
        /// nameID is ignored and the texture always becomes mainTexture; Unity sets whichever
        /// shader property the ID names.
        /// </summary>
        public void SetTexture(int nameID, Texture texture) { mainTexture = texture; }
    }

    public class Renderer : Component
    {
        Material m_material;
        public Material material { get { return m_material ?? (m_material = new Material()); } set { m_material = value; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Sprite : Object
    {
        public Rect textureRect { get; private set; }

        /// <summary>Keeps the size of the sprite's rect; nothing is drawn.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { textureRect = rect };
        }
    }

    /// <summary>An orthographic camera looking down the z axis, turned about z by its rotation.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            return new Vector3(Screen.width / 2f + local.x * pixelsPerUnit, Screen.height / 2f + local.y * pixelsPerUnit, local.z);
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// UI positions are screen pixels here (the canvas sits at the screen centre), so the local
        /// point is the screen point less the rect's position.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }
}
