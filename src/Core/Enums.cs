namespace AskaPhotoMod.Core;

/// <summary>How many times the screen's size a photo is captured at; the value is the multiple.</summary>
public enum CaptureSize
{
    X1 = 1,
    X2 = 2,
    X4 = 4,
}

public enum EnterResult
{
    Entered,
    RefusedInMultiplayer,
    RefusedSaveInProgress,
}

/// <summary>
/// The values index the hider's groups and the panel's hide rows, so the order is fixed.
/// </summary>
public enum Subject
{
    Player,
    Villagers,
    Creatures,
}

public enum LensEffect
{
    Vignette,
    FilmGrain,
    LensDistortion,
}

public enum LensPreset
{
    Landscape,
    Portrait,
    Macro,
}

/// <summary>
/// Valued 0 to 7 without gaps, since the panel indexes its preset names by the value.
/// </summary>
public enum WeatherPreset
{
    Clear,
    Overcast,
    SpringClouds,
    AutumnClouds,
    Fog,
    HeavyRain,
    SkollThunderstorm,
    Blizzard,
}

/// <summary>
/// Valued 0 to 3 as the game's base seasons are indexed.
/// </summary>
public enum Season
{
    Winter,
    Spring,
    Summer,
    Autumn,
}

public enum Upscaler
{
    None,
    Dlss,
    Fsr2,
}

/// <summary>
/// The camera's anti-aliasing modes, in the order the game camera numbers its own.
/// </summary>
public enum AntiAliasing
{
    None,
    Fxaa,
    Taa,
    Smaa,
}
