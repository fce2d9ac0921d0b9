using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;

namespace AskaPhotoMod.Core;

// The rules of photo mode, with no game and no screen anywhere near them. The plumbing says
// what the game does; this says when and why. The panel is only asked - never a reference to it.
public sealed class PhotoModeSession
{
    private readonly ICameraPort _camera;
    private readonly ISubjectsPort _subjects;
    private readonly IInputPort _input;
    private readonly IWorldPort _world;
    private readonly ISessionInfoPort _sessionInfo;
    private readonly ISaveGatePort _saveGate;
    private readonly IFramePort _frame;
    private readonly IOutputPort _output;
    private readonly IEffectsPort _effects;
    private readonly RestoreLedger _ledger = new();
    private readonly RestoreLedger _captureLedger = new();
    private readonly HashSet<Subject> _ledgeredSubjects = [];
    private readonly HashSet<LensEffect> _ledgeredEffects = [];
    private readonly HashSet<string> _ledgeredSceneControls = [];
    private readonly FreeFlyCamera _flyCamera = new();

    public CaptureSize CaptureSize { get; set; } = CaptureSize.X2;
    public GuideSettings Guides { get; } = new();

    public PhotoModeSession(
        ICameraPort camera, ISubjectsPort subjects, IInputPort input, IWorldPort world,
        ISessionInfoPort sessionInfo, ISaveGatePort saveGate, IFramePort frame, IOutputPort output,
        IEffectsPort effects)
    {
        _camera = camera;
        _subjects = subjects;
        _input = input;
        _world = world;
        _sessionInfo = sessionInfo;
        _saveGate = saveGate;
        _frame = frame;
        _output = output;
        _effects = effects;
    }

    public bool IsActive { get; private set; }
    public bool FullPause { get; private set; }

    public float RangeLimit { get; set; }

    // Whether a finished PNG is also added to Steam.
    public bool AddToSteam { get; set; }

    public bool PanelVisible { get; private set; }

    // The aperture rendered while the tilt-shift slider is above zero.
    public const float TiltShiftAperture = 2.8f;

    public const float MaxTiltShiftBlur = 0.2f;

    public float TiltShiftBlur { get; private set; }

    public void SetTiltShiftBlur(float share)
    {
        // The share is held to [0, 0.2]. Any share above zero turns depth of field on, because
        // tilt-shift is rendered through it.
        TiltShiftBlur = System.Math.Clamp(share, 0f, MaxTiltShiftBlur);
        if (TiltShiftBlur > 0f) { DepthOfField = true; }
        RenderLens();
    }

    public float RollDegrees => CameraRoll.Degrees(_camera.Pose.Rotation);

