namespace AskaPhotoMod.Core;

/// <summary>The files one capture wrote: PngFile is the photo and SettingsFile holds its settings. It also records the photo's size and whether the Steam screenshot was skipped.</summary>
public sealed record CapturedPhoto(string PngFile, string SettingsFile, int Width, int Height, bool SteamSkipped)
{
    /// <summary>The error the Steam screenshot failed with, if it did.</summary>
    public Exception? SteamError { get; init; }
}
