using System.Numerics;

namespace AskaPhotoMod.Core;

/// <summary>The game camera: its pose, its lens and what lies in front of it.</summary>
public interface ICameraPort
{
    bool BrainEnabled { get; set; }
    CameraPose Pose { get; set; }
    float FieldOfView { get; }
    bool PhysicalLens { get; set; }
    void SetLens(RenderedLens lens);

    /// <summary>The surface point under a viewport point, or null where nothing is hit.</summary>
    Vector3? SurfaceAt(Vector2 viewportPoint);

    /// <summary>How far from 'from' toward 'to' the camera sphere meets geometry, or null when the way is clear.</summary>
    float? CollisionDistance(Vector3 from, Vector3 to);
}

/// <summary>What can be hidden from a photo: the subjects and the game's HUD.</summary>
public interface ISubjectsPort
{
    Vector3 CharacterPosition { get; }
    bool HudHidden { get; set; }
    bool IsHidden(Subject subject);
    void SetHidden(Subject subject, bool hidden);
    void HideNew(Subject subject);
}

public interface IInputPort
{
    bool GameInputBlocked { get; set; }
    bool BuildAimFollowsCamera { get; set; }
    bool CursorFree { get; set; }
}

/// <summary>The world's clock, time scale, atmosphere and weather.</summary>
public interface IWorldPort
{
    float TimeOfDay { get; set; }
    float Fog { get; set; }
    float Exposure { get; set; }
    bool InstantExposure { get; set; }
    bool ClockFrozen { get; set; }
    float TimeScale { get; set; }
    bool SimulationPaused { get; set; }
    float Snow { get; set; }
    float Wetness { get; set; }
    WeatherOverride? ForcedWeather { get; set; }
    Season? SeasonPreset { get; set; }
    float? FoliageTint { get; set; }
}

public interface ISessionInfoPort
{
    bool IsSinglePlayer { get; }
    bool PhotoModeActive { get; set; }
}

public interface ISaveGatePort
{
    bool SaveInProgress { get; }
}

/// <summary>The rendered frame and the quality settings it is rendered with.</summary>
public interface IFramePort
{
    bool DynamicResolution { get; set; }
    Upscaler Upscaler { get; set; }
    AntiAliasing AntiAliasing { get; set; }

    /// <summary>The frame at superSize times the screen's size.</summary>
    Frame Grab(int superSize);
}

/// <summary>Where a finished photo goes.</summary>
public interface IOutputPort
{
    void WritePng(string fileName, byte[] png);
    void WriteSettings(string fileName, string text);
    void AddToSteam(string pngFile, int width, int height);
}

/// <summary>The lens effects; null is the game's own, an effect not held.</summary>
public interface IEffectsPort
{
    float? Get(LensEffect effect);
    void Set(LensEffect effect, float? value);
}