    public EnterResult Enter()
    {
        // A refusal changes nothing, so there is nothing to undo.
        if (!_sessionInfo.IsSinglePlayer) { return EnterResult.RefusedInMultiplayer; }
        if (_saveGate.SaveInProgress) { return EnterResult.RefusedSaveInProgress; }

        try
        {
            _ledger.Change("Photo Mode active", () => _sessionInfo.PhotoModeActive, v => _sessionInfo.PhotoModeActive = v, true);
            _ledger.Change("game input", () => _input.GameInputBlocked, v => _input.GameInputBlocked = v, true);
            _ledger.Change("build aim", () => _input.BuildAimFollowsCamera, v => _input.BuildAimFollowsCamera = v, false);
            _ledger.Change("camera brain", () => _camera.BrainEnabled, v => _camera.BrainEnabled = v, false);

            // The original Roll is undone too, otherwise leaving would lay the game's camera
            // over on its side.
            _ledger.Record("camera pose", () => _camera.Pose, v => _camera.Pose = v);

            _ledger.Change("HUD", () => _subjects.HudHidden, v => _subjects.HudHidden = v, true);
            _ledger.Change("Clock Freeze", () => _world.ClockFrozen, v => _world.ClockFrozen = v, true);
            // Read before the ledger writes zero below; otherwise the pause could only be released
            // to zero.
            _entryTimeScale = _world.TimeScale;
            _ledger.Change("time scale", () => _world.TimeScale, v => _world.TimeScale = v, FullPauseTimeScale);

            // The game's own simulation pause is part of unpausing, so its entry value is
            // restored too.
            _entrySimulationPaused = _world.SimulationPaused;
            _entrySnow = _world.Snow;
            _ledger.Change("simulation pause", () => _world.SimulationPaused, v => _world.SimulationPaused = v, true);

            _ledger.Change("instant exposure", () => _world.InstantExposure, v => _world.InstantExposure = v, true);
            _ledger.Change("cursor", () => _input.CursorFree, v => _input.CursorFree = v, true);

            // Taken from the field of view before the physical lens is switched on, so it is the
            // game's own focal length.
            float gameFocalLength = PhotoLens.FocalLengthFor(_camera.FieldOfView);
            _ledger.Change("lens", () => _camera.PhysicalLens, v => _camera.PhysicalLens = v, true);
            _ledger.Change("anti-aliasing", () => _frame.AntiAliasing, v => _frame.AntiAliasing = v, AntiAliasing.Taa);

            TiltShiftBlur = 0f;
            DepthOfField = true;
            GameFocalLength = gameFocalLength;
            ApplyLens(new PhotoLens(gameFocalLength, EntryAperture, EntryFocusDistance));

            // The free camera starts at the game camera's pose, and its range is measured from the
            // character's position.
            _flyCamera.Start(_camera.Pose, _subjects.CharacterPosition, RangeLimit);
            TimeOfDay = _world.TimeOfDay;
            Fog = _world.Fog;
            Exposure = _world.Exposure;
        }
        catch
        {
            // Never leave the session half-changed - that is exactly what the Ledger arranges.
            _ledger.UndoAll();
            throw;
        }

        // Set only after every entry change has succeeded. A throw above leaves the session
        // inactive with its changes undone.
        IsActive = true;

        // Entry holds the game still so a survey does not walk or drift away from its camera.
        FullPause = true;
        _fullPauseHeldThisVisit = false;
        PanelVisible = true;
        return EnterResult.Entered;
    }

    public const float FullPauseTimeScale = 0f;

    public void SetFullPause(bool on)
    {
        // Turning the pause off goes back to the speed and simulation pause read on Enter, not to
        // running. A game that was already paused on entry stays paused.
        _world.TimeScale = on ? FullPauseTimeScale : _entryTimeScale;
        _world.SimulationPaused = on || _entrySimulationPaused;
        FullPause = on;
    }

    // Re-asserted while the pause is held, because the game writes both back when its menus
    // open and close.
    public bool HoldFullPause()
    {
        // Returns false both when the pause is off and when the time scale is still zero, so the
        // pause is only re-asserted after the game has written it back. The result is true only
        // for the first re-assertion in a visit.
        if (!FullPause || _world.TimeScale == FullPauseTimeScale) { return false; }
        _world.TimeScale = FullPauseTimeScale;
        _world.SimulationPaused = true;
        bool firstThisVisit = !_fullPauseHeldThisVisit;
        _fullPauseHeldThisVisit = true;
        return firstThisVisit;
    }

    public void MoveCamera(CameraInput input, float deltaSeconds)
    {
        _flyCamera.Move(input, deltaSeconds, _camera);
        _camera.Pose = _flyCamera.Pose;
    }

    public float Roll => _flyCamera.RollDegrees;

    public void SetRoll(float degrees)
    {
        _flyCamera.RollDegrees = degrees;
        _camera.Pose = _flyCamera.Pose;
    }

    private const float EntryAperture = 11f;
    private const float EntryFocusDistance = 10f;

    public PhotoLens Lens { get; private set; }

    // The game's own focal length, remembered when photo mode begins so the off option can
    // put the camera back exactly as it was.
    public float GameFocalLength { get; private set; }

    // Whether depth of field is rendered at all.
    public bool DepthOfField { get; private set; }

    public void ApplyGameLens()
    {
        // The off option keeps the entry aperture and focus distance. It only stops rendering
        // them.
        TiltShiftBlur = 0f;
        DepthOfField = false;
        ApplyLens(new PhotoLens(GameFocalLength, EntryAperture, EntryFocusDistance));
    }

