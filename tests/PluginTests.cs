/*
 * Runs the plug-in inside a scripted game world and judges it by what that world shows. Console
 * output goes into a per-test writer, so Count can count log lines. The working directory is a
 * temporary game folder, so the config file and relative photo folders land there. Each test
 * starts a new world, feeds it script lines (keys, mouse, clicks, frames, config), then reads the
 * camera, weather, shader globals, drawn screen and log. Tests run one at a time because they
 * share the static world, cursor, time scale and console. Dispose leaves photo mode and releases
 * keys so the next test starts clean.
 */
using System.Buffers.Binary;
using System.Text;
using System.Text.RegularExpressions;
using AskaPhotoMod;
using AskaPhotoMod.Core;
using AskaStandIn;
using HarmonyLib;
using SandSailorStudio.Storage;
using SSSGame;
using SSSGame.Network;
using SSSGame.Weather;
using Steamworks;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Xunit;
using Host = AskaHost.Host;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoMod.Tests;

/// <summary>
/// The plug-in's jobs, then the plumbing's rules, through Plugin.Load and PhotoModTool as the example
/// host joins them on the stand-in: the plug-in loads once per process in a temporary game folder; each test
/// starts a new world with the local player, drives it with host script lines and reads the world, screen and log.
/// </summary>
public sealed class PluginTests : IDisposable
{
    /// <summary>
    /// Created once per process; the static constructor makes it the working directory.
    /// </summary>
    static readonly string GameFolder = Directory.CreateTempSubdirectory("aska-game-").FullName;
    static readonly TextWriter Terminal = Console.Out;
    /// <summary>
    /// Line and Dim are the colours drawn for grid lines and crop shading, used to find those items
    /// on screen. Nothing is the status text shown when a focus click hits nothing.
    /// </summary>
    const string Line = "rgba(1, 1, 1, 0.75)", Dim = "rgba(0, 0, 0, 0.6)", Nothing = "Nothing to focus on there";
    readonly StringWriter log = new();
    /// <summary>
    /// Every test instance gets its own folder with a random suffix, so counts and same-second
    /// names never meet an earlier test's photos.
    /// </summary>
    readonly string photos = Path.Combine(GameFolder, "photos" + Guid.NewGuid().ToString("N")[..8], "new");

    static PluginTests() => Environment.CurrentDirectory = GameFolder;

    public PluginTests()
    {
        // Redirected before the host starts, so every log line of this test lands in log.
        Console.SetOut(log);
        // Reset because one test runs the game at ten times speed.
        Time.timeScale = 1f;
        // The game holds the cursor while it is played.
        (Cursor.lockState, Cursor.visible) = (CursorLockMode.Locked, false);
        Host.Start();
        // Sets a 1280 x 720 screen, parks the mouse at the corner, turns the mod on and sets a 400
        // m camera range. The final frame lets the plug-in pick up the new config.
        Run($"size 1280 720; mouse 0 0; config Photo Mod Enabled true; config Camera Range 400; config Photo Mod PhotoFolder {photos}; frame");
    }

    public void Dispose()
    {
        // Releases every key a test may hold and leaves photo mode, so a test that fails midway
        // leaves neither paused time nor held keys behind.
        Run("release W; release E; release D; release LeftShift; release LeftControl; release Mouse1; mouse 0 0");
        if (GamePorts.PhotoModeActive) Run("press F3; frame");
        Console.SetOut(Terminal);
    }

    /// <summary>
    /// Executes each ';'-separated line in order.
    /// </summary>
    static void Run(string script) { foreach (var line in script.Split(';')) Host.Execute(line); }
    static Camera Cam => Object.FindObjectOfType<InputManager>()!.GetCamera();
    static Vector3 Forward => Cam.transform.rotation * Vector3.forward;
    static WeatherSystem Weather => WeatherSystem.Instance!;
    /// <summary>
    /// The shader global that foliage tint and season presets drive.
    /// </summary>
    static float Global => Shader.Globals["_Global_SeasonalChange"];
    static string WorldText => Game.Describe();
    // The world print less the clock, which runs between two prints.
    static string[] World() => Game.Describe().Split('\n').Where(l => !l.StartsWith("clock")).ToArray();
    /// <summary>
    /// Shows needs an exact text match.
    /// </summary>
    static bool Shows(string text) => Engine.Screen.Any(d => d.Text == text);
    static Drawn Button(string text) => Engine.Screen.First(d => d.Kind == "button" && d.Text == text);
    /// <summary>
    /// Every drawn item after the first label with that text, in draw order.
    /// </summary>
    static IEnumerable<Drawn> From(string label) => Engine.Screen.SkipWhile(d => d.Kind != "label" || d.Text != label).Skip(1);
    /// <summary>The control of the row with that label; for a slider, Value is the text shown beside it.</summary>
    static Drawn Control(string label) => From(label).First();
    /// <summary>
    /// For a slider, the second item after its label is the value text beside it.
    /// </summary>
    static string Value(string label) => From(label).ElementAt(1).Text;
    /// <summary>
    /// The share of a log-scale slider: 50 between 8 and 200 is (ln 50 − ln 8) / (ln 200 − ln 8) ≈
    /// 0.57.
    /// </summary>
    static float Log01(float v, float min, float max) => (MathF.Log(v) - MathF.Log(min)) / (MathF.Log(max) - MathF.Log(min));
    /// <summary>
    /// Counts occurrences in the log so far; escaping makes dots and brackets literal.
    /// </summary>
    int Count(string text) => Regex.Matches(log.ToString(), Regex.Escape(text)).Count;

