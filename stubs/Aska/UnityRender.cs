// Plain stand-in for Unity's camera, physics, renderers, textures, shaders and visual effects, for running
// the plug-in outside the game. Not Unity's code: geometry is computed plainly on axis-aligned boxes, and the
// screen capture paints a sky-to-ground gradient by each pixel's view direction instead of rendering.
using AskaStandIn;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        private readonly Il2CppStructArray<byte> _data;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            // This buffer holds only the top mip level. In Unity, a texture made with this
            // constructor has a mip chain, and its raw data includes every level.
            _data = new Il2CppStructArray<byte>(width * height * 4);
        }

        public int width { get; }
        public int height { get; }

        /// <summary>RGBA32, rows from the bottom.</summary>
        public Il2CppStructArray<byte> GetRawTextureData() => ((Texture2D)Real)._data;

        public void SetPixel(int x, int y, Color color)
        {
            int i = (y * width + x) * 4;
            var data = GetRawTextureData();
            // Channel values are cast without clamping, so a value above 1 or below 0 does not
            // give 255 or 0. Unity clamps colors into the 0..1 range when it stores them as 32-bit
            // colors.
            data[i] = (byte)(color.r * 255f);
            data[i + 1] = (byte)(color.g * 255f);
            data[i + 2] = (byte)(color.b * 255f);
            data[i + 3] = (byte)(color.a * 255f);
        }

        /// <summary>
        /// Apply does nothing because all reads use the same byte buffer. In Unity, Apply uploads
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object { }

    public static class ScreenCapture
    {
        /// <summary>The enabled camera's view at superSize times the screen: sky above the horizon, ground below.</summary>
        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            // If no enabled camera exists, First throws here.
            var camera = Object.FindObjectsOfType<Camera>(false).First(c => c.enabled);
            var texture = new Texture2D(Screen.width * superSize, Screen.height * superSize);
            var data = texture.GetRawTextureData();
            Vector3 origin = camera.transform.position;
            for (int y = 0; y < texture.height; y++)
                for (int x = 0; x < texture.width; x++)
                {
                    float up = camera.ViewportPointToRay(new Vector3((x + 0.5f) / texture.width, (y + 0.5f) / texture.height, 0f)).direction.y;
                    int i = (y * texture.width + x) * 4;
                    float t = MathF.Abs(up);
                    (float r, float g, float b) = up >= 0f ? (200 - 140 * t, 220 - 110 * t, 240 - 40 * t) : (110 - 50 * t, 100 - 10 * t, 70 - 30 * t);
                    data[i] = (byte)r;
                    data[i + 1] = (byte)g;
                    data[i + 2] = (byte)b;
                    data[i + 3] = 255;
                }
            return texture;
        }
    }

    public static class Shader
    {
        private static readonly List<string> Ids = new();
        public static readonly Dictionary<string, float> Globals = new();

        public static int PropertyToID(string name)
        {
            if (!Ids.Contains(name)) Ids.Add(name);
            return Ids.IndexOf(name);
        }

        public static void SetGlobalFloat(int nameID, float value) => Globals[Ids[nameID]] = value;
    }

    public struct Ray(Vector3 origin, Vector3 direction)
    {
        public Vector3 origin { get; } = origin;
        public Vector3 direction { get; } = direction.normalized;
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public struct Bounds(Vector3 center, Vector3 size)
    {
        public Vector3 center { get; } = center;
        public Vector3 size { get; } = size;
        public Vector3 min => center - size / 2f;
        public Vector3 max => center + size / 2f;

        /// <summary>True where the ray meets the box; distance is where it enters, zero from inside.</summary>
        public bool IntersectRay(Ray ray, out float distance)
        {
            distance = Physics.Enter(min, max, ray.origin, ray.direction, out bool inside) ?? 0f;
            return inside || distance > 0f;
        }

        internal static Bounds Around(IEnumerable<Vector3> points)
        {
            var p = points.ToList();
            var lo = new Vector3(p.Min(v => v.x), p.Min(v => v.y), p.Min(v => v.z));
            var hi = new Vector3(p.Max(v => v.x), p.Max(v => v.y), p.Max(v => v.z));
            return new Bounds((lo + hi) / 2f, hi - lo);
        }
    }

    public sealed class Camera : Behaviour
    {
        public enum GateFitMode { Vertical, Horizontal, Fill, Overscan, None }

        private float _fieldOfView = 60f;
        private bool _physical;
        private Vector2 _sensorSize = new(36f, 24f);
        private GateFitMode _gateFit = GateFitMode.Horizontal;
        private float _focalLength = 50f, _aperture = 5.6f, _focusDistance = 10f;

        public Camera() { }
        public Camera(IntPtr pointer) : base(pointer) { }

        private Camera K => (Camera)Real;
        public bool usePhysicalProperties { get => K._physical; set => K._physical = value; }
        public Vector2 sensorSize { get => K._sensorSize; set => K._sensorSize = value; }
        public GateFitMode gateFit { get => K._gateFit; set => K._gateFit = value; }
        public float focalLength { get => K._focalLength; set => K._focalLength = value; }
        public float aperture { get => K._aperture; set => K._aperture = value; }
        public float focusDistance { get => K._focusDistance; set => K._focusDistance = value; }

        /// <summary>With physical properties on, the vertical field of view follows focal length and sensor height.</summary>
        public float fieldOfView
        {
            // The gate fit mode and the sensor width play no part here, and only the sensor height
            // sets the field of view. In Unity, the physical field of view also depends on the
            // gate fit mode and the screen aspect. Example: sensor height 24 and focal length 50
            // give 2·atan(0.24)·180/π, about 26.99 degrees.
            get => usePhysicalProperties ? 2f * MathF.Atan(sensorSize.y / 2f / focalLength) * 180f / MathF.PI : K._fieldOfView;
            set
            {
                if (usePhysicalProperties) focalLength = sensorSize.y / 2f / MathF.Tan(value * MathF.PI / 360f);
                else K._fieldOfView = value;
            }
        }

        public Ray ViewportPointToRay(Vector3 p)
        {
            float tan = MathF.Tan(fieldOfView * MathF.PI / 360f), aspect = Screen.width / (float)Screen.height;
            var local = new Vector3((2f * p.x - 1f) * tan * aspect, (2f * p.y - 1f) * tan, 1f);
            // The ray starts at the camera's position. Unity's ray starts on the near clip plane.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public abstract class Collider : Component
    {
        private bool _isTrigger;
        public bool isTrigger { get => ((Collider)Real)._isTrigger; set => ((Collider)Real)._isTrigger = value; }
        public abstract Bounds bounds { get; }
    }

    public sealed class BoxCollider : Collider
    {
        private Vector3 _size = new(1f, 1f, 1f);
        public Vector3 size { get => ((BoxCollider)Real)._size; set => ((BoxCollider)Real)._size = value; }
        /// <summary>
        /// The box ignores the transform's rotation and has no center offset. Unity's bounds here
        /// is the world-space box that encloses the rotated collider, placed at its center.
        /// </summary>
        public override Bounds bounds => new(transform.position, Vector3.Scale(size, transform.lossyScale));
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q) =>
            World.Live<Collider>(true).Where(c => (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        /// <summary>Where a ray enters a box (slab test); null where it misses or starts inside.</summary>
        internal static float? Enter(Vector3 min, Vector3 max, Vector3 o, Vector3 d, out bool inside)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z }, os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z };
            inside = false;
            for (int i = 0; i < 3; i++)
            {
                if (ds[i] == 0f)
                {
                    if (os[i] < lo[i] || os[i] > hi[i]) return null;
                    continue;
                }
                float a = (lo[i] - os[i]) / ds[i], b = (hi[i] - os[i]) / ds[i];
                near = MathF.Max(near, MathF.Min(a, b));
                far = MathF.Min(far, MathF.Max(a, b));
            }
            if (near > far || far < 0f) return null;
            inside = near < 0f;
            return inside ? null : near;
        }

        private static IEnumerable<RaycastHit> Cast(Vector3 o, Vector3 d, float grow, float max, int mask, QueryTriggerInteraction q)
        {
            var pad = new Vector3(grow, grow, grow);
            foreach (var c in Colliders(mask, q))
                if (Enter(c.bounds.min - pad, c.bounds.max + pad, o, d.normalized, out _) is { } t && t <= max)
                    yield return new RaycastHit { distance = t, collider = c };
        }

        private static bool Nearest(IEnumerable<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hit.collider != null;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, q).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            Nearest(Cast(origin, direction, 0f, maxDistance, layerMask, q), out hit);

        /// <summary>The box grown by the radius stands for the swept sphere; boxes it starts in are passed over.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            Nearest(Cast(origin, direction, radius, maxDistance, layerMask, q), out hit);

        public static Collider[] OverlapSphere(Vector3 p, float radius, int layerMask, QueryTriggerInteraction q) =>
            Colliders(layerMask, q).Where(c =>
            {
                Vector3 lo = c.bounds.min, hi = c.bounds.max;
                var near = new Vector3(Math.Clamp(p.x, lo.x, hi.x), Math.Clamp(p.y, lo.y, hi.y), Math.Clamp(p.z, lo.z, hi.z));
                return (near - p).magnitude <= radius;
            }).ToArray();

        public static bool CheckSphere(Vector3 p, float radius, int layerMask, QueryTriggerInteraction q) => OverlapSphere(p, radius, layerMask, q).Length > 0;
    }

    /// <summary>A renderer draws a box of Size around its transform.</summary>
    public class Renderer : Component
    {
        private bool _enabled = true;
        private Vector3 _size = new(1f, 1f, 1f);

        public Renderer() { }
        public Renderer(IntPtr pointer) : base(pointer) { }

        private Renderer R => (Renderer)Real;
        public bool enabled { get => R._enabled; set => R._enabled = value; }
        public Vector3 Size { get => R._size; set => R._size = value; }

        internal Vector3[] Corners()
        {
            var h = Size / 2f;
            return new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.SelectMany(y => new[] { -1, 1 }.Select(z => new Vector3(h.x * x, h.y * y, h.z * z)))).ToArray();
        }

        public Bounds bounds => Bounds.Around(Corners().Select(transform.localToWorldMatrix.MultiplyPoint3x4));
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public SkinnedMeshRenderer() { }
        public SkinnedMeshRenderer(IntPtr pointer) : base(pointer) { }

        /// <summary>The body's box at its current pose, in the renderer's own space, scaled as in the world when useScale is set.</summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            mesh.vertices = useScale ? Corners().Select(c => Vector3.Scale(c, transform.lossyScale)).ToArray() : Corners();
            // Two triangles a face, corners numbered x*4 + y*2 + z.
            mesh.triangles = new[] { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 };
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = [];
        public int[] triangles { get; set; } = [];
    }
}

namespace UnityEngine.VFX
{
    public sealed class VisualEffect : Behaviour
    {
        private float _simulated;

        /// <summary>Seconds of particles simulated ahead.</summary>
        public float Simulated => ((VisualEffect)Real)._simulated;

        /// <summary>
        /// This only adds up the simulated seconds, stepDeltaTime times stepCount, for example 0.02
        /// × 50 = 1 second. In Unity, Simulate advances the particle system.
        /// </summary>
        public void Simulate(float stepDeltaTime, uint stepCount) => ((VisualEffect)Real)._simulated += stepDeltaTime * stepCount;
    }
}