    public void SetFocalLength(float millimeters) { var l = Lens; l.FocalLength = millimeters; ApplyLens(l); }
    /// <summary>
    /// Setting the aperture or the focus turns depth of field back on after the game lens option
    /// has turned it off. Setting the focal length does not.
    /// </summary>
    public void SetAperture(float fNumber) { DepthOfField = true; var l = Lens; l.Aperture = fNumber; ApplyLens(l); }
    public void SetFocusDistance(float meters) { DepthOfField = true; var l = Lens; l.FocusDistance = meters; ApplyLens(l); }

    // Region focus: the hit point's depth along the viewing axis becomes the focus distance.
    // A miss leaves the focus alone, and says so.
    public bool FocusAt(Vector2 viewportPoint)
    {
        Vector3? hit = _camera.SurfaceAt(viewportPoint);
        if (!hit.HasValue) { return false; }
        CameraPose pose = _flyCamera.Pose;
        Vector3 toHit = hit.Value - pose.Position;
        // Depth along the viewing axis, not straight-line distance. A hit 10 m away and 60 degrees
        // off-axis gives a focus of 5 m.
        SetFocusDistance(Vector3.Dot(toHit, Vector3.Transform(Vector3.UnitZ, pose.Rotation)));
        return true;
    }

    public void ApplyLensPreset(LensPreset preset)
    {
        TiltShiftBlur = 0f;
        DepthOfField = true;
        ApplyLens(LensPresets.Lens(preset));
    }

    private void ApplyLens(PhotoLens lens)
    {
        // The lens is stored clamped, so Lens always reports what was rendered.
        Lens = lens.Clamped();
        RenderLens();
    }

    // The tilt-shift share is the seam between two renders: the tilt-shift aperture and lens
    // scale while it is above zero, the lens's own aperture once it is not.
    private void RenderLens()
    {
        _camera.SetLens(TiltShiftBlur > 0f
            ? new RenderedLens(Lens.FocalLength, TiltShiftAperture, Lens.FocusDistance, TiltShiftLensScale(), DepthOfField)
            : new RenderedLens(Lens.FocalLength, Lens.Aperture, Lens.FocusDistance, 1f, DepthOfField));
    }

    // The blur grows in proportion to the aperture the way depth of field's own does, so the
    // scale changes continuously with the share rather than as one step.
    private float TiltShiftLensScale()
    {
        // The focus distance is turned into millimetres to match the focal length. At the largest
        // share (0.2), 50 mm and 10 m: 13.44 × 10000 / (2500 + 672) ≈ 42. At a share of 0.1 it is
        // ≈ 23.7. A share of zero gives zero, but the scale is only used while the share is above
        // zero.
        double aperture = TiltShiftBlur * TiltShiftAperture * PhotoLens.SensorHeight;
        double focalLength = Lens.FocalLength;
        double focusDistance = Lens.FocusDistance * 1000d;
        return (float)(aperture * focusDistance
            / (focalLength * focalLength + aperture * focalLength));
    }

    public void ResetCamera()
    {
        _flyCamera.Reset();
        _camera.Pose = _flyCamera.Pose;
    }

    public void SetPanelVisible(bool visible)
    {
        PanelVisible = visible;
        // The cursor follows the panel. The ledger still puts the entry cursor back on leave.
        _input.CursorFree = visible;
    }

    // ---------------------------------------------------------------------
    // The game's own HUD, hidden and shown as one handful
    // ---------------------------------------------------------------------

    // The actual control Photo Mode already hides and restores once on entry and leave.
    // Reported for a Game HUD button that needs to show which state the game is in.
    public bool HudShown => !_subjects.HudHidden;

    // Called when that button is used so it behaves like a permanent control, not the
    // entry/exit restore path.
    public void SetHudShown(bool shown) => _subjects.HudHidden = !shown;

    public bool IsHidden(Subject subject) => _subjects.IsHidden(subject);

    public void SetHidden(Subject subject, bool hidden)
    {
        // Recorded only on the first change of each subject in a visit, so leave restores the
        // state from before that change.
        if (_ledgeredSubjects.Add(subject))
        {
            _ledger.Record(subject + " hidden", () => _subjects.IsHidden(subject), v => _subjects.SetHidden(subject, v));
        }
        _subjects.SetHidden(subject, hidden);
    }

