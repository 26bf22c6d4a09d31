// Stand-in for the Unity engine, which can't be had here: only the members that the plug-in, its example
// and its tests call, behaving as the engine does where the plug-in relies on it. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#pragma warning disable CS0660, CS0661

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }
    public enum LightType { Point }
    public enum LightShadows { None }

    public class Object
    {
        static int _ids;
        readonly int _id = ++_ids;
        internal bool _destroyed;

        public int GetInstanceID() => _id;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => Alive(a) ? (object)a == b : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        static bool Alive(Object o) => (object)o != null && !o._destroyed;

        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object =>
            Component.Live.Where(c => c.gameObject.activeSelf).OfType<T>().ToArray();

        /// <summary>
        /// Destruction happens at once in this stub, running OnDisable and OnDestroy before Destroy
        /// returns, unlike Unity, which destroys at the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o != null)
                o.Kill();
        }

        internal virtual void Kill() => _destroyed = true;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// The name is dropped in this stub; Unity keeps it as the object's name.
        /// </summary>
        public GameObject(string name)
        {
            transform = new Transform(this);
        }

        // On an active object the component wakes at once; on an inactive one it waits for SetActive(true).
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            Components.Add(c);
            Component.Live.Add(c);
            if (activeSelf)
                Wake(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Deactivating sends no OnDisable in this stub, and reactivating sends no OnEnable to
        /// components already awake, unlike Unity, which sends both.
        /// </summary>
        public void SetActive(bool on)
        {
            activeSelf = on;
            if (on)
                foreach (Component c in Components.ToArray())
                    if (!c._awake)
                        Wake(c);
        }

        static void Wake(Component c)
        {
            c._awake = true;
            c.Send("Awake");
            c.Send("OnEnable");
        }

        internal override void Kill()
        {
            foreach (Transform child in transform.children.ToArray())
                Destroy(child.gameObject);
            foreach (Component c in Components.ToArray())
                Destroy(c);
            base.Kill();
        }
    }

    public class Component : Object
    {
        internal static readonly List<Component> Live = new List<Component>();
        internal bool _awake;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // this object or one of its direct children; nothing here nests deeper
        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.children.Select(t => t.gameObject.GetComponent<T>()).FirstOrDefault(c => (object)c != null);

        // The engine's messages are found by name, private or not.
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        internal override void Kill()
        {
            if (_awake)
            {
                Send("OnDisable");
                Send("OnDestroy");
            }
            gameObject.Components.Remove(this);
            Live.Remove(this);
            base.Kill();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this calls neither OnEnable nor OnDisable in this stub, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class Transform
    {
        internal readonly List<Transform> children = new List<Transform>();
        public GameObject gameObject { get; }
        // world position; forward is fixed, since nothing here turns
        public Vector3 position;
        public Vector3 forward = new Vector3(0f, 0f, 1f);

        internal Transform(GameObject go) => gameObject = go;

        public void SetParent(Transform p, bool worldPositionStays)
        {
            p.children.Add(this);
            if (!worldPositionStays)
                position = p.position + position;
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type;
        public LightShadows shadows;
        /// <summary>
        /// Intensity, range and color start at zero in this stub, whereas a light Unity adds starts
        /// with intensity 1, range 10 and white.
        /// </summary>
        public float intensity;
        public Color color;
        public float range;
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, object> _values;
        readonly HashSet<string> _keywords;

        // A material as its shader makes it: the shader's properties, none of them set yet.
        public Material(params string[] properties)
        {
            _values = properties.ToDictionary(p => p, p => (object)null);
            _keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            _values = new Dictionary<string, object>(source._values);
            _keywords = new HashSet<string>(source._keywords);
        }

        public bool HasProperty(string name) => _values.ContainsKey(name);
        public void SetColor(string name, Color value) => Set(name, value);
        public void SetFloat(string name, float value) => Set(name, value);
        /// <summary>
        /// A name the material lacks, or one never set, throws in this stub; Unity returns a color
        /// without throwing.
        /// </summary>
        public Color GetColor(string name) => (Color)_values[name];
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        void Set(string name, object value)
        {
            if (HasProperty(name))
                _values[name] = value;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator /(Color c, float d) => new Color(c.r / d, c.g / d, c.b / d, c.a / d);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 p, Vector3 q) => new Vector3(p.x + q.x, p.y + q.y, p.z + q.z);
        public static Vector3 operator -(Vector3 p, Vector3 q) => new Vector3(p.x - q.x, p.y - q.y, p.z - q.z);
        public static Vector3 operator *(Vector3 p, float d) => new Vector3(p.x * d, p.y * d, p.z * d);
        public static float Dot(Vector3 p, Vector3 q) => p.x * q.x + p.y * q.y + p.z * q.z;
        public static float Distance(Vector3 p, Vector3 q) => (float)Math.Sqrt(Dot(p - q, p - q));
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        // the engine rounds halves to even
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;

        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; private set; }

        // The engine's frame, which this stand-in runs only when asked: Update on every live, enabled behaviour.
        public static void RunFrame(float deltaTime)
        {
            unscaledDeltaTime = deltaTime;
            foreach (Component c in Component.Live.ToArray())
                if (c is Behaviour b && b.enabled && b._awake && b.gameObject.activeSelf && b != null)
                    b.Send("Update");
        }
    }
}
