// Plain stand-in for the render pipeline's volumes and camera data, for running the plug-in outside the game.
// Not the pipeline's code: volumes, profiles, components and parameters only hold their values.
using System.Reflection;

namespace UnityEngine.Rendering
{
    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
        public abstract object Boxed { get; }
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public T value { get; set; } = default!;
        public override object Boxed => value!;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        private bool _active = true;
        public bool active { get => ((VolumeComponent)Real)._active; set => ((VolumeComponent)Real)._active = value; }

        /// <summary>Every parameter, by field name.</summary>
        public IEnumerable<(string Name, VolumeParameter Parameter)> Parameters() =>
            Real.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType))
                .Select(f => (f.Name, (VolumeParameter)f.GetValue(Real)!));
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public readonly List<VolumeComponent> components = new();

        /// <summary>
        /// Adding a type the profile already holds gives a second component here. Unity's
        /// VolumeProfile.Add throws for a duplicate type.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var component = new T();
            foreach (var (_, p) in component.Parameters()) p.overrideState = overrides;
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault()!;
            return component != null;
        }
    }

    public sealed class Volume : Behaviour
    {
        /// <summary>
        /// These fields start at C# defaults here, so a new volume is not global and has weight 0.
        /// Unity's Volume starts global with weight 1, which is why Build sets both by hand.
        /// </summary>
        public bool isGlobal;
        public float priority;
        public float weight;
        public VolumeProfile sharedProfile = null!;
    }

    public sealed class ScalableSettingLevelParameter : VolumeParameter<int>
    {
        public const int LevelCount = 3;
    }

    public struct BitArray128
    {
        private ulong _low, _high;

        public bool this[uint index]
        {
            get => ((index < 64 ? _low : _high) & (1ul << (int)(index % 64))) != 0;
            set
            {
                ulong bit = 1ul << (int)(index % 64);
                if (index < 64) _low = value ? _low | bit : _low & ~bit;
                else _high = value ? _high | bit : _high & ~bit;
            }
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum DepthOfFieldMode { Off, UsePhysicalCamera, Manual }
    public enum FocusDistanceMode { Volume, Camera }
    public enum FilmGrainLookup { Thin1, Thin2, Medium1 }
    public enum AdaptationMode { Fixed, Progressive }

    public sealed class DepthOfField : VolumeComponent
    {
        public VolumeParameter<DepthOfFieldMode> focusMode = new();
        public VolumeParameter<FocusDistanceMode> focusDistanceMode = new();
        public ScalableSettingLevelParameter quality = new();
        public VolumeParameter<bool> m_PhysicallyBased = new();
    }

    public sealed class Vignette : VolumeComponent
    {
        public VolumeParameter<float> intensity = new();
    }

    public sealed class FilmGrain : VolumeComponent
    {
        public VolumeParameter<FilmGrainLookup> type = new();
        public VolumeParameter<float> intensity = new();
    }

    public sealed class LensDistortion : VolumeComponent
    {
        public VolumeParameter<float> intensity = new();
    }

    public sealed class Fog : VolumeComponent
    {
        public VolumeParameter<bool> enabled = new();

        /// <summary>Metres light travels through the fog before it is scattered: half of it means twice the density.</summary>
        public VolumeParameter<float> meanFreePath = new();
    }

    public sealed class Exposure : VolumeComponent
    {
        public VolumeParameter<float> compensation = new();
        public VolumeParameter<AdaptationMode> adaptationMode = new();
    }

    public enum FrameSettingsField { DepthOfField = 15 }

    public struct FrameSettings
    {
        public BitArray128 bitDatas;
        public bool IsEnabled(FrameSettingsField field) => bitDatas[(uint)field];
        public void SetEnabled(FrameSettingsField field, bool value) => bitDatas[(uint)field] = value;
    }

    public struct FrameSettingsOverrideMask
    {
        public BitArray128 mask;
    }

    public sealed class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode { None, FastApproximateAntialiasing, TemporalAntialiasing, SubpixelMorphologicalAntiAliasing }

        public bool allowDynamicResolution;
        public bool allowDeepLearningSuperSampling;
        public bool allowFidelityFX2SuperResolution;
        public AntialiasingMode antialiasing;
        public bool customRenderingSettings;
        public FrameSettings renderingPathCustomFrameSettings;
        public FrameSettingsOverrideMask renderingPathCustomFrameSettingsOverrideMask;
    }
}
