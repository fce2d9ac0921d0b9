namespace AskaPhotoMod.Core;

/// <summary>The guides overlaid on the camera.</summary>
public sealed class GuideSettings
{
    public bool Grid { get; set; }

    public bool Level { get; set; }

    /// <summary>
    /// Unlike the on/off guides, the frame guide takes a shape.
    /// </summary>
    public StoreShape Frame { get; set; }
}
