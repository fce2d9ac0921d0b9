// Plain stand-in for the Unity engine's core (math, objects, scene graph, time, input, scenes, events),
// for running the plug-in outside the game. Not Unity's code: only what the plug-in calls, computed plainly.
using System.Collections;
using System.Reflection;
using AskaStandIn;
using Il2CppInterop.Runtime.InteropTypes;
using Num = System.Numerics;

namespace UnityEngine
{
    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;
        public static Vector2 zero => default;
        public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
        public static Vector2 operator -(Vector2 a) => new(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0f);
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##})");
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;
        public static Vector3 zero => default;
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);
        public float magnitude => N(this).Length();
        /// <summary>
        /// A zero vector normalizes to NaN components here. Unity's normalized gives the zero
        /// vector for a vector too short to normalize.
        /// </summary>
        public Vector3 normalized => From(Num.Vector3.Normalize(N(this)));
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        public static Vector3 Scale(Vector3 a, Vector3 b) => From(N(a) * N(b));
        internal static Num.Vector3 N(Vector3 v) => new(v.x, v.y, v.z);
        internal static Vector3 From(Num.Vector3 v) => new(v.X, v.Y, v.Z);
        /// <summary>
        /// The format drops trailing zeros, so up prints as (0, 1, 0). Unity prints a fixed number
        /// of decimals.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
    }

    public struct Quaternion(float x, float y, float z, float w)
    {
        public float x = x, y = y, z = z, w = w;
        public static Quaternion identity => new(0f, 0f, 0f, 1f);
        public static Quaternion Euler(float x, float y, float z) =>
            From(Num.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180f, x * MathF.PI / 180f, z * MathF.PI / 180f));
        public static Quaternion operator *(Quaternion a, Quaternion b) => From(N(a) * N(b));
        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(Num.Vector3.Transform(Vector3.N(v), N(q)));
        public static Quaternion Inverse(Quaternion q) => From(Num.Quaternion.Inverse(N(q)));
        internal static Num.Quaternion N(Quaternion q) => new(q.x, q.y, q.z, q.w);
        internal static Quaternion From(Num.Quaternion q) => new(q.X, q.Y, q.Z, q.W);
    }

    /// <summary>Kept as a row-vector System.Numerics matrix; Unity's A * B applies B first.</summary>
    public struct Matrix4x4
    {
        internal Num.Matrix4x4 M;
        public static Matrix4x4 identity => new() { M = Num.Matrix4x4.Identity };
        public static Matrix4x4 Scale(Vector3 s) => new() { M = Num.Matrix4x4.CreateScale(Vector3.N(s)) };
        public static Matrix4x4 TRS(Vector3 p, Quaternion q, Vector3 s) => new()
        {
            M = Num.Matrix4x4.CreateScale(Vector3.N(s)) * Num.Matrix4x4.CreateFromQuaternion(Quaternion.N(q)) * Num.Matrix4x4.CreateTranslation(Vector3.N(p)),
        };
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new() { M = b.M * a.M };
        public Vector3 MultiplyPoint3x4(Vector3 v) => Vector3.From(Num.Vector3.Transform(Vector3.N(v), M));
        public Matrix4x4 inverse => new() { M = Num.Matrix4x4.Invert(M, out var i) ? i : Num.Matrix4x4.Identity };
    }

    public struct Rect(float x, float y, float width, float height)
    {
        public float x = x, y = y, width = width, height = height;
        public static Rect zero => default;
        public float xMax => x + width;
        public float yMax => y + height;
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
    }

    public struct Color(float r, float g, float b, float a)
    {
        public float r = r, g = g, b = b, a = a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color white => new(1f, 1f, 1f, 1f);
        public override string ToString() => FormattableString.Invariant($"rgba({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})");
    }

    public static class Mathf
    {
        public static float Log(float f) => MathF.Log(f);
        public static float Log(float f, float p) => MathF.Log(f, p);
        public static float Exp(float p) => MathF.Exp(p);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Round(float f) => MathF.Round(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Min(float a, float b) => MathF.Min(a, b);
    }

    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object : Il2CppSystem.Object
    {
        private static int _ids;
        private string _name = "";
        private HideFlags _hideFlags;
        internal bool Destroyed;
        private readonly int _id = ++_ids;

        public Object() => World.Objects.Add(this);
        public Object(IntPtr pointer) : base(pointer) { if (Real == this) World.Objects.Add(this); }

        private Object O => (Object)Real;
        public string name { get => O._name; set => O._name = value; }
        public HideFlags hideFlags { get => O._hideFlags; set => O._hideFlags = value; }
        public int GetInstanceID() => O._id;

        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object? a, Object? b)
        {
            bool aNull = a is null || a.O.Destroyed, bNull = b is null || b.O.Destroyed;
            return aNull || bNull ? aNull && bNull : a!.Pointer == b!.Pointer;
        }

        public static bool operator !=(Object? a, Object? b) => !(a == b);

        public static void Destroy(Object obj) => World.Destroy(obj);

        public static T? FindObjectOfType<T>() where T : Object => World.Live<T>(true).FirstOrDefault();

        /// <summary>
        /// The includeInactive argument is ignored here. In Unity it decides whether objects on
        /// inactive GameObjects are returned.
        /// </summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => World.Live<T>(true).ToArray();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => World.Live<T>(false).ToArray();
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }
        public ScriptableObject(IntPtr pointer) : base(pointer) { }
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        private int _layer;

        public GameObject() : this("GameObject") { }
        public GameObject(IntPtr pointer) : base(pointer) { }

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        private GameObject G => (GameObject)Real;
        public Transform transform => (Transform)G.Components[0];
        public int layer { get => G._layer; set => G._layer = value; }

        public T AddComponent<T>() where T : Component, new() => (T)G.Attach(new T());

        /// <summary>An injected class is created through its IntPtr constructor, as the interop layer does.</summary>
        public Component AddComponent(Il2CppSystem.Type type)
        {
            var t = type.ManagedType;
            if (!Il2CppInterop.Runtime.Injection.ClassInjector.Registered.Contains(t) && t.Assembly != typeof(GameObject).Assembly)
                throw new InvalidOperationException(t.Name + " is not registered in IL2CPP");
            var pointer = Il2CppInterop.Runtime.IL2CPP.Allocate(t);
            return G.Attach((Component)Activator.CreateInstance(t, pointer)!);
        }

        private Component Attach(Component c)
        {
            c.Owner = this;
            Components.Add(c);
            if (c is MonoBehaviour b) World.Behaviours.Add(b);
            return c;
        }
    }

    public class Component : Object
    {
        private GameObject _owner = null!;

        public Component() { }
        public Component(IntPtr pointer) : base(pointer) { }

        private Component C => (Component)Real;
        internal GameObject Owner { get => C._owner; set => C._owner = value; }
        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;

        public T? GetComponent<T>() where T : Component => Owner.Components.OfType<T>().FirstOrDefault(c => !c.Destroyed);
        /// <summary>
        /// The includeInactive argument is ignored in these child searches, and so are inactive
        /// GameObjects, because this stub has no active state. In Unity, children on inactive
        /// GameObjects are searched only when includeInactive is true.
        /// </summary>
        public T? GetComponentInChildren<T>(bool includeInactive = false) where T : Component => InChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => InChildren<T>().ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, Il2CppSystem.Collections.Generic.List<T> result) where T : Component
        {
            result.Clear();
            foreach (var c in InChildren<T>()) result.Add(c);
        }

        public T? GetComponentInParent<T>() where T : Component
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is { } found) return found;
            return null;
        }

        private IEnumerable<T> InChildren<T>() where T : Component =>
            transform.Subtree().SelectMany(t => t.Owner.Components.OfType<T>()).Where(c => !c.Destroyed);
    }

    public sealed class Transform : Component
    {
        private Transform? _parent;
        internal readonly List<Transform> Children = new();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = new(1f, 1f, 1f);

        public Transform() { }
        public Transform(IntPtr pointer) : base(pointer) { }

        private Transform T => (Transform)Real;
        public Transform? parent => T._parent;
        public Vector3 localPosition { get => T._localPosition; set => T._localPosition = value; }
        public Vector3 localScale { get => T._localScale; set => T._localScale = value; }
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = parent == null ? value : parent.localToWorldMatrix.inverse.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? T._localRotation : parent.rotation * T._localRotation;
            set => T._localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        /// <summary>
        /// A null parent throws here at p.T. Unity accepts null and moves the transform to the
        /// scene root. With worldPositionStays, only world position and rotation are restored here.
        /// Unity also adjusts the local scale to keep the world scale as close as it can.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            T._parent?.T.Children.Remove(T);
            T._parent = p.T;
            p.T.Children.Add(T);
            if (worldPositionStays) SetPositionAndRotation(pos, rot);
        }

        /// <summary>
        /// Only direct children are matched, by their exact name. Unity's Find also takes a
        /// slash-separated path such as "a/b" and walks down through grandchildren.
        /// </summary>
        public Transform? Find(string n) => T.Children.FirstOrDefault(c => !c.Destroyed && c.gameObject.name == n);

        internal IEnumerable<Transform> Subtree() => new[] { T }.Concat(T.Children.Where(c => !c.Destroyed).SelectMany(c => c.Subtree()));
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public Behaviour() { }
        public Behaviour(IntPtr pointer) : base(pointer) { }

        private Behaviour B => (Behaviour)Real;
        public bool enabled { get => B._enabled; set => B._enabled = value; }
        /// <summary>
        /// Unlike Unity, this does not check whether the GameObject is active in the hierarchy,
        /// since the stub keeps no active state.
        /// </summary>
        public bool isActiveAndEnabled => enabled && !B.Destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }

        /// <summary>Calls one of the behaviour's own messages (Update, OnGUI, OnDestroy), as the engine does.</summary>
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(Real, null);
    }

    public sealed class WaitForEndOfFrame { }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime => Engine.FrameSeconds;
        public static float deltaTime => Engine.FrameSeconds * timeScale;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// This returns the same value as unscaledTime, which is set once per frame. In Unity,
        /// realtimeSinceStartup keeps advancing within a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2,
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Engine.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Engine.Down.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => Engine.MousePosition;
        /// <summary>
        /// The horizontal scroll is always 0 here. Unity reports sideways scrolling in x.
        /// </summary>
        public static Vector2 mouseScrollDelta => new(0f, Engine.WheelThisFrame);
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class Mouse
    {
        /// <summary>
        /// This always gives a mouse. In Unity the value is null when no mouse device is present.
        /// </summary>
        public static Mouse? current { get; } = new();
        public Controls.Vector2Control delta { get; } = new();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class Vector2Control
    {
        public Vector2 ReadValue() => Engine.MouseDelta;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() => _listeners.ToList().ForEach(l => l());
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Events.UnityAction<Scene, LoadSceneMode>? sceneLoaded;
    }
}

namespace BepInEx.Unity.IL2CPP.Utils
{
    public static class MonoBehaviourExtensions
    {
        public static object StartCoroutine(this UnityEngine.MonoBehaviour behaviour, IEnumerator routine) => Engine.StartCoroutine(behaviour, routine);
    }
}
