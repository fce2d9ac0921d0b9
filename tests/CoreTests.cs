/*
 * Checks the Core rules without the game. RestoreLedger's undo order and failure handling come
 * first. PhotoModeSession's entry, leave, lens limits, photo naming and settings text are then
 * tested against one fake that implements every port. FreeFlyCamera's motion limits, the PNG
 * encoder and the geometry helpers follow; the PNG is checked by decoding its bytes by hand. Each
 * session test gets a new fake and a new session, so it starts from the fake's defaults. The
 * fake's State string is the yardstick for both "nothing changed" and "everything restored". The
 * camera tests reuse the fake only for its collision sweep.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Numerics;
using System.Text;
using Xunit;

namespace AskaPhotoMod.Core.Tests;

// The Core rules the plug-in's jobs rest on, run against plain data and one fake of the ports.
public class RestoreLedgerTests
{
    /// <summary>
    /// Both changes act on the same variable: the first records 1 and writes 2, and the second
    /// records 2 and writes 3. Undoing newest first writes 2 and then 1, so x ends at its value
    /// from before any change. Undoing oldest first would leave it at 2.
    /// </summary>
    [Fact]
    public void UndoAll_GoesInReverseOrder_SoAValueChangedTwiceGetsItsFirstOriginal()
    {
        var ledger = new RestoreLedger();
        int x = 1;
        ledger.Change("a", () => x, v => x = v, 2);
        ledger.Change("b", () => x, v => x = v, 3);
        Assert.Empty(ledger.UndoAll());
        Assert.Equal(1, x);
    }

    /// <summary>
    /// Record registers a restore step without writing, so the throwing writer of "bad" runs only
    /// inside UndoAll. Its failure comes back as the step name with the same exception object, and
    /// the steps on either side still restore. The second empty UndoAll shows the ledger is
    /// emptied, including the step that failed.
    /// </summary>
    [Fact]
    public void UndoAll_CollectsFailures_RestoresTheRest_AndDoesNotRetry()
    {
        var ledger = new RestoreLedger();
        var error = new IOException("stuck");
        int x = 1, y = 1;
        ledger.Change("x", () => x, v => x = v, 2);
        ledger.Record<int>("bad", () => 0, _ => throw error);
        ledger.Change("y", () => y, v => y = v, 2);

        var failure = Assert.Single(ledger.UndoAll());
        Assert.Equal(("bad", error), (failure.Step, failure.Error));
        Assert.Equal((1, 1), (x, y));
        Assert.Empty(ledger.UndoAll());
    }

    /// <summary>
    /// Change reads the current value before it writes. When that read throws, the exception
    /// escapes, the writer is never called and no step is left for UndoAll.
    /// </summary>
    [Fact]
    public void Change_WhoseReadThrows_WritesAndRecordsNothing()
    {
        var ledger = new RestoreLedger();
        int writes = 0;
        Assert.Throws<IOException>(() => ledger.Change<int>("x", () => throw new IOException(), _ => writes++, 5));
        Assert.Empty(ledger.UndoAll());
        Assert.Equal(0, writes);
    }
}

public class PhotoModeSessionTests
{
    // Every port in one fake; the values start away from what entry writes, so a restore shows.
    internal sealed class Ports : ICameraPort, ISubjectsPort, IInputPort, IWorldPort, ISessionInfoPort,
        ISaveGatePort, IFramePort, IOutputPort, IEffectsPort
    {
        public bool BrainEnabled { get; set; } = true;
        /// <summary>
        /// A z of -0.004 is what the settings text later prints as a plain 0, so the rounding must
        /// drop the sign. Yaw -30 and pitch 10 print back as the same degrees.
        /// </summary>
        public CameraPose Pose { get; set; } = new(new(1.5f, -2.25f, -0.004f),
            Quaternion.CreateFromYawPitchRoll(-30f * Deg, 10f * Deg, 0f));
        public float FieldOfView { get; set; } = 60f;
        public bool PhysicalLens { get; set; }
        public RenderedLens Rendered;
        public void SetLens(RenderedLens lens) => Rendered = lens;
        /// <summary>
        /// Always null, so no click-focus happens in these tests.
        /// </summary>
        public Vector3? SurfaceAt(Vector2 viewportPoint) => null;
        public float? Obstacle;
        /// <summary>
        /// Obstacle is what every sweep returns. SweptTo keeps the last target asked for, so the
        /// camera tests can check how far a move tried to go.
        /// </summary>
        public Vector3 SweptTo;
        public float? CollisionDistance(Vector3 from, Vector3 to) { SweptTo = to; return Obstacle; }

        public Vector3 CharacterPosition { get; set; }
        public bool HudHidden { get; set; }
        /// <summary>
        /// Villagers start hidden, which is why the settings text lists Villagers before Creatures,
        /// and why Leave must hide them again after a test shows them.
        /// </summary>
        public HashSet<Subject> Hidden = [Subject.Villagers];
        public bool IsHidden(Subject subject) => Hidden.Contains(subject);
        public void SetHidden(Subject subject, bool hidden) { if (hidden) Hidden.Add(subject); else Hidden.Remove(subject); }
        public void HideNew(Subject subject) { }

        public bool GameInputBlocked { get; set; }
        public bool BuildAimFollowsCamera { get; set; } = true;
        public bool CursorFree { get; set; }

        public float TimeOfDay { get; set; } = 9f;
        public float Fog { get; set; } = 1f;
        public float Exposure { get; set; }
        public bool InstantExposure { get; set; }
        public bool ClockFrozen { get; set; }
        public float TimeScale { get; set; } = 1f;
        public bool SimulationPaused { get; set; }
        public float Snow { get; set; } = 0.3f;
        public float Wetness { get; set; } = 0.2f;
        public WeatherOverride? ForcedWeather { get; set; }
        public Season? SeasonPreset { get; set; }
        public float? FoliageTint { get; set; }

        public bool IsSinglePlayer { get; set; } = true;
        public bool PhotoModeActive { get; set; }
        public bool SaveInProgress { get; set; }

        public bool DynamicResolution { get; set; } = true;
        public Upscaler Upscaler { get; set; } = Upscaler.Dlss;
        public bool FailAntiAliasing;
        private AntiAliasing _antiAliasing = AntiAliasing.Fxaa;
        public AntiAliasing AntiAliasing
        {
            get => _antiAliasing;
            // When FailAntiAliasing is set, the setter throws before storing, so the getter, and
            // with it State(), still shows the old value.
            set => _antiAliasing = FailAntiAliasing ? throw new IOException("anti-aliasing") : value;
        }
        /// <summary>
        /// Returns an RGBA frame of 3s by 2s pixels at 4 bytes each, hence 24·s² bytes. At the
        /// default 2x this is 6 x 4 pixels, as the settings text reports.
        /// </summary>
        public Frame Grab(int superSize) => new(3 * superSize, 2 * superSize, new byte[24 * superSize * superSize]);

        public string? Settings;
        public void WritePng(string fileName, byte[] png) { }
        /// <summary>
        /// Settings keeps only the last text written.
        /// </summary>
        public void WriteSettings(string fileName, string text) => Settings = text;
        public void AddToSteam(string pngFile, int width, int height) { }

        /// <summary>
        /// Only Vignette has a starting value. Get on any other effect yields null, which the
        /// settings text prints as "game's own".
        /// </summary>
        public Dictionary<LensEffect, float?> Effects = new() { [LensEffect.Vignette] = 0.4f };
        public float? Get(LensEffect effect) => Effects.GetValueOrDefault(effect);
        public void Set(LensEffect effect, float? value) => Effects[effect] = value;

        // Everything the session may change and must put back; the rendered lens is left out, as the
        // physical lens switched back off no longer uses it.
        public string State() => string.Join("|", BrainEnabled, Pose, PhysicalLens, HudHidden,
            string.Join(",", Subjects.All.Where(IsHidden)), GameInputBlocked, BuildAimFollowsCamera, CursorFree,
            TimeOfDay, Fog, Exposure, InstantExposure, ClockFrozen, TimeScale, SimulationPaused, Snow, Wetness,
            ForcedWeather, SeasonPreset, FoliageTint, PhotoModeActive, DynamicResolution, Upscaler, AntiAliasing,
            string.Join(",", LensEffects.All.Select(Get)));
    }

    /// <summary>
    /// Converts degrees to radians for Quaternion.CreateFromYawPitchRoll.
    /// </summary>
    internal const float Deg = MathF.PI / 180f;
    private readonly Ports _ports = new();
    private readonly PhotoModeSession _session;

    public PhotoModeSessionTests() => _session = new(_ports, _ports, _ports, _ports, _ports, _ports, _ports, _ports, _ports)
        { RangeLimit = 100f };

    /// <summary>
    /// One row is multiplayer with no save; the other is single player while saving. Each refusal
    /// reason is therefore reached on its own.
    /// </summary>
    [Theory]
    [InlineData(false, false, EnterResult.RefusedInMultiplayer)]
    [InlineData(true, true, EnterResult.RefusedSaveInProgress)]
    public void Enter_Refused_ChangesNothing(bool singlePlayer, bool saving, EnterResult expected)
    {
        _ports.IsSinglePlayer = singlePlayer;
        _ports.SaveInProgress = saving;
        string before = _ports.State();
        Assert.Equal(expected, _session.Enter());
        Assert.Equal(before, _ports.State());
        Assert.False(_session.IsActive);
    }

    [Fact]
    public void Enter_WhoseSetterThrowsMidway_UndoesEveryEarlierChange_AndStaysInactive()
    {
        // The anti-aliasing write fails after earlier entry writes have gone through. An unchanged
        // State() proves each of those writes was put back before the exception reached the
        // caller.
        _ports.FailAntiAliasing = true;
        string before = _ports.State();
        Assert.Throws<IOException>(() => _session.Enter());
        Assert.Equal(before, _ports.State());
        Assert.False(_session.IsActive);
    }

    [Fact]
    public void Leave_RestoresEveryEntryValue()
    {
        string before = _ports.State();
        Assert.Equal(EnterResult.Entered, _session.Enter());
        // Moving forward for half a second, turning, and setting a roll all change Pose, so the
        // camera pose must come back through the restore as well.
        _session.MoveCamera(new CameraInput { Forward = 1f, AimX = 50f }, 0.5f);
        _session.SetRoll(20f);
        _session.SetHudShown(true);
        _session.SetHidden(Subject.Player, true);
        // Showing, hiding and showing villagers again, and setting the time twice, check that
        // repeated changes to one value still restore the value from before entry.
        _session.SetHidden(Subject.Villagers, false);
        _session.SetHidden(Subject.Villagers, true);
        _session.SetHidden(Subject.Villagers, false);
        _session.SetTimeOfDay(20f);
        _session.SetTimeOfDay(21f);
        _session.SetFog(0f);
        _session.SetExposure(-1f);
        _session.SetFullPause(false);
        _session.SetWeather(WeatherPreset.Blizzard);
        _session.SetSeasonPreset(Season.Winter);
        _session.SetFoliageTint(0.5f);
        _session.SetEffect(LensEffect.Vignette, 1f);
        _session.SetEffect(LensEffect.FilmGrain, 0.5f);
        _session.SetPanelVisible(false);
        // PrepareCapture is included so that anything it changes is also covered by the restore.
        _session.PrepareCapture();
        Assert.NotEqual(before, _ports.State());

        // Leave hands back the ledger's failures; none are expected here.
        Assert.Empty(_session.Leave().Failures);
        Assert.Equal(before, _ports.State());
        Assert.False(_session.IsActive);
    }

    [Fact]
    public void Lens_IsClampedToItsRange_AsRendered()
    {
        _session.Enter();
        // Out-of-range values are held to the lens limits: focal length 500 becomes 200, aperture
        // 0.5 becomes 1.4, and focus 5000 becomes 1000. Sensor scale stays 1 and depth of field is
        // on. A focal length of 1 then goes to the lower bound of 8.
        _session.SetFocalLength(500f);
        _session.SetAperture(0.5f);
        _session.SetFocusDistance(5000f);
        Assert.Equal(new RenderedLens(200f, 1.4f, 1000f, 1f, true), _ports.Rendered);
        _session.SetFocalLength(1f);
        Assert.Equal(8f, _ports.Rendered.FocalLength);
    }

    [Fact]
    public void TiltShift_RendersItsApertureAndScale_WhileAboveZero()
    {
        _session.Enter();
        // The game lens is applied first, so the later tilt-shift has to turn depth of field back
        // on by itself.
        _session.ApplyGameLens();
        _session.SetFocalLength(50f);
        _session.SetTiltShiftBlur(0.5f); // held to 0.2, and turns depth of field back on
        Assert.Equal(0.2f, _session.TiltShiftBlur);
        var lens = _ports.Rendered;
        // While the blur is above zero, the aperture renders as 2.8 whatever was set.
        Assert.Equal((50f, 2.8f, 10f, true), (lens.FocalLength, lens.Aperture, lens.FocusDistance, lens.DepthOfField));
        Assert.Equal(42.37f, lens.SensorScale, 0.01f); // 13.44 x 10000 / (2500 + 672)
        _session.SetTiltShiftBlur(0.1f);
        // The smaller blur of 0.1 gives a smaller lens scale at the same 50 mm.
        Assert.Equal(23.7f, _ports.Rendered.SensorScale, 0.01f);
        _session.SetTiltShiftBlur(0f);
        // At zero, the sensor scale returns to 1 and the aperture renders as 11, with depth of
        // field still on.
        Assert.Equal(new RenderedLens(50f, 11f, 10f, 1f, true), _ports.Rendered);
    }

    [Fact]
    public async Task PhotoNames_CountWithinOneSecond_AndRestartOnTheNext()
    {
        _session.Enter();
        var taken = new DateTime(2024, 5, 6, 7, 8, 9, 100);
        var names = new List<string>();
        // The base time is 100 ms into a second. Offsets of 0, 400 and 850 ms stay in that second
        // and get no suffix, then _2, then _3. An offset of 1000 ms crosses into the next second,
        // whose first photo has no suffix again.
        foreach (int ms in new[] { 0, 400, 850, 1000 })
        {
            var photo = await _session.Capture(taken.AddMilliseconds(ms));
            // The settings file always shares the PNG's name, with a .txt extension.
            Assert.Equal(Path.ChangeExtension(photo.PngFile, ".txt"), photo.SettingsFile);
            names.Add(photo.PngFile);
        }
        Assert.Equal(["2024-05-06_07-08-09.png", "2024-05-06_07-08-09_2.png", "2024-05-06_07-08-09_3.png",
            "2024-05-06_07-08-10.png"], names);
    }

    [Fact]
    public async Task SettingsText_WritesEveryValue_InvariantUnderACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so any culture-sensitive formatting would print
        // "3,46" instead of "3.46".
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            _session.Enter();
            _session.SetHidden(Subject.Creatures, true);
            _session.SetFocalLength(35f);
            _session.SetAperture(2.8f);
            _session.SetFocusDistance(3.456f);
            _session.SetRoll(-12.5f);
            // 30.25 h wraps past 24 to 6.25 h, which prints as 06:15.
            _session.SetTimeOfDay(30.25f);
            _session.SetFog(1.25f);
            _session.SetExposure(1.5f);
            _session.SetWeather(WeatherPreset.Fog);
            _session.SetWeatherStrength(0.75f);
            _session.SetSeasonPreset(Season.Winter);
            // A tint of 1.7 prints as the upper bound 1. Likewise, lens distortion -3 prints as
            // -1.
            _session.SetFoliageTint(1.7f);
            _session.SetEffect(LensEffect.Vignette, 0.25f);
            _session.SetEffect(LensEffect.LensDistortion, -3f);
            _session.SetTiltShiftBlur(0.1f);
            await _session.Capture(new DateTime(2024, 5, 6, 7, 8, 9));
        }
        finally { CultureInfo.CurrentCulture = culture; }

        // Some lines are derived rather than set. Focal length 35 gives 2·atan(12/35) ≈ 37.85,
        // printed as 37.8 degrees. Snow 0.85 comes from the Winter preset, since snow is never set
        // directly. Film grain has no value in the fake, so it reads "game's own". The 2x capture
        // of the 3 x 2 grab is 6 x 4. Every line ends with CRLF, including the last.
        Assert.Equal(string.Join("\r\n",
            "Photo Mod photo 2024-05-06_07-08-09.png",
            "Capture size: 2x (6 x 4 pixels)",
            "Game HUD: hidden",
            "Hidden subjects: Villagers, Creatures",
            "Focal length: 35 mm (vertical field of view 37.8 degrees on a 36 x 24 mm sensor)",
            "Aperture: f/2.8",
            "Focus distance: 3.46 m",
            "Roll: -12.5 degrees",
            "Camera position (x, y, z in meters): 1.5, -2.25, 0",
            "Yaw: -30 degrees",
            "Pitch: 10 degrees, positive looks down",
            "Time of day: 06:15",
            "Fog: 1.25 times the game's density",
            "Exposure: +1.5 stops",
            "Weather: Fog at strength 0.75",
            "Season preset: Winter",
            "Foliage tint: 1",
            "Ground snow: 0.85",
            "Vignette: 0.25",
            "Film grain: game's own",
            "Lens distortion: -1",
            "Tilt-shift: blur 10% of the height, lens scale 16x", ""), _ports.Settings);
    }

    /// <summary>
    /// 9.9999 h is 599.99 minutes, which rounds up to 10:00. 23.995 h is 1439.7 minutes, which
    /// rounds to 1440 but is held at 23:59.
    /// </summary>
    [Theory]
    [InlineData(13.5f, "13:30")]
    [InlineData(9.9999f, "10:00")]
    [InlineData(23.995f, "23:59")]
    public void ClockTime_RoundsToTheMinute_AndNeverReads24(float hours, string expected) =>
        Assert.Equal(expected, PhotoModeSession.ClockTime(hours));
}

/// <summary>
/// Each test starts the camera at the origin looking along +Z, with the range centred on the origin
/// and limited to 10 m. The shared fake only answers collision sweeps.
/// </summary>
public class FreeFlyCameraTests
{
    private readonly PhotoModeSessionTests.Ports _ports = new();
    private readonly FreeFlyCamera _camera = new();

    public FreeFlyCameraTests() => _camera.Start(new(Vector3.Zero, Quaternion.Identity), Vector3.Zero, 10f);

    [Fact]
    public void Move_IsHeldWithinRangeOfTheCentre()
    {
        _camera.Move(new CameraInput { Forward = 1f }, 1.5f, _ports); // 15 m out, pulled back to 10
        Assert.Equal(new Vector3(0f, 0f, 10f), _camera.Pose.Position);
    }

    [Theory]
    [InlineData(2f, 1.7f)] // stops a sphere radius short
    [InlineData(0.1f, 0f)] // already within the radius: never backs up
    public void Move_StopsShortOfACollision(float obstacle, float expected)
    {
        _ports.Obstacle = obstacle;
        _camera.Move(new CameraInput { Forward = 1f }, 0.5f, _ports);
        Assert.Equal(new Vector3(0f, 0f, 5.3f), _ports.SweptTo);
        Assert.Equal(expected, _camera.Pose.Position.Z, 1e-5f);
    }

    [Fact]
    public void Aim_TurnsATenthDegreePerUnit_AndPitchStopsAt89()
    {
        // At a tenth of a degree per unit, AimX 10 turns 1 degree. The huge negative AimY pushes
        // pitch far beyond its bound, so it stops at 89, and negative AimY raises pitch toward
        // looking down.
        _camera.Move(new CameraInput { AimX = 10f, AimY = -1e6f }, 0f, _ports);
        Assert.Equal(1f, _camera.YawDegrees, 1e-4f);
        Assert.Equal(89f, _camera.PitchDegrees, 1e-3f);
        Assert.True(Vector3.Transform(Vector3.UnitZ, _camera.Pose.Rotation).Y < -0.99f); // positive pitch looks down
        _camera.Move(new CameraInput { AimY = 2e6f }, 0f, _ports);
        Assert.Equal(-89f, _camera.PitchDegrees, 1e-3f);
    }

    /// <summary>
    /// Faster scales movement by 5 and Slower by 0.2, so 0.1 s at 10 m/s moves 1 m, 5 m or 0.2 m,
    /// and both together cancel back to 1 m. The last row moves only by two wheel notches at zero
    /// frame time: 2 × 0.5 m × 5 = 5 m.
    /// </summary>
    [Theory]
    [InlineData(false, false, 0f, 0.1f, 1f)]
    [InlineData(true, false, 0f, 0.1f, 5f)]
    [InlineData(false, true, 0f, 0.1f, 0.2f)]
    [InlineData(true, true, 0f, 0.1f, 1f)]
    [InlineData(true, false, 2f, 0f, 5f)] // the wheel ignores frame time but not the modifiers
    public void SpeedModifiers_ScaleMovementAndWheel(bool faster, bool slower, float notches, float seconds, float metres)
    {
        _camera.Move(new CameraInput { Forward = seconds > 0f ? 1f : 0f, WheelNotches = notches, Faster = faster, Slower = slower },
            seconds, _ports);
        Assert.Equal(metres, _camera.Pose.Position.Z, 1e-5f);
    }

    [Fact]
    public void Reset_ReturnsToTheEntryPose_AndTurnsOnFromItsDirection()
    {
        const float deg = PhotoModeSessionTests.Deg;
        var entry = new CameraPose(new(1f, 2f, 3f), Quaternion.CreateFromYawPitchRoll(30f * deg, 20f * deg, 0f));
        _camera.Start(entry, Vector3.Zero, 100f);
        _camera.Move(new CameraInput { Forward = 1f, AimX = 300f, AimY = 100f }, 0.5f, _ports);
        _camera.RollDegrees = 15f;

        // Reset puts back the entry pose and zero roll. The next aim of 10 units then adds 1
        // degree to the entry yaw of 30, not to the yaw reached before, so yaw and pitch are taken
        // again from the entry rotation.
        _camera.Reset();
        Assert.Equal(entry, _camera.Pose);
        Assert.Equal(0f, _camera.RollDegrees);
        _camera.Move(new CameraInput { AimX = 10f }, 0f, _ports);
        Assert.Equal(31f, _camera.YawDegrees, 1e-3f);
        Assert.Equal(20f, _camera.PitchDegrees, 1e-3f);
    }
}

public class PngEncoderTests
{
    [Fact]
    public void Encode_DecodesBackToTheFramesPixels()
    {
        // Three by two RGBA pixels. The values 250 + 47i wrap modulo 256, so neighbouring bytes
        // often go below zero when the Sub filter subtracts them.
        byte[] rgba = new byte[3 * 2 * 4];
        for (int i = 0; i < rgba.Length; i++) rgba[i] = (byte)(250 + i * 47); // neighbours wrap when subtracted
        byte[] png = PngEncoder.Encode(new Frame(3, 2, rgba));

        // The eight bytes every PNG file starts with.
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
        var chunks = new List<(string Type, byte[] Data)>();
        // Each chunk is a 4-byte big-endian length, a 4-byte type, the data, and a CRC over type
        // and data. The next chunk therefore starts 12 + length bytes further on.
        for (int at = 8; at < png.Length;)
        {
            int length = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(at));
            var typeAndData = png.AsSpan(at + 4, 4 + length);
            Assert.Equal(Crc(typeAndData), BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(at + 8 + length)));
            chunks.Add((Encoding.ASCII.GetString(typeAndData[..4]), typeAndData[4..].ToArray()));
            at += 12 + length;
        }
        Assert.Equal(["IHDR", "IDAT", "IEND"], chunks.Select(c => c.Type));
        // IHDR holds width 3, height 2, bit depth 8 and colour type 2 (RGB without alpha),
        // followed by compression, filter and interlace methods of 0.
        Assert.Equal(new byte[] { 0, 0, 0, 3, 0, 0, 0, 2, 8, 2, 0, 0, 0 }, chunks[0].Data);

        using var inflate = new ZLibStream(new MemoryStream(chunks[1].Data), CompressionMode.Decompress);
        using var raw = new MemoryStream();
        inflate.CopyTo(raw);
        byte[] rows = raw.ToArray();
        // Each row is one filter-type byte plus 3 pixels of 3 bytes, so two rows make 20 bytes;
        // the alpha channel is dropped.
        Assert.Equal(2 * (1 + 3 * 3), rows.Length);
        var rgb = new List<byte>();
        // Undoes the Sub filter: every byte after the first pixel adds the reconstructed byte
        // three places to its left. Writing each result back into rows makes later bytes add
        // reconstructed values rather than filtered ones.
        for (int y = 0, start = 0; y < 2; y++, start += 10)
        {
            Assert.Equal(1, rows[start]); // Sub
            for (int i = 1; i < 10; i++)
                rgb.Add(rows[start + i] = (byte)(rows[start + i] + (i > 3 ? rows[start + i - 3] : 0)));
        }
        // The input without every fourth (alpha) byte.
        Assert.Equal(rgba.Where((_, i) => i % 4 != 3), rgb);
    }

    /// <summary>
    /// Bitwise CRC-32 in the reflected form PNG uses: the register starts at all ones and the
    /// result is inverted at the end.
    /// </summary>
    private static uint Crc(ReadOnlySpan<byte> bytes)
    {
        uint c = uint.MaxValue;
        foreach (byte b in bytes)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        }
        return ~c;
    }
}

public class GeometryTests
{
    /// <summary>
    /// A triangle in the z = 0 plane with its base from x −1 to 1 at y −1 and its apex at (0, 1).
    /// </summary>
    private static readonly Vector3 A = new(-1f, -1f, 0f), B = new(1f, -1f, 0f), C = new(0f, 1f, 0f);

    [Fact]
    public void RayMesh_Hit_IsTwoSided_AndRejectsMissesParallelsAndItsOrigin()
    {
        // Rays from z −5 along +Z and from z +5 along −Z both report 5, so either face counts. The
        // ray at x 2 passes beside the triangle. The slanted ray meets the plane at (1, 0.9),
        // outside the narrow apex. A ray along X never meets the plane. A ray starting on the
        // triangle would hit at distance 0, which is rejected.
        Assert.Equal<float?>(5f, RayMesh.Hit(new(0f, 0f, -5f), Vector3.UnitZ, A, B, C));
        Assert.Equal<float?>(5f, RayMesh.Hit(new(0f, 0f, 5f), -Vector3.UnitZ, A, B, C));
        Assert.Null(RayMesh.Hit(new(2f, 0f, -5f), Vector3.UnitZ, A, B, C));
        Assert.Null(RayMesh.Hit(new(0f, 0.9f, -5f), new(0.2f, 0f, 1f), A, B, C));
        Assert.Null(RayMesh.Hit(new(0f, 0f, -5f), Vector3.UnitX, A, B, C));
        Assert.Null(RayMesh.Hit(Vector3.Zero, Vector3.UnitZ, A, B, C));
    }

    [Fact]
    public void RayMesh_Nearest_TakesTheClosestHit_AndIgnoresATrailingPartialTriangle()
    {
        // The copies at z 5, 2 and 8 take indices 0–2, 3–5 and 6–8. Indices 9–11 are the unshifted
        // triangle moved 9 along X, which the ray at x 0 misses. The full triples hit at 10, 7,
        // never and 13; the trailing 0, 1 is no triple. The nearest hit is therefore 7.
        Vector3[] vertices = new[] { 5f, 2f, 8f }.SelectMany(z => new[] { A, B, C }.Select(v => v + z * Vector3.UnitZ))
            .Concat([A + 9f * Vector3.UnitX, B + 9f * Vector3.UnitX, C + 9f * Vector3.UnitX]).ToArray();
        int[] triangles = [0, 1, 2, 3, 4, 5, 9, 10, 11, 6, 7, 8, 0, 1];
        Assert.Equal<float?>(7f, RayMesh.Nearest(new(0f, 0f, -5f), Vector3.UnitZ, vertices, triangles));
    }

    [Fact]
    public void CameraRoll_IsMeasuredAboutTheViewAxis_AndZeroLookingStraightDown()
    {
        const float deg = PhotoModeSessionTests.Deg;
        // A roll of 30 applied after yaw 40 and pitch 25 reads back as 30. With pitch 90 the view
        // looks straight down, and roll reads 0.
        Assert.Equal(30f, CameraRoll.Degrees(Quaternion.CreateFromYawPitchRoll(40f * deg, 25f * deg, 30f * deg)), 1e-3f);
        Assert.Equal(0f, CameraRoll.Degrees(Quaternion.CreateFromYawPitchRoll(40f * deg, 90f * deg, 30f * deg)));
    }

    [Fact]
    public void StoreShape_FitInside_IsTheLargestCentredFit()
    {
        // The shape is wider than 16:9, so it fills the full 2560 width. Its height is 2560
        // divided by the shape's aspect ratio, and Y centres it: (1440 − 732.6) / 2 ≈ 353.7.
        var rect = StoreShape.Header.FitInside(2560, 1440);
        Assert.Equal((0f, 2560f), (rect.X, rect.Width));
        Assert.Equal(732.6f, rect.Height, 0.05f);
        Assert.Equal(353.7f, rect.Y, 0.05f);
    }
}