    // About once a second while posing, hides anything new of a subject that is hidden.
    public void KeepSubjectsHidden(float unscaledDeltaSeconds)
    {
        // The scan is skipped, and the timer does not run, while inactive or fully paused.
        if (!IsActive || FullPause) { return; }

        // Unscaled, because a full pause freezes Time.deltaTime.
        _sinceRescan += unscaledDeltaSeconds;
        if (_sinceRescan < RescanSeconds) { return; }
        // Reset rather than reduced, so one long frame cannot start scans back to back.
        _sinceRescan = 0f;

        foreach (Subject subject in Subjects.All)
        {
            if (_subjects.IsHidden(subject)) { _subjects.HideNew(subject); }
        }
    }

    private const float RescanSeconds = 1f;
    private float _sinceRescan;

    // ---------------------------------------------------------------------
    // Day/night, fog, exposure and weather
    // ---------------------------------------------------------------------

    // The time of day in hours [0, 24).
    public float TimeOfDay { get; private set; }

    public void SetTimeOfDay(float hours)
    {
        // Wraps a full day, so 25 hours becomes 1 and -1 becomes 23.
        hours = (hours % 24f + 24f) % 24f;

        // Restored on leave, the same as every other world control here.
        RecordSceneControl("time of day", () => _world.TimeOfDay, v => _world.TimeOfDay = v);

        _world.TimeOfDay = hours;
        TimeOfDay = hours;

        // The preset is written back to itself so that it applies again after the clock moves.
        if (_world.SeasonPreset.HasValue) { _world.SeasonPreset = _world.SeasonPreset; }
    }

    // Fog is a multiplier on the game's own fog density for the current time and weather:
    // 0 is off, 1 is the game's own.
    public float Fog { get; private set; }

    public void SetFog(float multiple)
    {
        RecordSceneControl("fog", () => _world.Fog, v => _world.Fog = v);

        _world.Fog = multiple;
        Fog = multiple;
    }

    // Exposure in EV stops.
    public float Exposure { get; private set; }

    public void SetExposure(float stops)
    {
        RecordSceneControl("exposure", () => _world.Exposure, v => _world.Exposure = v);

        _world.Exposure = stops;
        Exposure = stops;
    }

    private void RecordSceneControl<T>(string name, System.Func<T> read, System.Action<T> write)
    {
        // Recorded once per name, so the restore value is the one from before the first change.
        if (_ledgeredSceneControls.Add(name)) { _ledger.Record(name, read, write); }
    }

    // The game's own forecast by default, with a preset applied on top. Snow, wetness and the
    // forced weather read on first use are what leave puts back.
    public WeatherPreset? Weather { get; private set; }
    public float WeatherStrength { get; private set; } = 1f;

    public void SetWeather(WeatherPreset? preset)
    {
        Weather = preset;
        ApplyWeather();
    }

    public void SetWeatherStrength(float strength)
    {
        WeatherStrength = System.Math.Clamp(strength, 0f, 1f);
        // Without a preset there is nothing to rescale. The strength is kept for when one is
        // chosen.
        if (Weather.HasValue) { ApplyWeather(); }
    }

    private bool _weatherLedgered;

    private void ApplyWeather()
    {
        if (!_weatherLedgered)
        {
            RecordSnow();
            _ledger.Record("wetness", () => _world.Wetness, v => _world.Wetness = v);
            _ledger.Record("weather", () => _world.ForcedWeather, v => _world.ForcedWeather = v);
            _weatherLedgered = true;
        }

        // No preset clears the forced weather, which hands it back to the game's forecast.
        _world.ForcedWeather = Weather.HasValue ? new WeatherOverride(Weather.Value, WeatherStrength) : null;
    }

    // The season preset; the value the game had is put back on leave.
    public Season? SeasonPreset => _world.SeasonPreset;
    private bool _seasonLedgered;

    public void SetSeasonPreset(Season? season)
    {
        if (!_seasonLedgered) { _ledger.Record("season preset", () => _world.SeasonPreset, v => _world.SeasonPreset = v); }
        _seasonLedgered = true;
        _world.SeasonPreset = season;

        if (season.HasValue)
        {
            // Winter writes 0.85 ground snow and every other season writes 0.
            SetGroundSnow(season.Value == Season.Winter ? WinterGroundSnow : 0f);
        }
        else if (_groundSnow.HasValue)
        {
            // What leave does with every other written field: the value entry read goes back.
            _world.Snow = _entrySnow;
            _groundSnow = null;
        }
    }

