// Stand-in for the Unity engine: not the engine, only the types the plug-in and its host use,
// with plain behaviour. Components live in one in-process scene; GUI calls are recorded for the
// host to read instead of being drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color clear => new Color(0f, 0f, 0f, 0f);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax => x + width;
        public float yMax => y + height;

        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;

        public bool Overlaps(Rect other) => other.xMax > x && other.x < xMax && other.yMax > y && other.y < yMax;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            return Byte(color.r) + Byte(color.g) + Byte(color.b);
        }

        private static string Byte(float channel) => Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => Source.Next(minInclusive, maxExclusive);
    }

    public enum KeyCode
    {
        F8 = 289,
        F9 = 290
    }

    public static class Time
    {
        // Seconds since the start; the host moves it on between frames.
        public static float time;
    }

    public static class Input
    {
        // Keys the host presses for the current frame and releases after it.
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public enum FindObjectsSortMode
    {
        None
    }

    public class Object
    {
        // Every live component of the scene.
        private static readonly List<Object> Live = new List<Object>();

        public string name;

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return Live.OfType<T>().ToArray();
        }

        /// <summary>
        /// This destroys at once and sends OnDestroy before returning. Unity delays destruction
        /// until the end of the current frame. The GameObject itself is not tracked, so only its
        /// components go.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Component each in gameObject.Components.ToArray())
                {
                    Destroy(each);
                }
            }
            else if (obj is Component component && Live.Remove(component))
            {
                component.gameObject.Components.Remove(component);
                component.SendMessage("OnDestroy");
            }
        }

        internal static void Add(Component component) => Live.Add(component);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        // Sends Awake right away, as Unity does.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            Components.Add(component);
            Add(component);
            component.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // Calls the method by name, private or not, as the player loop does.
        public void SendMessage(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        public static Camera main;
        public float fieldOfView = 60f;

        // A pinhole camera at its position looking along +z; z of the result is the depth and y
        // grows upwards from the bottom of the screen.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = position - transform.position;
            float focal = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector3(
                Screen.width * 0.5f + local.x / local.z * focal,
                Screen.height * 0.5f + local.y / local.z * focal,
                local.z);
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public class Texture2D : Object
    {
        public readonly int width;
        public FilterMode filterMode;
        private Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            _pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

        /// <summary>
        /// Coordinates outside the texture index the array directly, so they throw or read another
        /// row. Unity clamps or repeats them by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        // Nothing to upload without a graphics device.
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        /// <summary>
        /// The rect and pivot are dropped; Unity's sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool richText;
        public bool wordWrap;
        public int fontSize;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            richText = other.richText;
            wordWrap = other.wordWrap;
            fontSize = other.fontSize;
        }

        // Width from the longest line, height from the line count, both scaled by the font size.
        public Vector2 CalcSize(GUIContent content)
        {
            // With the default size of 13, "ab\ncde" gives a width of 3 × 13 × 0.55 = 21.45 and a
            // height of 2 × 13 × 1.25 = 32.5. Unity measures text from the font's own metrics
            // instead.
            string text = richText ? Regex.Replace(content.text, "<[^>]*>", "") : content.text;
            string[] lines = text.Split('\n');
            float size = fontSize > 0 ? fontSize : 13f;
            return new Vector2(lines.Max(line => line.Length) * size * 0.55f, lines.Length * size * 1.25f);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle toggle = new GUIStyle();
    }

    public static class GUI
    {
        public struct Drawn
        {
            public string kind;
            public Rect rect;
            public string text;
            public Color color;
            public bool enabled;
        }

        public static GUISkin skin = new GUISkin();
        public static Color color = new Color(1f, 1f, 1f);
        public static bool enabled = true;
        // The screen: what was drawn, in order. The host reads and clears it each frame.
        public static readonly List<Drawn> drawn = new List<Drawn>();
        // A click the host queues at a screen point; the enabled toggle under it takes it.
        public static Vector2? click;

        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", position, text);

        public static void Box(Rect position, GUIContent content) => Record("Box", position, content.text);

        public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
        {
            if (enabled && click.HasValue && position.Contains(click.Value))
            {
                value = !value;
                click = null;
            }
            Record("Toggle", position, text);
            return value;
        }

        private static void Record(string kind, Rect rect, string text)
        {
            drawn.Add(new Drawn { kind = kind, rect = rect, text = text, color = color, enabled = enabled });
        }
    }
}

namespace UnityEngine.UI
{
    public class Image
    {
        public Sprite sprite;
    }
}