    /// <summary>Clicks the control at a share of its width, then runs two frames so the screen shows the result.</summary>
    static void Click(Drawn d, float at = 0.5f) =>
        Run(FormattableString.Invariant($"click {d.Pixels.x + d.Pixels.width * at} {d.Pixels.y + d.Pixels.height / 2f}; frame 2"));

    static void Enter() => Run("press F3; frame");
    static void Tab(string name) => Click(Button(name));

    static void AssertAt(float x, float y, float z)
    {
        var p = Cam.transform.position;
        // Rounded to centimetres before comparing.
        Assert.Equal((x, y, z), (MathF.Round(p.x, 2), MathF.Round(p.y, 2), MathF.Round(p.z, 2)));
    }

    [Fact]
    public void Load_WritesEveryConfigEntry_AttachesTheToolOnceOnSpawn_AndPatchesTheGame()
    {
        var entries = Host.Plugin().Config.Entries;
        var file = File.ReadAllText(Path.Combine(GameFolder, "BepInEx", "config", Plugin.PluginGuid + ".cfg"));
        // All 18 entries must appear as "key = " in the file named by the plug-in GUID under
        // BepInEx/config.
        Assert.Equal(18, entries.Count);
        Assert.All(entries, e => Assert.Contains($"{e.Key} = ", file));
        Assert.Contains("[Photo Mod]", file);
        Assert.Contains("[Camera]", file);

        // Raising the spawn event must leave exactly one tool, logged once.
        Object.FindObjectOfType<PlayerManager>()!.OnPlayerSpawned.Invoke();
        Assert.Single(Object.FindObjectsOfType<PhotoModTool>(true));
        Assert.Equal(1, Count("AskaPhotoMod_Tool attached to local player 'Player'."));

        // Harmony must list the plug-in among the patch owners of each of the four game methods.
        foreach (var (type, name) in new[] { (typeof(StorageManager), "SaveCurrentSession"), (typeof(WeatherSystem), "_UpdateSeason"),
                     (typeof(WeatherSystem), "_OnNewDay"), (typeof(InputManager), "TurnCamera") })
            Assert.Contains(Plugin.PluginGuid, Harmony.GetPatchInfo(AccessTools.Method(type, name))!.Owners);
    }

