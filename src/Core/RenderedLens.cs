namespace AskaPhotoMod.Core;

/// <summary>The lens settings as the renderer consumes them: focal length, aperture, focus distance,
/// sensor scale and whether depth of field is on.</summary>
public readonly record struct RenderedLens(float FocalLength, float Aperture, float FocusDistance,
    float SensorScale, bool DepthOfField);
