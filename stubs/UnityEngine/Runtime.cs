// Stand-in for the rest of the Unity engine that the project calls: Time, Input, Debug, Application,
// PlayerPrefs, JsonUtility, Camera, RectTransformUtility, LineRenderer, textures and the inspector
// attributes. A plain replacement, one world unit a screen pixel, with no renderer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Input
    {
        private static bool held, down, up;

        /// <summary>Set by the host: the mouse's screen pixel.</summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetMouseButton(int button) => button == 0 && held;

        /// <summary>Set by the host: mouse button 0 pressed or released; the edge holds for the next frame.</summary>
        public static void SetMouseButton(bool pressed)
        {
            if (pressed == held)
                return;
            held = pressed;
            down = pressed;
            up = !pressed;
        }

        internal static void EndFrame()
        {
            down = false;
            up = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>The build's Version.</summary>
        public static string version => typeof(Application).Assembly.GetName().Version.ToString(3);

        /// <summary>There is no browser here: the URL is printed.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        /// <summary>Ends the program after this frame: every behaviour is disabled and destroyed.</summary>
        public static void Quit() => PlayerLoop.quitting = true;
    }

    /// <summary>Ints and strings in memory; Save writes them to one file in the working directory.</summary>
    public static class PlayerPrefs
    {
        public const string FileName = "PlayerPrefs.json";

        private class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        private static Store store;

        private static Store Data => store ?? (store = File.Exists(FileName)
            ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FileName))
            : new Store());

        public static int GetInt(string key, int defaultValue) =>
            Data.ints.TryGetValue(key, out int value) ? value : defaultValue;

        public static string GetString(string key, string defaultValue) =>
            Data.strings.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetInt(string key, int value) => Data.ints[key] = value;
        public static void SetString(string key, string value) => Data.strings[key] = value;
        public static void Save() => File.WriteAllText(FileName, JsonConvert.SerializeObject(Data));

        internal static void Reload() => store = null;
    }

    /// <summary>Newtonsoft.Json: keys that the JSON leaves out keep their initial values; bad JSON throws.</summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public class Camera : Component
    {
        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            new Vector3(position.x, position.y, transform.position.z + position.z);

        public Vector3 WorldToScreenPoint(Vector3 position) =>
            new Vector3(position.x, position.y, position.z - transform.position.z);
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(screenPoint.x - rect.position.x, screenPoint.y - rect.position.y);
            return true;
        }
    }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[0];

        public Color startColor;
        public Color endColor;

        public int positionCount
        {
            get { return positions.Length; }
            set { Array.Resize(ref positions, value); }
        }

        public void SetPositions(Vector3[] newPositions)
        {
            Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        }
    }

    public class Texture : Object
    {
    }

    public class RenderTexture : Texture
    {
        public void Release()
        {
        }
    }

    public enum TextureFormat
    {
        RGB24
    }

    public class Texture2D : Texture
    {
        private readonly int width;
        private readonly int height;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>There is no renderer: the screen is blank and nothing is read.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class SerializeField : Attribute
    {
    }
}
