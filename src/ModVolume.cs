/*
 * Lazily builds one HDRP volume profile with depth of field, vignette, film grain, lens
 * distortion, fog and exposure, plus a global Volume that applies it. Each property getter calls
 * EnsureVolume first, so the first access creates everything, and callers then set parameters and
 * the active flag on the returned component. The profile and the volume are checked separately, so
 * a destroyed volume object is rebuilt around the same profile.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace AskaPhotoMod;

//A profile and a global volume of our own; every component starts inactive.
internal static class ModVolume
{
    /// <summary>
    /// Higher-priority volumes take precedence over lower ones where their overrides overlap.
    /// </summary>
    private const float Priority = 20000f;

    private static VolumeProfile? _profile;
    private static Volume? _volume;

    public static DepthOfField DepthOfField
    {
        get { EnsureVolume(); return _depthOfField!; }
    }

    public static Vignette Vignette
    {
        get { EnsureVolume(); return _vignette!; }
    }

    public static FilmGrain FilmGrain
    {
        get { EnsureVolume(); return _filmGrain!; }
    }

    public static LensDistortion LensDistortion
    {
        get { EnsureVolume(); return _lensDistortion!; }
    }

    public static Fog Fog
    {
        get { EnsureVolume(); return _fog!; }
    }

    public static Exposure Exposure
    {
        get { EnsureVolume(); return _exposure!; }
    }

    private static DepthOfField? _depthOfField;
    private static Vignette? _vignette;
    private static FilmGrain? _filmGrain;
    private static LensDistortion? _lensDistortion;
    private static Fog? _fog;
    private static Exposure? _exposure;

    private static void EnsureVolume()
    {
        if (_profile == null)
        {
            _profile = ScriptableObject.CreateInstance<VolumeProfile>();
            _profile.name = "PhotoModVolumeProfile";
            _profile.hideFlags = HideFlags.HideAndDontSave;

            // Add with true marks every parameter overridden; fog and exposure use false, so only
            // the parameters a caller overrides apply.
            _depthOfField = _profile.Add<DepthOfField>(true);
            _depthOfField.focusMode.Override(DepthOfFieldMode.UsePhysicalCamera);
            // The focus distance is taken from this component's parameter instead of from the
            // camera.
            _depthOfField.focusDistanceMode.Override(FocusDistanceMode.Volume);
            _depthOfField.quality.Override(ScalableSettingLevelParameter.LevelCount);
            _depthOfField.m_PhysicallyBased.Override(true);
            // No component changes the image until a caller sets it active.
            _depthOfField.active = false;

            _vignette = _profile.Add<Vignette>(true);
            _vignette.active = false;

            _filmGrain = _profile.Add<FilmGrain>(true);
            _filmGrain.type.Override(FilmGrainLookup.Thin1);
            _filmGrain.active = false;

            _lensDistortion = _profile.Add<LensDistortion>(true);
            _lensDistortion.active = false;

            _fog = _profile.Add<Fog>(false);
            _fog.active = false;

            _exposure = _profile.Add<Exposure>(false);
            _exposure.active = false;
        }

        // The overloaded Unity null check also treats a destroyed Volume as missing.
        if (_volume != null)
        {
            return;
        }

        GameObject volume = new("PhotoModVolume");
        _volume = volume.AddComponent<Volume>();
        _volume.isGlobal = true;
        _volume.priority = Priority;
        _volume.weight = 1f;
        // sharedProfile uses this profile directly, so edits through the cached components reach
        // the volume.
        _volume.sharedProfile = _profile;
    }
}