    // The ground snow written for winter.
    public const float WinterGroundSnow = 0.85f;
    private float? _groundSnow;
    private bool _snowLedgered;

    /// <summary>
    /// Reports the entry snow until something has been written.
    /// </summary>
    public float GroundSnow => _groundSnow ?? _entrySnow;

    public void SetGroundSnow(float snow)
    {
        RecordSnow();
        _groundSnow = System.Math.Clamp(snow, 0f, 1f);
        _world.Snow = _groundSnow.Value;
    }

    private void RecordSnow()
    {
        // The read returns the snow captured on Enter, not the live value. Leave therefore
        // restores the entry snow even when this is first recorded after a season has already
        // changed it.
        if (!_snowLedgered) { _ledger.Record("snow", () => _entrySnow, v => _world.Snow = v); }
        _snowLedgered = true;
    }

    private float _entrySnow;
    private bool _tintLedgered;
    public float? FoliageTint => _world.FoliageTint;

    public void SetFoliageTint(float? tint)
    {
        if (!_tintLedgered) { _ledger.Record("foliage tint", () => _world.FoliageTint, v => _world.FoliageTint = v); }
        _tintLedgered = true;
        // Null removes the tint override. A value is held to [0, 1].
        _world.FoliageTint = tint.HasValue ? System.Math.Clamp(tint.Value, 0f, 1f) : null;
    }

    // The lens effects: a set value holds the game's own effect at a level, and the value
    // read before the first change is put back on leave.
    public float EffectValue(LensEffect effect) => _effects.Get(effect) ?? 0f;

    public void SetEffect(LensEffect effect, float value)
    {
        if (_ledgeredEffects.Add(effect)) { _ledger.Record(LensEffects.Label(effect), () => _effects.Get(effect), v => _effects.Set(effect, v)); }
        // Held to each effect's own range. The recorded value is the one read before the first
        // change, which may be null.
        _effects.Set(effect, System.Math.Clamp(value, LensEffects.Min(effect), LensEffects.Max(effect)));
    }

    private float _entryTimeScale;
    private bool _entrySimulationPaused;
    private bool _fullPauseHeldThisVisit;

    public LeaveResult Leave()
    {
        // Every once-only record flag is cleared, so the next visit records the values as they are
        // then.
        _ledgeredEffects.Clear();
        IsActive = false;
        FullPause = false;
        PanelVisible = false;
        _ledgeredSubjects.Clear();
        _weatherLedgered = false;
        _snowLedgered = false;
        _groundSnow = null;
        Weather = null;
        WeatherStrength = 1f;
        _seasonLedgered = false;
        _tintLedgered = false;
        _ledgeredSceneControls.Clear();

        // The capture's staging is undone first so the ledger below still restores to the
        // entry values captured on Enter.
        var failures = new List<RestoreFailure>(RestoreCaptureQuality());
        failures.AddRange(_ledger.UndoAll());
        return new LeaveResult(failures);
    }

    // Captures larger than this are written but not added to Steam.
    public const CaptureSize LargestForSteam = CaptureSize.X2;

    private float _captureProgress;

    public float CaptureProgress => Volatile.Read(ref _captureProgress);

    // Grab → encode+write on a background task → (optional) Steam.
    public Task<CapturedPhoto> Capture(System.DateTime takenAt)
    {
        Frame frame = GrabAtFullQuality(CaptureSize);
        string stamp = PhotoName(takenAt);

        // Only flagged when Steam was asked for. Sizes are compared as their integer multiples.
        bool tooLargeForSteam = AddToSteam && CaptureSize > LargestForSteam;
        var photo = new CapturedPhoto(stamp + ".png", stamp + ".txt", frame.Width, frame.Height, tooLargeForSteam);

        // Built here, before the task, so it reads the session as it stood at the grab. The task
        // uses only the frame, the names and this text.
        string settings = SettingsText(photo);
        bool addToSteam = AddToSteam && !tooLargeForSteam;
        // Progress goes to 1 only after the PNG, the settings and any Steam step. If a write
        // throws, the task faults and progress stays at 0.
        Volatile.Write(ref _captureProgress, 0f);
        return Task.Run(() =>
        {
            _output.WritePng(photo.PngFile, PngEncoder.Encode(frame));
            _output.WriteSettings(photo.SettingsFile, settings);
            Exception? steamError = null;
            if (addToSteam)
            {
                // A Steam failure does not fault the task. The PNG and settings are already
                // written, and the error travels in SteamError.
                try { _output.AddToSteam(photo.PngFile, photo.Width, photo.Height); }
                catch (Exception error) { steamError = error; }
            }
            Volatile.Write(ref _captureProgress, 1f);
            return photo with { SteamError = steamError };
        });
    }

