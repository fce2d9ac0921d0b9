// Plain stand-in for the TaleWorlds game host, for running the PhotoMOD submodule outside the game.
// Not the host's code: only the members that the submodule calls, holding the state that it reads
// and changes; the example host (examples/ModuleHost) sets the rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.Screens;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.Core
{
    public class Game
    {
        public enum State { Running }

        public static Game? Current { get; set; }
        public State CurrentState { get; set; }
    }

    public class GameState { }

    public class GameStateManager
    {
        public static GameStateManager Current { get; set; } = new();
        public GameState? ActiveState { get; set; }
    }
}

namespace TaleWorlds.Library
{
    public class InformationMessage(string information)
    {
        public string Information { get; } = information;
    }

    public static class InformationManager
    {
        /// <summary>Where displayed messages are printed.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        public static void DisplayMessage(InformationMessage message) => Output.WriteLine("message: " + message.Information);
    }

    public static class CommandLineFunctionality
    {
        /// <summary>Runs a console function by name; <c>ui.toggle_ui</c> shows or hides the interface.</summary>
        public static string CallFunction(string concatName, string concatArgs)
        {
            if (concatName != "ui.toggle_ui")
                return "Function not found: " + concatName;
            ScreenManager.UIShown = !ScreenManager.UIShown;
            return "";
        }
    }

    public static class StringExtensions
    {
        public static bool IsStringNoneOrEmpty(this string? text) => string.IsNullOrEmpty(text) || text == "none";
    }
}

namespace TaleWorlds.InputSystem
{
    /// <summary>Keyboard scan codes, set 1.</summary>
    public enum InputKey
    {
        Q = 16, F10 = 68, Numpad7 = 71, Numpad8 = 72, Numpad9 = 73, NumpadMinus = 74, Numpad5 = 76, NumpadPlus = 78,
        Numpad1 = 79, Numpad2 = 80, Numpad3 = 81, F11 = 87,
    }

    public static class Input
    {
        /// <summary>Keys pressed down on this tick, set by the host.</summary>
        public static HashSet<InputKey> PressedKeys { get; } = new();

        /// <summary>A code no keyboard has (below 1) is never pressed.</summary>
        public static bool IsKeyPressed(InputKey key) => key > 0 && PressedKeys.Contains(key);
    }
}

namespace TaleWorlds.Engine
{
    public class Scene
    {
        public bool SlowMotionMode { get; set; }
        public float SlowMotionFactor { get; set; } = 0.2f;
    }
}

namespace TaleWorlds.Engine.Screens
{
    public class ScreenBase { }

    public static class ScreenManager
    {
        public static ScreenBase? TopScreen { get; set; }
        /// <summary>Whether the interface is drawn.</summary>
        public static bool UIShown { get; set; } = true;
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
        protected internal virtual void OnApplicationTick(float dt) { }
    }

    public class Agent(string name)
    {
        public string Name { get; } = name;
    }

    public class Mission(Scene scene, Agent mainAgent)
    {
        public static Mission? Current { get; set; }
        public Scene Scene { get; } = scene;
        public Agent? MainAgent { get; } = mainAgent;
    }

    public class MissionState : GameState
    {
        public bool Paused { get; set; }
    }

    public static class ManagedOptions
    {
        public enum ManagedOptionsType { FriendlyTroopsBannerOpacity }

        private static readonly Dictionary<ManagedOptionsType, float> Values = new();

        public static float GetConfig(ManagedOptionsType type) => Values.GetValueOrDefault(type);
        public static void SetConfig(ManagedOptionsType type, float value) => Values[type] = value;
    }
}

namespace TaleWorlds.MountAndBlade.View.Screen
{
    public class MissionScreen(MissionState missionState) : ScreenBase
    {
        private readonly MissionState _missionState = missionState;
        private float _cameraSpecialTargetFOV = 65f;
        private float _cameraSpeedMultiplier = 1f;

        public bool IsCheatGhostMode { get; set; }
        public float CameraFov => _cameraSpecialTargetFOV;
        public float CameraSpeed => _cameraSpeedMultiplier;
        /// <summary>The agent the camera follows; none while it flies free.</summary>
        public Agent? CameraAgent { get; private set; }

        /// <summary>The screen's own tick: the camera attaches to the next agent it may follow.</summary>
        public void OnFrameTick(float dt) => CameraAgent = FindNextCameraAttachableAgent();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Agent? FindNextCameraAttachableAgent() => Mission.Current?.MainAgent;
    }
}

namespace TaleWorlds.CampaignSystem
{
    public class MapState : GameState { }
}
