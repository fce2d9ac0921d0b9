namespace AskaPhotoMod.Core;

/// <summary>The lens framing the photo: a 35 mm-equivalent focal length, with aperture and focus distance for depth of field.</summary>
public record struct PhotoLens(float FocalLength, float Aperture, float FocusDistance)
{
    public const float SensorWidth = 36f;
    public const float SensorHeight = 24f;

    public const float MinFocalLength = 8f, MaxFocalLength = 200f;
    public const float MinAperture = 1.4f, MaxAperture = 22f;
    public const float MinFocusDistance = 0.1f, MaxFocusDistance = 1000f;

    /// <summary>
    /// Each value is held to its own Min and Max bounds above.
    /// </summary>
    public PhotoLens Clamped() => new(
        Math.Clamp(FocalLength, MinFocalLength, MaxFocalLength),
        Math.Clamp(Aperture, MinAperture, MaxAperture),
        Math.Clamp(FocusDistance, MinFocusDistance, MaxFocusDistance));

    /// <summary>The vertical field of view the focal length works out to, on the 24 mm sensor height.</summary>
    public float FieldOfView => 2f * MathF.Atan(SensorHeight / 2f / FocalLength) * 180f / MathF.PI;

    /// <summary>The focal length whose 24 mm sensor height fits the given vertical field of view—the inverse of <see cref="FieldOfView"/>.</summary>
    public static float FocalLengthFor(float fieldOfView) =>
        SensorHeight / 2f / MathF.Tan(fieldOfView / 2f * MathF.PI / 180f);
}
