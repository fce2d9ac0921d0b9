/*
 * Each test lays out a fresh module folder with Start, feeds host commands through Run and reads
 * fields from the printed state lines with Pick. Start and Run share the output writer, so Run
 * must be given the host from the latest Start. The Defaults sweep ends in one state line showing
 * every setting the config decides.
 */
using ModuleHost;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace PhotoMod.Tests;

/// <summary>
/// The PhotoMOD submodule's jobs, each through <c>PhotoMOD.Main</c> as the example host loads and drives it:
/// a module folder laid out from the build (SubModule.xml, bin/Win64_Shipping_Client/PhotoMOD.dll and a
/// ModuleData/config.ini), then a host script. The tests of this class run one after another, as the
/// stand-in's state is the one game's.
/// </summary>
public sealed class SubModuleTests : IDisposable
{
    static readonly string Built = AppContext.BaseDirectory;
    /// <summary>
    /// Read once when the type is first used; if the build did not copy this file, every test fails
    /// at that point.
    /// </summary>
    static readonly string Shipped = File.ReadAllText(Path.Combine(Built, "ModuleData", "config.ini"));
    readonly List<string> folders = new();
    /// <summary>
    /// Start replaces this writer, and Run reads and clears whichever writer is current.
    /// </summary>
    StringWriter output = new();

    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every folder made
    /// by that test's Start calls is deleted recursively.
    /// </summary>
    public void Dispose() => folders.ForEach(folder => Directory.Delete(folder, true));