    // The staging - dynamic resolution off and the upscaler to none, with the values read
    // before held for restore - so the grab gets the scene at its own resolution.
    public void PrepareCapture()
    {
        // A second Change would read the staged values as the ones to restore, so staging is
        // recorded once until it is restored.
        if (_captureQualityPrepared) { return; }
        _captureQualityPrepared = true;
        try
        {
            _captureLedger.Change("dynamic resolution", () => _frame.DynamicResolution, v => _frame.DynamicResolution = v, false);
            _captureLedger.Change("upscaler", () => _frame.Upscaler, v => _frame.Upscaler = v, Upscaler.None);
        }
        catch
        {
            // Undoes whichever step was staged before the throw and clears the flag, so a later
            // call stages afresh.
            RestoreCaptureQuality();
            throw;
        }
    }

    private bool _captureQualityPrepared;

    private IReadOnlyList<RestoreFailure> RestoreCaptureQuality()
    {
        _captureQualityPrepared = false;
        return _captureLedger.UndoAll();
    }

    private Frame GrabAtFullQuality(CaptureSize size)
    {
        Frame frame;
        IReadOnlyList<RestoreFailure> failures;
        try
        {
            // Does nothing when the staging is already in place.
            PrepareCapture();
            frame = _frame.Grab((int)size);
        }
        finally
        {
            // Runs even when the grab throws, so the staged quality never outlives the grab.
            failures = RestoreCaptureQuality();
        }

        // A restore that failed is not silently swallowed - that is the game state being
        // left changed.
        if (failures.Count > 0)
        {
            throw new System.InvalidOperationException(
                "The capture could not restore " + string.Join(", ", failures.Select(f => f.Step)),
                new System.AggregateException(failures.Select(f => f.Error)));
        }

        return frame;
    }

    // The capture time, with a running suffix for further photos taken within the same second;
    // the PNG and its settings file share the name.
    private string? _lastStamp;
    private int _photosThisStamp;

