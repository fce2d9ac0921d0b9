namespace AskaPhotoMod.Core;

/// <summary>Forces a weather preset for the next captures at a given strength. DebugProgress is Strength
/// times the peak progress.</summary>
public readonly record struct WeatherOverride(WeatherPreset Preset, float Strength)
{
    private const float PeakProgress = 0.5f;
    /// <summary>
    /// A Strength of 1 gives 0.5, and a Strength of 0.5 gives 0.25.
    /// </summary>
    public float DebugProgress => Strength * PeakProgress;
}