    /// <summary>Lays out a module folder whose config.ini holds <paramref name="config"/> (no file if null) and loads it.</summary>
    Host Start(string? config)
    {
        // The prefix plus a unique suffix gives each Start its own folder, so the hosts of one
        // test never share files.
        var folder = Directory.CreateTempSubdirectory("photomod-").FullName;
        folders.Add(folder);
        File.Copy(Path.Combine(Built, "SubModule.xml"), Path.Combine(folder, "SubModule.xml"));
        var bin = Directory.CreateDirectory(Path.Combine(folder, "bin", "Win64_Shipping_Client")).FullName;
        File.Copy(Path.Combine(Built, "PhotoMOD.dll"), Path.Combine(bin, "PhotoMOD.dll"));
        // With a null config no ModuleData folder is created at all, which is not the same as an
        // empty config.ini.
        if (config != null)
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "ModuleData")).FullName, "config.ini"), config);
        // A fresh writer keeps output from an earlier host out of this one's results.
        output = new StringWriter();
        return new Host(folder, output);
    }

    /// <summary>Runs the script's ';'-separated lines and gives what the host printed meanwhile.</summary>
    string[] Run(Host host, string script)
    {
        // Segments are not trimmed, so scripts put no spaces around ';'.
        foreach (var line in script.Split(';'))
            host.Execute(line);
        // Empty entries are dropped, so the array holds one item per printed line: state lines and
        // message lines alike, in print order.
        var printed = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        // Clearing means the next Run returns only what its own script printed.
        output.GetStringBuilder().Clear();
        return printed;
    }

    /// <summary>The named fields of a <c>state</c> line: Pick(line, "ghost ui") gives e.g. "True False".</summary>
    static string Pick(string state, string names) =>
        string.Join(" ", names.Split(' ').Select(name => state.Split(' ').Single(part => part.StartsWith(name + "=")).Split('=')[1]));

    /// <summary>
    /// Each press is followed by a tick. From the no-file defaults: F10 enters photo mode, Q
    /// pauses, F11 shows the hidden UI, NumpadPlus takes fov from 180 to 181, Numpad7 takes speed
    /// from 1 to 1.5, Numpad3 turns slow motion on, and Numpad1 takes its factor from 0.2 to 0.3.
    /// </summary>
    const string Defaults = "press F10;tick;press Q;tick;press F11;tick;press NumpadPlus;tick;press Numpad7;tick;press Numpad3;tick;press Numpad1;tick;state";

    [Fact]
    public void ConfigRead_TakesKeysAndOptionsByItsLineRules()
    {
        // Ignored: a non-number, a comment, a line with two '=', an empty value; a later line wins.
        var s = Run(Start("freeKey=67\npauseKey=abc\n#pauseKey=66\ndefaultPauseOnPhotoMode=1\ntoggleUIKey=66=1\ncustomFOV=100\ncustomFOV=90\ncustomFOV=\n"),
            "press 67;tick;state;press Q;tick;press F11;tick;press NumpadPlus;tick;state");
        Assert.Equal("True True False", Pick(s[0], "ghost paused ui"));
        // Q is still the pause key because both pauseKey lines were skipped. F11 is still the UI
        // key, and fov 91 is the last valid customFOV of 90 raised once.
        Assert.Equal("False True 91", Pick(s[1], "paused ui fov"));
    }

    [Fact]
    public void ConfigRead_OverflowKeepsTheRestAtDefaults_NoFileKeepsEveryDefault()
    {
        // The overflowing value ends the read, so the later defaultPauseOnPhotoMode=1 is never
        // applied, unlike the skipped abc line in the test above.
        var s = Run(Start("freeKey=67\npauseKey=99999999999\ndefaultPauseOnPhotoMode=1\n"), "press 67;tick;state");
        Assert.Equal("True False", Pick(s[0], "ghost paused"));

        var none = Run(Start(null), Defaults);
        Assert.Equal("True True True 181 1.5 True 0.3", Pick(none[0], "ghost paused ui fov speed slowmo factor"));
        // The shipped file keeps every default.
        Assert.Equal(none, Run(Start(Shipped), Defaults));
    }

    [Theory]
    [InlineData("", "False False 0")]
    [InlineData("defaultPauseOnPhotoMode=1\nDisableUIOnPhoto=1", "True True 1")]
    public void FreeCamera_OnAsConfigured_OffRestoresWhatPhotoModeChanged(string config, string onEntry)
    {
        var s = Run(Start(config), "tick;state;press F10;tick;state;press NumpadPlus;tick;press Q;tick;press F10;tick;state");
        Assert.Equal("False player", Pick(s[0], "ghost agent"));
        Assert.Equal("True none " + onEntry, Pick(s[1], "ghost agent paused ui banners"));
        // Leaving photo mode gives back the player agent, 65 fov, the UI and banners, and clears
        // the pause, even after fov was raised and Q toggled.
        Assert.Equal("False player False 65 True 1", Pick(s[2], "ghost agent paused fov ui banners"));
    }

    [Theory]
    [InlineData("", "False True False")]
    [InlineData("pauseOutOfPhoto=1", "True False True")]
    public void Pause_InPhotoModeOrOutOfItAsConfigured(string config, string paused)
    {
        var s = Run(Start(config), "press Q;tick;state;press F10;tick;press Q;tick;state;press Q;tick;state");
        // Three state lines: Q outside photo mode, Q in it, then Q again in it.
        Assert.Equal(paused, string.Join(" ", s.Select(line => Pick(line, "paused"))));
    }

    [Fact]
    public void UiToggle_HidesBannersAndRestoresTheirOpacity_TheMapShowsItAgain()
    {
        Assert.Equal("True 1", Pick(Run(Start(""), "press F11;tick;state")[0], "ui banners"));

        var host = Start("DisableUIOutOfPhoto=1");
        // A banner opacity of 0.5 shows that showing the UI again restores the game's setting
        // rather than 1.
        ManagedOptions.SetConfig(ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity, 0.5f);
        // The last round hides the UI, then the map command and a tick bring it back.
        var s = Run(host, "press F11;tick;state;tick 3;press F11;tick;state;press F11;tick;map;tick;state");
        Assert.Equal("False 0", Pick(s[0], "ui banners"));
        Assert.Equal("True 0.5", Pick(s[1], "ui banners"));
        Assert.Equal("True 0.5", Pick(s[2], "ui banners"));
    }

    [Fact]
    public void UiToggle_OnTheMapWhenConfigured()
    {
        var s = Run(Start("DisableUIOnMap=1"), "press F10;tick;map;tick;state;press F11;tick;state;press F11;tick;state");
        // Photo mode's hidden UI stays hidden on the map, and F11 toggles it there.
        Assert.Equal("False 0|True 1|False 0", string.Join("|", s.Select(line => Pick(line, "ui banners"))));
    }

    [Fact]
    public void Banners_ToggleWithTheirKey()
    {
        var s = Run(Start("toggleBannersKey=67"), "press 67;tick;state;press 67;tick;state");
        Assert.Equal("0 1", string.Join(" ", s.Select(line => Pick(line, "banners"))));
    }

    [Fact]
    public void FieldOfView_ToggleIncreaseDecrease()
    {
        var s = Run(Start(Shipped),
            "press 76;tick;state;press F10;tick;press 76;tick;state;press 76;tick;state;" +
            "press NumpadPlus;tick;state;press NumpadMinus;tick;press NumpadMinus;tick;state;press 76;tick;state");
        // Outside photo mode key 76 leaves 65. NumpadPlus after toggling back to 65 gives 181, the
        // custom 180 raised; two NumpadMinus give 179.
        Assert.Equal("65 180 65 181 179 65", string.Join(" ", s.Select(line => Pick(line, "fov"))));
        // With allowFovThirdPerson the toggle works outside photo mode too.
        Assert.Equal("180", Pick(Run(Start(Shipped + "\nallowFovThirdPerson=1"), "press 76;tick;state")[0], "fov"));
        // With no config file the toggle has its own key as well, apart from photo mode's.
        Assert.Equal("True 180", Pick(Run(Start(null), "press F10;tick;press Numpad5;tick;state")[0], "ghost fov"));
    }

    [Fact]
    public void CameraSpeed_FasterSlowerReset()
    {
        var s = Run(Start(Shipped),
            "press Numpad7;tick;state;press F10;tick;press Numpad7;tick;state;press Numpad8;tick;press Numpad8;tick;state;press Numpad9;tick;state");
        // Numpad7 does nothing before photo mode. Two Numpad8 presses take 1.5 to 0.667, and
        // Numpad9 resets to 1.
        Assert.Equal("1 1.5 0.667 1", string.Join(" ", s.Select(line => Pick(line, "speed"))));
    }

    [Fact]
    public void SlowMotion_ToggleFasterSlower()
    {
        var s = Run(Start(Shipped),
            "press Numpad3;tick;state;press F10;tick;press Numpad1;tick;state;press Numpad3;tick;press Numpad1;tick;state;" +
            "press Numpad2;tick;press Numpad2;tick;state;press Numpad3;tick;press Numpad1;tick;state");
        // Numpad1 changes nothing while slow motion is off. Numpad2 twice takes 0.3 to 0.133, and
        // the factor is kept after slow motion is turned off.
        Assert.Equal("False 0.2|False 0.2|True 0.3|True 0.133|False 0.133", string.Join("|", s.Select(line => Pick(line, "slowmo factor"))));
    }

    [Fact]
    public void TopScreenNotAMissionScreen_ShowsErrors()
    {
        var s = Run(Start(Shipped),
            "map;tick;mission;press F10;tick;state;map;tick;mission;press Q;tick;map;tick;mission;press NumpadPlus;tick");
        // One message per round: Error 2 for F10, 40 for Q, 10 for NumpadPlus.
        Assert.Equal(new[] { "message: Error 2", "message: Error 40", "message: Error 10" }, s.Where(line => line.StartsWith("message")));
        // s[0] is the first message, so s[1] is the state line, showing F10 and Q changed nothing.
        Assert.Equal("False False", Pick(s[1], "ghost paused"));
    }
}
