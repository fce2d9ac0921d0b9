// Does the BepInEx loader's and the game's part for the plug-in on the stand-in (stubs/Aska): loads the
// plug-in, loads the world, spawns the local player, then runs a script of input and frames.
using System.Globalization;
using System.Reflection;
using AskaStandIn;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using SSSGame.Network;
using UnityEngine;

namespace AskaHost;

public static class Host
{
    /// <summary>
    /// Holds the plug-in after its first load, so each later call to Plugin() returns that same
    /// instance.
    /// </summary>
    private static BasePlugin? _plugin;

    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project examples/AskaHost -- SCRIPT");
            return 2;
        }
        // The plug-in, world and player must exist before the script's first command runs.
        Start();
        foreach (var line in File.ReadLines(args[0])) Execute(line);
        return 0;
    }

    /// <summary>Loads the plug-in once, as BepInEx does, in the current folder as the game folder.</summary>
    public static BasePlugin Plugin()
    {
        if (_plugin != null) return _plugin;
        // Takes the first type in the assembly that derives from BasePlugin and carries
        // BepInPlugin; First throws InvalidOperationException when no type matches.
        var type = Assembly.Load("AskaPhotoMod").GetTypes()
            .First(t => t.IsSubclassOf(typeof(BasePlugin)) && t.GetCustomAttribute<BepInPlugin>() != null);
        _plugin = (BasePlugin)Activator.CreateInstance(type)!;
        _plugin.Load();
        return _plugin;
    }

    /// <summary>The plug-in loaded, a new world with the local player in it.</summary>
    public static void Start()
    {
        Plugin();
        Game.LoadStreamingWorld();
        Game.SpawnLocalPlayer();
    }

    public static void Execute(string line)
    {
        // Text after the first # is dropped and runs of spaces are collapsed, so "frame 3  # wait"
        // gives the words "frame" and "3".
        var words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        try
        {
            Run(words);
        }
        catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException or InvalidOperationException)
        {
            // Only these exception types are reported, and the script then goes on with its next
            // line; any other exception ends the run.
            Console.WriteLine($"not understood: {line.Trim()} ({e.Message})");
        }
    }

    /// <summary>
    /// The invariant culture makes "0.5" parse the same whatever the machine's locale.
    /// </summary>
    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    /// <summary>
    /// Key names match without regard to case, so "space" and "Space" name the same key.
    /// </summary>
    private static KeyCode Key(string word) => Enum.Parse<KeyCode>(word, true);

    private static void Run(string[] w)
    {
        switch (w[0])
        {
            // The cast drops any fraction, so "1920.7" sets a width of 1920.
            case "size": Engine.SetScreen((int)Number(w[1]), (int)Number(w[2])); break;
            case "role": UnityEngine.Object.FindObjectOfType<NetworkSession>()!.Parameters.role = Enum.Parse<NetworkSession.Role>(w[1], true); break;
            case "hold": Engine.Hold(Key(w[1])); break;
            case "release": Engine.Release(Key(w[1])); break;
            case "press": Engine.Press(Key(w[1])); break;
            case "config":
                // The section may contain spaces; the last two words are the key and the value, so
                // "config Photo Mode Fov 60" sets key Fov in section "Photo Mode" to "60".
                var section = string.Join(' ', w[1..^2]);
                // When no entry matches, First throws InvalidOperationException, which is reported
                // as not understood.
                Plugin().Config.Entries.First(e => e.Section == section && e.Key == w[^2]).SetSerializedValue(w[^1]);
                break;
            case "click": Engine.LeftClick(Number(w[1]), Number(w[2])); break;
            case "mouse": Engine.SetMouseDelta(Number(w[1]), Number(w[2])); break;
            case "wheel": Engine.Wheel(Number(w[1])); break;
            case "save": Game.Save(); break;
            case "frame":
                // Steps one frame without a count; "frame 3" steps three, and a count of zero or
                // less steps none.
                for (int i = w.Length > 1 ? (int)Number(w[1]) : 1; i > 0; i--) Engine.Step();
                break;
            case "screen": Console.Write(Screen()); break;
            case "world": Console.Write(Game.Describe()); break;
            default: throw new FormatException("no such command");
        }
    }

    /// <summary>Every control the last frame drew, in pixels from the top left.</summary>
    public static string Screen()
    {
        var text = new System.Text.StringBuilder($"screen: {Engine.Screen.Count} controls drawn\n");
        // Each line shows the kind padded to seven characters, then position and size rounded to
        // whole pixels, formatted in the invariant culture.
        foreach (var d in Engine.Screen)
            text.Append(FormattableString.Invariant(
                $"  {d.Kind,-7} {d.Pixels.x:0},{d.Pixels.y:0} {d.Pixels.width:0}x{d.Pixels.height:0} \"{d.Text}\"{(d.Selected ? " selected" : "")}{(d.Enabled ? "" : " disabled")}\n"));
        return text.ToString();
    }
}
