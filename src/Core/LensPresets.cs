/*
 * Maps each lens preset to a fixed focal length, aperture and focus distance, and throws for any
 * value other than the three presets listed.
 */
namespace AskaPhotoMod.Core;

/// <summary>The lens each preset stands for.</summary>
public static class LensPresets
{
    public static PhotoLens Lens(this LensPreset preset) => preset switch
    {
        LensPreset.Landscape => new PhotoLens(16f, 11f, 50f),
        LensPreset.Portrait => new PhotoLens(85f, 1.4f, 3f),
        LensPreset.Macro => new PhotoLens(100f, 1.4f, 1f),
        _ => throw new ArgumentOutOfRangeException(nameof(preset), preset, null),
    };
}
