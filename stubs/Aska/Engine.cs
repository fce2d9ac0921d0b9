// Plain stand-in for the game engine's player loop, for running the plug-in outside the game: the
// host's side of the stand-in (not Unity's code). The host steps frames, sets input and reads what was drawn.
using System.Collections;
using UnityEngine;

namespace AskaStandIn
{
    /// <summary>Every live object, and the scene they belong to.</summary>
    public static class World
    {
        internal static readonly List<UnityEngine.Object> Objects = new();
        internal static readonly List<MonoBehaviour> Behaviours = new();

        /// <summary>Live objects of a type; scene objects only are those on a GameObject.</summary>
        internal static IEnumerable<T> Live<T>(bool sceneOnly) where T : UnityEngine.Object =>
            Objects.OfType<T>().Where(o => !o.Destroyed && (!sceneOnly || o is Component || o is GameObject)).ToList();

        internal static void Destroy(UnityEngine.Object obj)
        {
            var real = (UnityEngine.Object)obj.TryCast<UnityEngine.Object>()!;
            if (real.Destroyed) return;
            // Marked first, so a cascade that comes back to it (a GameObject's own Transform) stops here.
            real.Destroyed = true;
            if (real is GameObject g)
            {
                foreach (var t in g.transform.Children.ToList()) Destroy(t.gameObject);
                foreach (var c in g.Components) Destroy(c);
            }
            else if (real is Transform t)
            {
                Destroy(t.gameObject);
            }
            if (real is MonoBehaviour b) b.Send("OnDestroy");
            Objects.Remove(real);
        }

        /// <summary>Unloads every scene object, then runs the scene's builder and tells sceneLoaded.</summary>
        public static void LoadScene(string name, Action build)
        {
            foreach (var g in Live<GameObject>(true)) Destroy(g);
            Engine.GameFrame = null;
            build();
            UnityEngine.SceneManagement.SceneManager.sceneLoaded?.Invoke(new UnityEngine.SceneManagement.Scene { name = name },
                UnityEngine.SceneManagement.LoadSceneMode.Single);
        }
    }

    /// <summary>One control IMGUI drew this frame, in screen pixels from the top left.</summary>
    public sealed record Drawn(string Kind, Rect Pixels, string Text, bool Enabled, bool Selected);

    public static class Engine
    {
        public const float FrameSeconds = 1f / 60f;

        /// <summary>Keys held this frame, and those that went down this frame.</summary>
        internal static readonly HashSet<KeyCode> Held = new(), Down = new();
        private static readonly HashSet<KeyCode> Holding = new(), Pressed = new(), Released = new();
        internal static Vector2 MouseDelta;
        internal static Vector3 MousePosition;
        internal static float WheelThisFrame;
        private static float _wheel;
        private static Vector2? _click;

        /// <summary>The click of this frame's OnGUI, in pixels from the top left, until a control takes it.</summary>
        internal static Vector2? Click;

        public static readonly List<Drawn> Screen = new();

        /// <summary>The game's own per-frame work, run after every behaviour's Update.</summary>
        public static Action? GameFrame;

        private sealed class Routine(MonoBehaviour owner, IEnumerator body)
        {
            public readonly MonoBehaviour Owner = owner;
            public readonly IEnumerator Body = body;
            public int YieldedAt;
        }

        private static readonly List<Routine> Routines = new();

        public static void SetScreen(int width, int height)
        {
            UnityEngine.Screen.width = width;
            UnityEngine.Screen.height = height;
        }

        public static void Hold(KeyCode key) => Holding.Add(key);

        public static void Release(KeyCode key)
        {
            Holding.Remove(key);
            Held.Remove(key);
        }

        /// <summary>Down on the next frame only.</summary>
        public static void Press(KeyCode key) => Pressed.Add(key);

        public static void SetMouseDelta(float dx, float dy) => MouseDelta = new Vector2(dx, dy);
        public static void Wheel(float notches) => _wheel = notches;

        /// <summary>A left click on the next frame at pixel x, y from the top left.</summary>
        public static void LeftClick(float x, float y) => _click = new Vector2(x, y);

        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// One frame: Update, the game's work, OnGUI with the frame's input, then coroutines. A frame lasts
        /// at least a 60th of a second of real time, so work on other threads runs alongside as in a game.
        /// </summary>
        public static void Step()
        {
            var wait = TimeSpan.FromSeconds(FrameSeconds) - Clock.Elapsed;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            Clock.Restart();
            foreach (var k in Released) Held.Remove(k);
            Released.Clear();
            Down.Clear();
            foreach (var k in Holding.Where(Held.Add)) Down.Add(k);
            Holding.Clear();
            if (_click is { } c)
            {
                MousePosition = new Vector3(c.x, UnityEngine.Screen.height - c.y, 0f);
                Pressed.Add(KeyCode.Mouse0);
            }
            foreach (var k in Pressed)
            {
                Down.Add(k);
                if (Held.Add(k)) Released.Add(k);
            }
            Pressed.Clear();
            Click = _click;
            _click = null;
            WheelThisFrame = _wheel;
            _wheel = 0f;

            Time.frameCount++;
            Time.unscaledTime += FrameSeconds;
            Time.time += Time.deltaTime;

            foreach (var b in Behaviours()) b.Send("Update");
            GameFrame?.Invoke();

            Screen.Clear();
            GUI.matrix = Matrix4x4.identity;
            GUI.color = Color.white;
            GUI.enabled = true;
            GUI.changed = false;
            foreach (var b in Behaviours()) b.Send("OnGUI");
            Click = null;

            foreach (var r in Routines.ToList())
            {
                if (r.Owner == null) Routines.Remove(r);
                else if (r.Body.Current is WaitForEndOfFrame || r.YieldedAt < Time.frameCount) Resume(r);
            }
        }

        private static List<MonoBehaviour> Behaviours() =>
            World.Behaviours.Where(b => !b.Destroyed && b.enabled).ToList();

        internal static object StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine(owner, body);
            Routines.Add(r);
            Resume(r);
            return r;
        }

        private static void Resume(Routine r)
        {
            if (r.Body.MoveNext()) r.YieldedAt = Time.frameCount;
            else Routines.Remove(r);
        }
    }
}
