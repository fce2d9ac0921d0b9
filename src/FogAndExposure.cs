using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace AskaPhotoMod;

/// <summary>
/// Fog as a multiple of the game's own density and exposure compensation in EV stops, set through the
/// mod's volume. While a value is the game's own, the volume's component stays inactive.
/// </summary>
internal sealed class FogAndExposure
{
    private bool _instantExposure;

    /// <summary>1 is the game's own density and 0 no fog.</summary>
    public float Fog { get; private set; } = 1f;

    /// <summary>The compensation in EV stops; 0 leaves the game's exposure alone.</summary>
    public float Exposure { get; private set; }

    public void SetFog(float multiple, Camera camera)
    {
        Fog = multiple;
        Fog fog = ModVolume.Fog;
        fog.active = multiple != 1f;
        fog.enabled.Override(multiple > 0f);
        // Density is the inverse of the mean free path, so twice the density halves the path.
        if (multiple > 0f && GameMeanFreePath() is { } path)
        {
            fog.meanFreePath.Override(path / multiple);
        }
    }

    public void SetExposure(float stops, Camera camera)
    {
        Exposure = stops;
        ModVolume.Exposure.compensation.value = stops;
        ModVolume.Exposure.compensation.overrideState = stops != 0f;
        UpdateExposure();
    }

    /// <summary>While set, exposure adapts at once instead of drifting toward a new view.</summary>
    public bool InstantExposure
    {
        get => _instantExposure;
        set
        {
            _instantExposure = value;
            ModVolume.Exposure.adaptationMode.value = AdaptationMode.Fixed;
            ModVolume.Exposure.adaptationMode.overrideState = value;
            UpdateExposure();
        }
    }

    private void UpdateExposure() => ModVolume.Exposure.active = Exposure != 0f || _instantExposure;

    /// <summary>
    /// The mean free path of the game's own fog: the highest-priority volume other than the mod's that
    /// overrides it. Null when no volume does.
    /// </summary>
    private static float? GameMeanFreePath()
    {
        float? path = null;
        float priority = float.NegativeInfinity;
        foreach (Volume volume in UnityEngine.Object.FindObjectsOfType<Volume>(false))
        {
            if (volume.sharedProfile != null && volume.sharedProfile.TryGet(out Fog fog) && fog != ModVolume.Fog
                && fog.active && fog.meanFreePath.overrideState && volume.priority >= priority)
            {
                path = fog.meanFreePath.value;
                priority = volume.priority;
            }
        }

        return path;
    }
}
