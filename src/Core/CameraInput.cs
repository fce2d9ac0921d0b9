namespace AskaPhotoMod.Core;

/// <summary>
/// One frame of Photo Mode's camera movement.
/// </summary>
public readonly record struct CameraInput
{
    /// <summary>Forward along the view.</summary>
    public float Forward { get; init; }

    /// <summary>Right across the view.</summary>
    public float Right { get; init; }

    /// <summary>Up the vertical axis.</summary>
    public float Up { get; init; }

    /// <summary>Scroll wheel notches this frame.</summary>
    public float WheelNotches { get; init; }

    /// <summary>Horizontal aim within a frame.</summary>
    public float AimX { get; init; }

    /// <summary>Vertical aim within a frame.</summary>
    public float AimY { get; init; }

    /// <summary>Whether the fast modifier key is held.</summary>
    public bool Faster { get; init; }

    /// <summary>Whether the slow modifier key is held.</summary>
    public bool Slower { get; init; }
}