    [Fact]
    public void F3_EntersInFullPause_HudHidden_InputBlocked_CursorFree_PhysicalLens_PanelDrawn()
    {
        Enter();
        var input = Object.FindObjectOfType<InputManager>()!;
        // Full pause sets time scale 0, pauses the network simulation and stops the weather clock.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Object.FindObjectOfType<NetworkSession>()!.runner!._simulation.IsPaused);
        Assert.False(Weather.TimeRunningEnabled);
        Assert.True(input.HideAllUI);
        Assert.False(input.brain!.enabled);
        Assert.Contains("input contexts: PhotoModPhotoMode 10000;", WorldText);
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None);
        // The physical lens starts at the game's own view.
        Assert.True(Cam.usePhysicalProperties);
        Assert.Equal(60f, Cam.fieldOfView, 2);
        Assert.Equal(HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing, Cam.GetComponent<HDAdditionalCameraData>()!.antialiasing);
        Assert.True(Shows("Presets") && Shows("Exit (F3)") && Shows("Capture (Space)"));
        Assert.Equal(1, Count("Photo Mode entered in Full Pause"));
    }

    [Fact]
    public void F3_IsRefusedInMultiplayerAndWhileTheGameSaves_ChangingNothing()
    {
        var before = World();
        // Taking the Host role makes the game multiplayer, so F3 is refused. The "save" line then
        // starts a save still running on the next frame, so F3 is refused again.
        Run("role Host; press F3; frame");
        Assert.Equal(1, Count("[Notification] Photo Mode is single player only"));
        Run("role SinglePlayer; save; press F3; frame");
        Assert.Equal(1, Count("[Notification] The game is saving. Try again when it is done."));
        Assert.False(GamePorts.PhotoModeActive);
        // No panel was drawn, and the world print matches.
        Assert.Empty(Engine.Screen);
        Assert.Equal(before, World());

        // Two frames let the save finish, after which F3 enters.
        Run("frame 2; press F3; frame");
        Assert.Equal(1, Count("[Game] session saved"));
        Assert.True(GamePorts.PhotoModeActive);
    }

    [Theory]
    [InlineData("press F3; frame")]
    [InlineData("press Escape; frame")]
    [InlineData("Exit (F3)")]
    [InlineData("config Photo Mod Enabled false; frame")]
    public void Leave_ByKeyButtonOrConfig_RestoresEveryEntryValue(string leave)
    {
        var before = World();
        // Three frames of W move the camera, so the world print differs before leaving.
        Run("press F3; frame; hold W; frame 3; release W");
        Assert.NotEqual(before, World());
        if (leave.StartsWith("Exit")) Click(Button(leave));
        else Run(leave);
        Assert.False(GamePorts.PhotoModeActive);
        Assert.Equal(before, World());
        // Exactly one leave message and no restore failure.
        Assert.Equal((1, 0), (Count("Photo Mode left at"), Count("could not restore")));
    }

    [Fact]
    public void FreeCamera_KeysWheelAim_FasterSlower_Reset_StopsBeforeTheWall_AndStaysInRange()
    {
        Enter();
        // 10 m/s: six frames of forward, up and right from (0, 2, -6).
        Run("hold W; hold E; hold D; frame 6; release E; release D");
        // At 1/60 s per frame, six frames at 10 m/s add 1 m on each held axis.
        AssertAt(1f, 3f, -5f);
        // Five times faster, five times slower, then one wheel notch of 0.5 m.
        Run("hold LeftShift; frame 3; release LeftShift; hold LeftControl; frame 3; release LeftControl; release W; wheel 1; frame");
        // Shift gives 3 frames at 50 m/s, or 2.5 m. Control gives 3 frames at 2 m/s, or 0.1 m. The
        // wheel notch adds 0.5 m: −5 + 2.5 + 0.1 + 0.5 = −1.9.
        AssertAt(1f, 3f, -1.9f);
        Run("hold Mouse1; mouse 100 0; frame; mouse 0 0; release Mouse1");
        // With the right button held, a mouse move of 100 turns 10 degrees, so forward x is sin
        // 10°.
        Assert.Equal(MathF.Sin(10f * MathF.PI / 180f), Forward.x, 3);

        Run("press R; frame");
        // R puts the camera back at the entry pose, (0, 2, −6) looking along +Z.
        AssertAt(0f, 2f, -6f);
        Assert.Equal(1f, Forward.z, 4);
        // The wall's face is at z 19.5; the 0.3 m camera sphere stops before it.
        Run("hold LeftShift; hold W; frame 36; release W");
        // 36 frames at 50 m/s would cover 30 m, reaching z 24. The camera instead stops at 19.5 −
        // 0.3.
        AssertAt(0f, 2f, 19.2f);

        // Shift still held: 12.5 m up, held to 10 m from the character at the origin.
        Run("press F3; frame; config Camera Range 10; press F3; frame; hold E; frame 15");
        Assert.Equal(10f, Cam.transform.position.magnitude, 2);
    }

    [Fact]
    public void ClickFocus_OnTheGroundAndAVillagersBody_PanelClickIgnored_MissSaysSo()
    {
        Enter();
        // A sixth of the height from the bottom: the ground, 2 m below, along the view axis.
        Run("click 640 600; frame");
        // y 600 is 240 px below the centre, two thirds of the half-height. With a 60-degree
        // vertical view, the ray drops (2/3)·tan 30° per metre forward. It meets ground 2 m down
        // at 2 / ((2/3)·tan 30°) = 3 / tan 30° ≈ 5.2 m along the view axis.
        Assert.Equal(3f / MathF.Tan(MathF.PI / 6f), Cam.focusDistance, 2);
        // The front of the villager at (2, 0, 6), 11.8 m ahead of the camera.
        Run("click 745.7 418.1; frame");
        Assert.Equal(11.8f, Cam.focusDistance, 2);
        // The hint bar, with the ground behind it.
        Run("click 640 705; frame");
        // The panel takes the click, so focus is unchanged and no miss is reported.
        Assert.Equal(11.8f, Cam.focusDistance, 2);
        Assert.False(Shows(Nothing));
        // Above the horizon nothing is hit: focus stays and the miss message appears.
        Run("click 640 150; frame");
        Assert.Equal(11.8f, Cam.focusDistance, 2);
        Assert.True(Shows(Nothing));
        // Twice its size, the villager's front stands 0.2 m nearer.
        Object.FindObjectsOfType<Villager>(false).First(v => v.gameObject.name == "Villager 1").transform.localScale = new Vector3(2f, 2f, 2f);
        Run("click 745.7 418.1; frame");
        Assert.Equal(11.6f, Cam.focusDistance, 2);
        // Hidden villagers are passed over: the same click lands on the ground behind the villager.
        Tab("Scene");
        Click(Control("Hide villagers"));
        Run("click 745.7 418.1; frame");
        // The same ray now reaches the ground behind the villager.
        Assert.Equal(21.46f, Cam.focusDistance, 2);
    }

    [Fact]
    public void Capture_BySpaceAndButton_PngAndSettings_EachSize_SameSecondIs_2_SteamUpTo2x()
    {
        Run("size 320 180");
        Enter();
        // Taken at the default size, before 1x is chosen.
        var c = Photo(() => Run("press Space; frame"));
        Tab("Composition");
        Click(Button("1x"));
        // Two photos just after a second begins, again should a slow machine part them.
        string a, b;
        int tries = 0;
        do
        {
            // Sleeps until 10 ms past the next second, so a and b share a timestamp.
            Thread.Sleep(1010 - DateTime.Now.Millisecond);
            // The first 19 characters of each name are its timestamp. The loop runs at most three
            // times.
            a = Photo(() => Run("press Space; frame"));
            b = Photo(() => Click(Button("Capture (Space)")));
        } while (b[..19] != a[..19] && ++tries < 3);
        Click(Button("4x"));
        var d = Photo(() => Run("press Space; frame"));

        Assert.Equal(Path.GetFileNameWithoutExtension(a) + "_2.png", b);
        // On a 320 x 180 screen, the default 2x gives 640 x 360, 1x gives 320 x 180 and 4x gives
        // 1280 x 720.
        Assert.Equal(new[] { (320, 180), (320, 180), (640, 360), (1280, 720) }, new[] { a, b, c, d }.Select(Size));
        Assert.StartsWith($"Photo Mod photo {a}\r\nCapture size: 1x (320 x 180 pixels)\r\n",
            File.ReadAllText(Path.Combine(photos, Path.ChangeExtension(a, ".txt"))));
        Assert.All(new[] { b, c, d }, p => Assert.True(File.Exists(Path.Combine(photos, Path.ChangeExtension(p, ".txt")))));
        // Every photo except the 4x one is sent to Steam.
        Assert.Equal(Count("Photo saved:") - 1, Count("[Steam] screenshot"));
        Assert.Equal(1, Count($"{d} was not added to Steam: Steam does not keep photos wider than 2x the screen."));
        Assert.True(Shows("Saved " + d));
    }

    /// <summary>Takes a photo and runs frames until the log says it is saved; gives the PNG's name.</summary>
    string Photo(Action take)
    {
        // Counts saves before taking the photo, then waits up to 600 frames for one more. The name
        // is the part after the last backslash and before " (".
        int saved = Count("Photo saved:");
        take();
        for (int i = 0; i < 600 && Count("Photo saved:") == saved; i++) Run("frame");
        Assert.Equal(saved + 1, Count("Photo saved:"));
        return Regex.Matches(log.ToString(), @"Photo saved: .*\\(\S+\.png) \(").Last().Groups[1].Value;
    }

    (int, int) Size(string png)
    {
        var bytes = File.ReadAllBytes(Path.Combine(photos, png));
        // Width sits at byte 16 and height at byte 20: after the 8-byte signature, the 4-byte
        // length and the IHDR type.
        return (BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)));
    }

    [Fact]
    public void HidePanel_ByHAndTheButton_StatusStillDrawn()
    {
        Enter();
        // H hides the panel and the cursor; pressing it again brings both back.
        Run("press H; frame");
        Assert.False(Shows("Exit (F3)") || Cursor.visible);
        Run("press H; frame");
        Assert.True(Shows("Exit (F3)") && Cursor.visible);
        // The button hides every drawn item, yet a missed focus click still shows its status,
        // alone.
        Click(Button("Hide interface (H)"));
        Assert.Empty(Engine.Screen);
        Run("click 640 150; frame");
        Assert.Equal(Nothing, Assert.Single(Engine.Screen).Text);
    }

    [Fact]
    public void PresetsTab_SetsThePresetLens_AndTheGameLensTurnsDepthOfFieldOff()
    {
        Enter();
        Click(Button("85 mm   f/1.4   3 m"));
        Assert.Equal((85f, 1.4f, 3f), (Cam.focalLength, Cam.aperture, Cam.focusDistance));
        Assert.Equal(DepthOfFieldMode.UsePhysicalCamera, ModVolume.DepthOfField.focusMode.value);
        // The game lens returns the 60-degree view and turns depth of field off.
        Click(Button("21 mm (game)"));
        Assert.Equal(60f, Cam.fieldOfView, 2);
        Assert.Equal(DepthOfFieldMode.Off, ModVolume.DepthOfField.focusMode.value);
    }

    [Fact]
    public void CameraTab_FocalLengthAndExposure_TiltShiftLocksTheAperture()
    {
        Enter();
        Tab("Camera");
        // Log01 gives the slider share that lands on 50 mm.
        Click(Control("Focal length"), Log01(50f, 8f, 200f));
        Assert.Equal(("50 mm", 50f), (Value("Focal length"), Cam.focalLength));
        // A third of a stop: 1.4 EV rounds to 4/3.
        Click(Control("Exposure"), 0.64f);
        Assert.Equal(("+1.3 EV", 4f / 3f, true), (Value("Exposure"), ModVolume.Exposure.compensation.value, ModVolume.Exposure.active));

        float view = Cam.fieldOfView;
        // Halfway on the blur slider reads 10%. The aperture is locked at 2.8 and its control
        // disabled, so clicking it changes nothing.
        Click(Control("Tilt-shift blur"), 0.5f);
        Assert.Equal(("10%", "By tilt-shift", false), (Value("Tilt-shift blur"), Value("Aperture"), Control("Aperture").Enabled));
        Assert.Equal(2.8f, Cam.aperture);
        // The lens scale grows sensor and focal length together, so the view stays.
        Assert.True(Cam.focalLength > 500f);
        Assert.Equal(view, Cam.fieldOfView, 3);
        Click(Control("Aperture"), 0.1f);
        Assert.Equal(2.8f, Cam.aperture);
    }

    [Fact]
    public void SceneTab_FullPause_Time_Fog_SeasonCycle_Tint_Snow_WeatherCycleAndStrength()
    {
        Enter();
        Tab("Scene");
        // Turning Full pause off lets time scale and simulation run, while the weather clock stays
        // stopped.
        Click(Control("Full pause"));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Object.FindObjectOfType<NetworkSession>()!.runner!._simulation.IsPaused);
        Assert.False(Weather.TimeRunningEnabled);
        Click(Control("Full pause"));
        Assert.Equal(0f, Time.timeScale);

        // The slider runs from 0 to 23:55, so this share lands on 13.5 h.
        Click(Control("Time of day"), 13.46f / (23f + 55f / 60f));
        Assert.Equal("13:30", Value("Time of day"));
        Assert.Equal(13.5f, Weather.timeOfDay, 3);
        // The 4x fog shows as a mean free path of 100. Near the left end the slider reads Off, and
        // fog is disabled.
        Click(Control("Fog"), 0.75f);
        Assert.Equal(("4x", 100f), (Value("Fog"), ModVolume.Fog.meanFreePath.value));
        Click(Control("Fog"), 0.01f);
        Assert.Equal(("Off", false), (Value("Fog"), ModVolume.Fog.enabled.value));

        Click(Control("Season"));
        // The first click picks Winter, with snow 0.85 and the tint global at 0.
        Assert.Equal(("Winter", 0.85f, 0f), (Weather.CurrentSuperSeason!.config!.name, Weather.Snow, Global));
        // Four more clicks come round to Off, which restores the game's Spring and snow 0.
        for (int i = 0; i < 4; i++) Click(Control("Season"));
        Assert.Equal(("Off", "Spring", 0f), (Control("Season").Text, Weather.CurrentSuperSeason!.config!.name, Weather.Snow));
        Click(Control("Foliage tint"));
        Click(Control("Tint"), 0.5f);
        Assert.Equal(0.5f, Global);
        Click(Control("Ground snow"), 0.3f);
        Assert.Equal(0.3f, Weather.Snow, 3);

        Click(Control("Weather"));
        // The first weather click forces an event with no condition, shown as Clear.
        Assert.Equal(("Clear", true, null), (Control("Weather").Text, Weather.debugWeatherEvent, Weather.debugWeatherCondition));
        // Clear forces an event with no config, which holds the snow set under it.
        Click(Control("Ground snow"), 0.4f);
        Assert.Equal(0.4f, Weather.Snow, 3);
        Click(Control("Weather"));
        // The second click picks Overcast. Strength 0.5 gives progress 0.25, half the strength.
        Click(Control("Strength"), 0.5f);
        Assert.Equal(("Overcast", "WeatherEvent_Overcast", 0.25f),
            (Control("Weather").Text, Weather.debugWeatherCondition!.name, Weather.weatherConditionProgressDebug));
    }

    [Fact]
    public void SceneTab_HidesPlayerVillagersCreatures_AndAVillagerArrivingWhileHidden_ShowsHud()
    {
        // The game runs ten times faster, so a villager arrives half a second after Full Pause is off.
        Time.timeScale = 10f;
        Enter();
        Tab("Scene");
        Click(Control("Hide player"));
        Click(Control("Hide villagers"));
        Click(Control("Hide creatures"));
        // Hiding leaves one creature renderer on; player and villagers are all off.
        Assert.Contains("renderers enabled: player 0 of 1, villagers 0 of 4, creatures 1 of 3", WorldText);
        Click(Control("Full pause"));
        // Waits up to 200 frames for the count to reach six villagers.
        for (int i = 0; i < 200 && !WorldText.Contains("villagers 0 of 6"); i++) Run("frame");
        Assert.Equal(1, Count("[Game] a new villager arrived"));
        Assert.Contains("villagers 0 of 6", WorldText);
        Click(Control("Show HUD"));
        Assert.False(Object.FindObjectOfType<InputManager>()!.HideAllUI);
        Run("press F3; frame");
        Assert.Contains("renderers enabled: player 1 of 1, villagers 3 of 6, creatures 3 of 3", WorldText);
    }

    [Fact]
    public void EffectsTab_SetsEachEffect_AndLeavingGivesTheGamesOwnBack()
    {
        Enter();
        Tab("Effects");
        Click(Control("Vignette"), 0.5f);
        Click(Control("Film grain"), 0.25f);
        Click(Control("Lens distortion"), 0.25f);
        // A share of 0.25 reads −0.50 for distortion, so that slider spans −1 to 1.
        Assert.Equal(("0.50", "0.25", "-0.50"), (Value("Vignette"), Value("Film grain"), Value("Lens distortion")));
        Assert.Equal((0.5f, 0.25f, -0.5f), (ModVolume.Vignette.intensity.value, ModVolume.FilmGrain.intensity.value, ModVolume.LensDistortion.intensity.value));
        Assert.True(ModVolume.Vignette.active && ModVolume.FilmGrain.active && ModVolume.LensDistortion.active);
        Run("press F3; frame");
        // Leaving turns all three effects off again.
        Assert.False(ModVolume.Vignette.active || ModVolume.FilmGrain.active || ModVolume.LensDistortion.active);
    }

    [Fact]
    public void CompositionTab_SizeGridLevelCropAndRoll_WithTheGuidesDrawn()
    {
        Enter();
        Tab("Composition");
        Click(Button("4x"));
        // Only one size button is selected at a time.
        Assert.True(Button("4x").Selected && !Button("2x").Selected);
        Click(Control("Grid"));
        var lines = Engine.Screen.Where(d => d.Text == Line).ToList();
        Assert.Equal(4, lines.Count);
        // Four guide lines; one is vertical at 1280/3 − 1 and spans the full 720 height.
        Assert.Contains(lines, l => Math.Abs(l.Pixels.x - (1280f / 3f - 1f)) < 0.01f && l.Pixels.height == 720f);
        Click(Control("Level line"));
        // The level line is drawn 640 px wide, half the screen.
        Assert.Contains(Engine.Screen, d => d.Text == "rgba(0.45, 1, 0.55, 0.95)" && Math.Abs(d.Pixels.width - 640f) < 0.5f);

        Click(Control("Crop presets"));
        // Two clicks from Off reach the header shape. The dim band above it is (720 − 366.3) / 2
        // high.
        Click(Control("Crop presets"));
        Assert.Equal("Header 1300x372", Control("Crop presets").Text);
        // 1300x372 fitted to 1280 wide is 366.3 high, leaving 176.9 above.
        Assert.Equal(176.86f, Engine.Screen.First(d => d.Text == Dim).Pixels.height, 1);
        // Two more clicks come back to Off, and the shading goes with it.
        Click(Control("Crop presets"));
        Click(Control("Crop presets"));
        Assert.Equal("Off", Control("Crop presets").Text);
        Assert.False(Shows(Dim));

        // The roll slider spans −180 to 180, so 0.5 + 10/360 lands on 10°.
        Click(Control("Roll"), 0.5f + 10f / 360f);
        Assert.Equal("10°", Value("Roll"));
        Assert.Equal(MathF.Sin(10f * MathF.PI / 180f), Math.Abs((Cam.transform.rotation * Vector3.up).x), 3);
        Assert.True(Engine.Screen.Single(d => d.Text == "rgba(1, 0.82, 0.45, 0.95)").Pixels.height > 100f);
        Click(Button("Grid"));
        Assert.Equal("Off", Control("Grid").Text);
    }

    [Fact]
    public void WhileActive_SaveSkipped_TintHeld_DayChangeHeld_CameraNotTurnedByTheGame()
    {
        Enter();
        // A save asked for while active is skipped, and the game logs no save over four frames.
        Run("save; frame 4");
        Assert.Equal((1, 0), (Count("the game's save was skipped"), Count("[Game] saving the session")));
        Tab("Scene");
        Click(Control("Foliage tint"));
        Run("frame 3");
        // The tint global stays at 0 over the frames.
        Assert.Equal(0f, Global);
        // 06:00 is before the clock's noon, so the clock passes midnight.
        Click(Control("Time of day"), 0.25f);
        Assert.Equal(6f, Weather.timeOfDay, 3);
        // Setting 06:00 would cross midnight, yet day of year stays 100 and days passed stays 3,
        // with one held-day-change message.
        Assert.Equal((100, 3, 1), (Weather.dayOfYear, Weather.GetDaysPassed(), Count("the game's day change was held")));
        Run("mouse 100 0; frame 2; mouse 0 0");
        // While active, the game does not turn the camera on mouse movement.
        Assert.Equal(1f, Forward.z, 4);

        // After leaving, the save goes through, the global resumes at 1/3 and the mouse turns the
        // camera again.
        Run("press F3; frame; save; frame 4; mouse 100 0; frame; mouse 0 0");
        Assert.Equal(1, Count("[Game] session saved"));
        Assert.Equal(1f / 3f, Global, 3);
        Assert.True(Forward.x > 0.1f);
    }

    [Fact]
    public void GamePorts_ForcedWeather_StartsFromTheSnowOnScreen_UnforcingPutsBackTheGamesFieldsAndBaselines()
    {
        var w = Weather;
        (w.Snow, w.Wetness, w.debugSnowBeforeStorm, w.debugWetnessBeforeStorm, w.weatherConditionProgressDebug) = (0.3f, 0.2f, 0.7f, 0.6f, 0.1f);
        var ports = new GamePorts();
        ports.ForcedWeather = new WeatherOverride(WeatherPreset.Blizzard, 1f);
        var blizzard = w.debugWeatherCondition;
        // Forcing at strength 1 gives progress 0.5 and copies the on-screen snow and wetness into
        // the baselines.
        Assert.Equal(("WeatherEvent_Blizzard", true, 0.5f, 0.3f, 0.2f),
            (blizzard?.name, w.debugWeatherEvent, w.weatherConditionProgressDebug, w.debugSnowBeforeStorm, w.debugWetnessBeforeStorm));
        // The same preset keeps its config; snow set while forced goes into the baseline.
        ports.ForcedWeather = new WeatherOverride(WeatherPreset.Blizzard, 0.5f);
        ports.Snow = 0.1f;
        Assert.Same(blizzard, w.debugWeatherCondition);
        // Strength 0.5 gives progress 0.25, and snow set while forced lands in the snow baseline.
        Assert.Equal((0.25f, 0.1f), (w.weatherConditionProgressDebug, w.debugSnowBeforeStorm));

        ports.ForcedWeather = null;
        // Unforcing puts back progress 0.1, the 0.7 and 0.6 baselines and wetness 0.2. Snow stays
        // at the 0.1 last set.
        Assert.Equal((0.1f, 0.2f, false, 0.1f, 0.7f, 0.6f),
            (w.Snow, w.Wetness, w.debugWeatherEvent, w.weatherConditionProgressDebug, w.debugSnowBeforeStorm, w.debugWetnessBeforeStorm));
        Assert.Null(w.debugWeatherCondition);
    }

    [Fact]
    public void GamePorts_SeasonPreset_BuildsTodaysSeason_AndOffPutsTheGamesOwnBack()
    {
        var w = Weather;
        var game = w.CurrentSuperSeason;
        var ports = new GamePorts();
        ports.SeasonPreset = Season.Winter;
        Assert.Equal("Winter", w.CurrentSuperSeason!.config!.name);
        // The built season's duration spans today's day of year plus the fraction of the day.
        Assert.InRange(w.dayOfYear + w.timeOfDay / 24f, w.CurrentSuperSeason.duration.x, w.CurrentSuperSeason.duration.y);
        ports.SeasonPreset = Season.Autumn;
        Run("frame");
        // After one frame, Autumn drives the tint global to 1.
        Assert.Equal(("Autumn", 1f), (w.CurrentSuperSeason!.config!.name, Global));
        ports.SeasonPreset = null;
        // Off gives back the very season object the game had.
        Assert.Same(game, w.CurrentSuperSeason);
    }

    [Fact]
    public void SubjectHider_Show_PutsEachRendererBackToItsOwnState_DensLeftAlone()
    {
        var hider = new SubjectHider();
        hider.SetHidden(Subject.Villagers, true);
        hider.SetHidden(Subject.Creatures, true);
        Assert.Contains("villagers 0 of 4, creatures 1 of 3", WorldText);
        hider.SetHidden(Subject.Villagers, false);
        hider.SetHidden(Subject.Creatures, false);
        // After showing, 2 of 4 villagers are on, the ones that were on before. All three
        // creatures are on.
        Assert.Contains("villagers 2 of 4, creatures 3 of 3", WorldText);
        // Torch renderers that start off stay off.
        Assert.All(Object.FindObjectsOfType<Renderer>(true).Where(r => r.gameObject.name == "Torch"), r => Assert.False(r.enabled));
    }

    [Fact]
    public void PhotoFolder_CreatesItsFolder_WritesUtf8WithoutBom_SteamGetsTheFullPath_AndRefusesAMissingFile()
    {
        var relative = Path.Combine("shots" + Guid.NewGuid().ToString("N")[..8], "deeper");
        var full = Path.Combine(GameFolder, relative);
        // A relative path resolves under the game folder, and both folder levels are created.
        var folder = new PhotoFolder { Path = relative };
        folder.WritePng("a.png", new byte[] { 1, 2, 3 });
        folder.WriteSettings("a.txt", "Fog: 2 × the game's\r\n");
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(full, "a.png")));
        // The non-ASCII sign shows the bytes are UTF-8 without a byte-order mark.
        Assert.Equal(new UTF8Encoding(false).GetBytes("Fog: 2 × the game's\r\n"), File.ReadAllBytes(Path.Combine(full, "a.txt")));
        folder.AddToSteam("a.png", 1, 1);
        // Steam receives the full path, not the bare file name.
        Assert.Equal(Path.Combine(full, "a.png"), SteamScreenshots.Library.Last());
        // b.png was never written, so Steam is refused, and the message names the full path.
        var refused = Assert.Throws<InvalidOperationException>(() => folder.AddToSteam("b.png", 1, 1));
        Assert.Contains(Path.Combine(full, "b.png"), refused.Message);
    }

    [Fact]
    public void Panel_RoundsFog_SnappingToTheGamesOwn_AndFocusDistanceFinerWhenNear()
    {
        Enter();
        Tab("Scene");
        // Clicks at position/2 of the slider width. Near the middle, the value snaps to the game's
        // own fog; elsewhere it rounds to the shown steps. The mean free path is 400 divided by
        // the fog value, and fog is only active away from 1x.
        foreach (var (position, text, fog) in new[] { (0.97f, "Game", 1f), (0.42f, "0.4x", 0.4f), (1.06f, "1.2x", 1.2f), (1.5f, "4x", 4f) })
        {
            Click(Control("Fog"), position / 2f);
            Assert.Equal((text, fog != 1f), (Value("Fog"), ModVolume.Fog.active));
            Assert.Equal(400f / fog, ModVolume.Fog.meanFreePath.value, 2);
        }
        Tab("Camera");
        // Focus distances keep three significant figures here: 3.46, 42.4 and 124.
        foreach (var (metres, rounded) in new[] { (3.456f, 3.46f), (42.37f, 42.4f), (123.6f, 124f) })
        {
            Click(Control("Focus distance"), Log01(metres, 0.1f, 1000f));
            Assert.Equal(rounded, Cam.focusDistance, 3);
        }
    }
}
