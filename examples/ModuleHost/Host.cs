// Does the TaleWorlds game host's part for a submodule, driven by a script (README.md,
// "The PhotoMOD submodule through its example host"): dotnet run --project examples/ModuleHost -- MODULE_FOLDER SCRIPT
using System.Globalization;
using System.Runtime.Loader;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Screen;

namespace ModuleHost;

public class Host
{
    const float TickSeconds = 1 / 60f;
    readonly TextWriter output;
    readonly MBSubModuleBase module;
    readonly MissionState mission = new();
    readonly MissionScreen missionScreen;
    readonly Scene scene = new();
    readonly MapState map = new();
    readonly ScreenBase mapScreen = new();
    readonly HashSet<InputKey> pressed = new();

    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: ModuleHost MODULE_FOLDER SCRIPT");
            return 2;
        }
        var host = new Host(args[0], Console.Out);
        foreach (var line in File.ReadLines(args[1]))
            host.Execute(line);
        return 0;
    }

    /// <summary>Loads the module that SubModule.xml names and starts a running game in a mission.</summary>
    public Host(string moduleFolder, TextWriter output)
    {
        this.output = output;
        InformationManager.Output = output;
        var subModule = XDocument.Load(Path.Combine(moduleFolder, "SubModule.xml")).Descendants("SubModule").First();
        string Value(string name) => (string)subModule.Element(name)!.Attribute("value")!;
        var bin = Path.GetFullPath(Path.Combine(moduleFolder, "bin", "Win64_Shipping_Client"));
        // The module's assemblies load from its bin folder; the host's own (the stand-in) from the host.
        var context = new AssemblyLoadContext(Value("Name"));
        context.Resolving += (c, name) =>
            File.Exists(Path.Combine(bin, name.Name + ".dll")) ? c.LoadFromAssemblyPath(Path.Combine(bin, name.Name + ".dll")) : null;
        var assembly = context.LoadFromAssemblyPath(Path.Combine(bin, Value("DLLName")));
        module = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(Value("SubModuleClassType"), true)!)!;
        // The player's options and the interface as the application starts.
        ManagedOptions.SetConfig(ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity, 1f);
        ScreenManager.UIShown = true;
        module.OnSubModuleLoad();

        missionScreen = new MissionScreen(mission);
        Mission.Current = new Mission(scene, new Agent("player"));
        Game.Current = new Game { CurrentState = Game.State.Running };
        GameStateManager.Current = new GameStateManager { ActiveState = mission };
        ScreenManager.TopScreen = missionScreen;
    }

    /// <summary>Runs one script line.</summary>
    public void Execute(string line)
    {
        var words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        switch (words[0])
        {
            case "press" when words.Length == 2 && Enum.TryParse(words[1], out InputKey key):
                pressed.Add(key);
                break;
            case "tick":
                for (int n = words.Length > 1 ? int.Parse(words[1]) : 1; n > 0; n--)
                    Tick();
                break;
            case "map":
                GameStateManager.Current.ActiveState = map;
                break;
            case "mission":
                GameStateManager.Current.ActiveState = mission;
                break;
            case "state":
                output.WriteLine(string.Create(CultureInfo.InvariantCulture,
                    $"state ghost={missionScreen.IsCheatGhostMode} paused={mission.Paused} fov={missionScreen.CameraFov:0.###} speed={missionScreen.CameraSpeed:0.###} slowmo={scene.SlowMotionMode} factor={scene.SlowMotionFactor:0.###} ui={ScreenManager.UIShown} banners={ManagedOptions.GetConfig(ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity):0.###} agent={missionScreen.CameraAgent?.Name ?? "none"}"));
                break;
            default:
                output.WriteLine("not understood: " + line);
                break;
        }
    }

    /// <summary>
    /// One application tick: the module's tick with the pressed keys, then the active state's screen comes
    /// on top (so a state switched in shows its screen from the end of its first tick), then its own tick.
    /// </summary>
    void Tick()
    {
        Input.PressedKeys.UnionWith(pressed);
        pressed.Clear();
        module.OnApplicationTick(TickSeconds);
        Input.PressedKeys.Clear();
        ScreenManager.TopScreen = GameStateManager.Current.ActiveState is MissionState ? missionScreen : mapScreen;
        if (ScreenManager.TopScreen == missionScreen)
            missionScreen.OnFrameTick(TickSeconds);
    }
}
