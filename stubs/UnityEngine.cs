// Stand-in for the Unity engine: only the members Builder Toolkit calls. The math types compute
// real results with Unity's conventions; scene objects, physics (axis-aligned boxes) and IMGUI are
// plain, and GUI.Label prints its text to the console in place of drawing it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The members are numbered in order from zero here, whereas Unity's KeyCode values are fixed
    /// codes, such as 32 for Space, so only the names match Unity.
    /// </summary>
    public enum KeyCode
    {
        None, Space, Comma, Period, UpArrow, DownArrow, RightArrow, LeftArrow, Home, PageUp, PageDown,
        F6, F7, RightShift, LeftControl, LeftAlt, A, D, G, H, S, T, W
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum EventType { Layout, Repaint }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        /// <summary>
        /// A zero normal gives NaN components here, since the division is by zero; Unity returns
        /// the vector unchanged when the normal's squared length is below its epsilon.
        /// </summary>
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal) => v - normal * (Dot(v, normal) / normal.sqrMagnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        // As in Unity, vectors closer than 1e-5 count as equal.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        private static Quaternion Axis(double degrees, float ax, float ay, float az)
        {
            var half = degrees * Math.PI / 360.0;
            var s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        // Unity's order: z first, then x, then y (about the world axes).
        public static Quaternion Euler(float x, float y, float z) => Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1);

        public Vector3 eulerAngles
        {
            get
            {
                double r12 = 2.0 * (y * z - w * x), r10 = 2.0 * (x * y + w * z), r11 = 1.0 - 2.0 * (x * x + z * z);
                double r02 = 2.0 * (x * z + w * y), r22 = 1.0 - 2.0 * (x * x + y * y);
                double r00 = 1.0 - 2.0 * (y * y + z * z), r20 = 2.0 * (x * z - w * y);
                double ex = Math.Asin(Math.Max(-1.0, Math.Min(1.0, -r12))), ey, ez;
                if (Math.Abs(r12) < 0.99999)
                {
                    ey = Math.Atan2(r02, r22);
                    ez = Math.Atan2(r10, r11);
                }
                else
                {
                    ey = Math.Atan2(-r20, r00);
                    ez = 0.0;
                }
                const double deg = 180.0 / Math.PI;
                return new Vector3(Mathf.Repeat((float)(ex * deg), 360f), Mathf.Repeat((float)(ey * deg), 360f), Mathf.Repeat((float)(ez * deg), 360f));
            }
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Cross(u, v) * 2f;
            return v + t * q.w + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        // Halves round to the even neighbour, as in Unity.
        public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
    }

    public class Object
    {
        public string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }

        // The stand-in has no hierarchy, so the search ends at this object.
        public T GetComponentInParent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            _components.Add(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public int layer { get; set; }

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
        /// components.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() where T : Component => _components.Find(c => c is T) as T;

        /// <summary>
        /// Only Awake is called here, and even when the object is inactive; Unity calls Awake and
        /// then OnEnable on an active object, and calls Start before the next Update.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            _components.Add(component);
            Call(component, "Awake");
            return component;
        }

        /// <summary>Calls the named method, private ones too, on every component, as Unity calls Update or OnGUI.</summary>
        public void SendMessage(string methodName)
        {
            // A method name that no component has does nothing here; Unity's SendMessage logs an
            // error by default when nothing receives the message.
            foreach (var component in _components.ToArray()) Call(component, methodName);
        }

        private static void Call(Component component, string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try { method.Invoke(component, null); }
                catch (TargetInvocationException e) { throw e.InnerException; }
                return;
            }
        }
    }

    public class Collider : Component
    {
        /// <summary>Every collider of the scene; Physics queries test these.</summary>
        public static readonly List<Collider> all = new List<Collider>();

        public Collider() => all.Add(this);
    }

    /// <summary>An axis-aligned box around the object's position; its rotation is not applied.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
        public Vector3 normal;
        public Collider collider;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) =>
            Cast(origin, 0f, direction, out hit, maxDistance, layerMask);

        // A sphere cast is a ray against the boxes grown by the radius.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(origin, radius, direction, out hit, maxDistance, layerMask);

        private static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            var found = false;
            var dir = direction.normalized;
            foreach (var collider in Collider.all)
            {
                if (!(collider is BoxCollider box) || !box.gameObject.activeSelf || (layerMask & 1 << box.gameObject.layer) == 0) continue;
                // The box is grown by the radius on each axis, so its edges and corners stay
                // square where a real sphere cast meets rounded ones, and hit points near them
                // differ from Unity's.
                var half = box.size * 0.5f + new Vector3(radius, radius, radius);
                var min = box.transform.position + box.center - half;
                var max = box.transform.position + box.center + half;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                var normal = Vector3.zero;
                var hits = true;
                for (var axis = 0; axis < 3 && hits; axis++)
                {
                    float o = Get(origin, axis), d = Get(dir, axis), lo = Get(min, axis), hi = Get(max, axis);
                    if (Math.Abs(d) < 1e-8f)
                    {
                        hits = o > lo && o < hi;
                        continue;
                    }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    if (Math.Min(t1, t2) > enter)
                    {
                        enter = Math.Min(t1, t2);
                        var s = d > 0f ? -1f : 1f;
                        normal = axis == 0 ? new Vector3(s, 0f, 0f) : axis == 1 ? new Vector3(0f, s, 0f) : new Vector3(0f, 0f, s);
                    }
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                // A cast that starts inside a box does not hit it, as in Unity.
                if (!hits || enter < 0f || enter > exit || enter > maxDistance || (found && enter >= hit.distance)) continue;
                found = true;
                hit = new RaycastHit { distance = enter, normal = normal, point = origin + dir * enter - normal * radius, collider = box };
            }
            return found;
        }

        private static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }

    public static class LayerMask
    {
        private static readonly List<string> Layers = new List<string> { "Default" };

        /// <summary>One bit a layer name; a name not seen before gets the next free layer.</summary>
        public static int GetMask(params string[] layerNames)
        {
            // A layer name not yet known is given a new bit here; Unity's GetMask skips names that
            // are not set up in the project's layers.
            var mask = 0;
            foreach (var layerName in layerNames)
            {
                if (!Layers.Contains(layerName)) Layers.Add(layerName);
                mask |= 1 << Layers.IndexOf(layerName);
            }
            return mask;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    /// <summary>Nothing is rendered here, so pixels are not kept.</summary>
    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Event
    {
        public static Event current { get; set; } = new Event();
        public EventType type { get; set; }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public GUIContent(string text) => this.text = text;
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    /// <summary>
    /// CalcHeight counts only the text's line breaks; it ignores the width, word wrap and rich text
    /// tags that Unity's measurement uses.
    /// </summary>
    public class GUIStyle
    {
        public GUIStyle() { }

        /// <summary>
        /// Only these three fields are copied; Unity's copy constructor also copies the states, so
        /// the normal background and text colour are new here.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            richText = other.richText;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
        }

        public GUIStyleState normal { get; } = new GUIStyleState();
        public bool richText { get; set; }
        /// <summary>
        /// Unity's GUIStyle starts at 0, which means the font's own size, not 12.
        /// </summary>
        public int fontSize { get; set; } = 12;
        public bool wordWrap { get; set; }

        /// <summary>One line of the font's height for each line of the text.</summary>
        public float CalcHeight(GUIContent content, float width) => content.text.Split('\n').Length * (fontSize + 4f);
    }

    public class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>
        /// Nothing is drawn or printed for a box in this stub.
        /// </summary>
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }

        public static void Label(Rect position, string text, GUIStyle style) => System.Console.WriteLine(text);
    }
}