    private string PhotoName(System.DateTime takenAt)
    {
        // InvariantCulture regardless of the host culture, so the name is always readable.
        string stamp = takenAt.ToString("yyyy-MM-dd_HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);
        // The count restarts whenever the second changes. Three photos within one second are named
        // stamp, stamp_2 and stamp_3.
        _photosThisStamp = stamp == _lastStamp ? _photosThisStamp + 1 : 1;
        _lastStamp = stamp;
        return _photosThisStamp == 1
            ? stamp
            : stamp + "_" + _photosThisStamp.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    // The settings file - every value to reproduce the shot.
    private const string Signed1 = "0.#;-0.#;0";
    private const string Signed2 = "0.##;-0.##;0";

    private string SettingsText(CapturedPhoto photo)
    {
        var text = new System.Text.StringBuilder();
        text.Append("Photo Mod photo ").Append(photo.PngFile).Append("\r\n");

        text.Append("Capture size: ").Append((int)CaptureSize).Append("x (")
            .Append(photo.Width).Append(" x ").Append(photo.Height)
            .Append(" pixels)\r\n");
        text.Append("Game HUD: ").Append(_subjects.HudHidden ? "hidden" : "shown").Append("\r\n");
        string hidden = string.Join(", ", Subjects.All.Where(_subjects.IsHidden));
        text.Append("Hidden subjects: ").Append(hidden.Length > 0 ? hidden : "none").Append("\r\n");

        text.Append("Focal length: ").Append(Number(Lens.FocalLength, "0.#"))
            .Append(" mm (vertical field of view ")
            .Append(Number(Lens.FieldOfView, "0.0"))
            .Append(" degrees on a ")
            .Append(Number(PhotoLens.SensorWidth, "0")).Append(" x ")
            .Append(Number(PhotoLens.SensorHeight, "0"))
            .Append(" mm sensor)\r\n");
        // Off when no depth of field is rendered at all (the game's current view).
        text.Append("Aperture: ").Append(DepthOfField ? "f/" + Number(Lens.Aperture, "0.#") : "off")
            .Append("\r\n");
        text.Append("Focus distance: ")
            .Append(Number(Lens.FocusDistance, "0.##")).Append(" m\r\n");
        text.Append("Roll: ").Append(Number(Roll, "0.#")).Append(" degrees\r\n");

        var pose = _flyCamera.Pose;
        text.Append("Camera position (x, y, z in meters): ").Append(Number(pose.Position.X, Signed2))
            .Append(", ").Append(Number(pose.Position.Y, Signed2))
            .Append(", ").Append(Number(pose.Position.Z, Signed2)).Append("\r\n");
        text.Append("Yaw: ").Append(Number(_flyCamera.YawDegrees, Signed1)).Append(" degrees\r\n");
        text.Append("Pitch: ").Append(Number(_flyCamera.PitchDegrees, Signed1))
            .Append(" degrees, positive looks down\r\n");

        text.Append("Time of day: ").Append(ClockTime(TimeOfDay)).Append("\r\n");
        text.Append("Fog: ").Append(FogText(Fog)).Append("\r\n");
        // An explicit plus sign, so a brightening is not read as unsigned.
        text.Append("Exposure: ").Append(Number(Exposure, "+0.#;-0.#;0")).Append(" stops\r\n");
        text.Append("Weather: ").Append(Weather.HasValue
            ? Weather.Value + " at strength " + Number(WeatherStrength, "0.##")
            : "game forecast").Append("\r\n");
        text.Append("Season preset: ").Append(SeasonPreset?.ToString() ?? "off").Append("\r\n");
        text.Append("Foliage tint: ").Append(FoliageTint is { } tint ? Number(tint, "0.##") : "off").Append("\r\n");
        text.Append("Ground snow: ").Append(Number(GroundSnow, "0.##")).Append("\r\n");
        foreach (LensEffect effect in LensEffects.All)
        {
            float? value = _effects.Get(effect);
            text.Append(LensEffects.Label(effect)).Append(": ")
                .Append(value is { } v ? Number(v, "0.##") : "game's own").Append("\r\n");
        }
        text.Append(TiltShiftBlur > 0f ? TiltShiftText() : "Tilt-shift: off").Append("\r\n");
        return text.ToString();
    }

    // A number written invariant, so a comma-decimal host culture never writes one a machine
    // downstream cannot parse.
    private static string Number(float value, string format) => value.ToString(format, System.Globalization.CultureInfo.InvariantCulture);

    private string TiltShiftText()
    {
        // The share as the percentage of the frame's height it blurs, and the lens scale the
        // renderer is given.
        float scale = TiltShiftLensScale();
        // Scales below 1 keep three significant digits. Larger ones are rounded to whole numbers.
        return "Tilt-shift: blur " + Number(TiltShiftBlur * 100f, "0.#") + "% of the height, lens scale "
            + (scale < 1f ? Number(scale, "G3") : Number(System.MathF.Round(scale), "0")) + "x";
    }

    // The clock value as a 24-hour HH:mm.
    public static string ClockTime(float hours)
    {
        // Rounded to the nearest minute, then held at 23:59 so that 23.995 hours (1439.7 minutes,
        // which rounds to 1440) never reads 24:00. 13.5 hours gives 13:30.
        int minutes = (int)System.Math.Round(hours * 60f);
        minutes = System.Math.Min(minutes, 24 * 60 - 1);
        return (minutes / 60).ToString("00", System.Globalization.CultureInfo.InvariantCulture)
            + ":" + (minutes % 60).ToString("00", System.Globalization.CultureInfo.InvariantCulture);
    }

    private static string FogText(float fog)
    {
        // Exactly 0 and exactly 1 are written as words. Any other value is written as a multiple.
        return fog == 0f ? "off" : fog == 1f ? "the game's own" : Number(fog, "0.##") + " times the game's density";
    }
}
