/*
 * Plugin entry point. Load binds every setting to the BepInEx config file, registers the Photo
 * Mode tool with Il2Cpp and with the local player, and applies the four Harmony patch classes. The
 * config entries are static fields, so the tool and the patches can read them once Load has run.
 * The log field is set first so every later step can write to it.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;
using AskaShared.Game;

namespace AskaPhotoMod;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class Plugin : BasePlugin
{
    public const string PluginGuid = "ixretro.photomod";
    public const string PluginName = "Photo Mod";
    public const string PluginVersion = "1.0.2";

    internal static ManualLogSource Log = null!;

    internal static ConfigEntry<bool> ConfigEnabled = null!;
    internal static ConfigEntry<KeyCode> ConfigPhotoModeKey = null!;
    internal static ConfigEntry<KeyCode> ConfigLeaveKey = null!;
    internal static ConfigEntry<KeyCode> ConfigForwardKey = null!;
    internal static ConfigEntry<KeyCode> ConfigBackKey = null!;
    internal static ConfigEntry<KeyCode> ConfigLeftKey = null!;
    internal static ConfigEntry<KeyCode> ConfigRightKey = null!;
    internal static ConfigEntry<KeyCode> ConfigDownKey = null!;
    internal static ConfigEntry<KeyCode> ConfigUpKey = null!;
    internal static ConfigEntry<KeyCode> ConfigAimKey = null!;
    internal static ConfigEntry<KeyCode> ConfigFasterKey = null!;
    internal static ConfigEntry<KeyCode> ConfigSlowerKey = null!;
    internal static ConfigEntry<KeyCode> ConfigResetCameraKey = null!;
    internal static ConfigEntry<float> ConfigCameraRange = null!;
    internal static ConfigEntry<KeyCode> ConfigCaptureKey = null!;
    internal static ConfigEntry<KeyCode> ConfigHidePanelKey = null!;
    internal static ConfigEntry<string> ConfigPhotoFolder = null!;
    internal static ConfigEntry<bool> ConfigAddToSteam = null!;

    internal static readonly bool DebugLogging;

    public override void Load()
    {
        Log = base.Log;

        // The main section is named after the plugin; movement and aiming keys go in a separate
        // Camera section.
        ConfigEnabled = Config.Bind(PluginName, "Enabled", true,
            "Master on/off switch for this tool.");

        ConfigPhotoModeKey = Config.Bind(PluginName, "PhotoModeKey", KeyCode.F3,
            "Enters and leaves Photo Mode.");

        ConfigLeaveKey = Config.Bind(PluginName, "LeaveKey", KeyCode.Escape,
            "Leaves Photo Mode.");

        ConfigCaptureKey = Config.Bind(PluginName, "CaptureKey", KeyCode.Space,
            "Takes a photo in Photo Mode.");

        ConfigHidePanelKey = Config.Bind(PluginName, "HidePanelKey", KeyCode.H,
            "Hides and shows the Photo Panel in Photo Mode.");

        // The default is a subfolder of the user's Pictures folder, resolved on this machine when
        // the entry is bound.
        ConfigPhotoFolder = Config.Bind(PluginName, "PhotoFolder",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "ASKA Photo Mod"),
            "Folder each photo and its settings file are saved to. Created on the first capture.");

        // The size-limit sentence is taken from PhotoFolder.SteamTooLarge rather than written
        // here.
        ConfigAddToSteam = Config.Bind(PluginName, "AddToSteam", true,
            "Also adds each photo to Steam's screenshot library for ASKA. The PNG is always saved to " +
            $"PhotoFolder. {PhotoFolder.SteamTooLarge}, so larger photos are not added.");

        // Camera section
        ConfigForwardKey = Config.Bind("Camera", "ForwardKey", KeyCode.W,
            "In Photo Mode, flies the camera forward.");

        ConfigBackKey = Config.Bind("Camera", "BackKey", KeyCode.S,
            "In Photo Mode, flies the camera back.");

        ConfigLeftKey = Config.Bind("Camera", "LeftKey", KeyCode.A,
            "In Photo Mode, flies the camera left.");

        ConfigRightKey = Config.Bind("Camera", "RightKey", KeyCode.D,
            "In Photo Mode, flies the camera right.");

        ConfigDownKey = Config.Bind("Camera", "DownKey", KeyCode.Q,
            "In Photo Mode, flies the camera down.");

        ConfigUpKey = Config.Bind("Camera", "UpKey", KeyCode.E,
            "In Photo Mode, flies the camera up.");

        // Mouse1 is Unity's right mouse button.
        ConfigAimKey = Config.Bind("Camera", "AimKey", KeyCode.Mouse1,
            "In Photo Mode, hold to aim the camera with the mouse.");

        // Faster and Slower are modifiers held together with the movement keys.
        ConfigFasterKey = Config.Bind("Camera", "FasterKey", KeyCode.LeftShift,
            "In Photo Mode, hold to fly the camera five times faster.");

        ConfigSlowerKey = Config.Bind("Camera", "SlowerKey", KeyCode.LeftControl,
            "In Photo Mode, hold to fly the camera five times slower.");

        ConfigResetCameraKey = Config.Bind("Camera", "ResetCameraKey", KeyCode.R,
            "In Photo Mode, puts the camera back where it was on entering.");

        // The AcceptableValueRange keeps the range within 10 to 10000 meters; values outside it
        // are clamped by BepInEx.
        ConfigCameraRange = Config.Bind("Camera", "Range", 400f,
            new ConfigDescription(
                "How far, in meters, the camera can fly from where the character stood on entering Photo Mode.",
                new AcceptableValueRange<float>(10f, 10000f)));

        ModStrings.Init(Log, "[Photo Mod][strings]");

        // The injected type must be registered with Il2Cpp before LocalPlayerTool.Register is
        // given it as a component type.
        ClassInjector.RegisterTypeInIl2Cpp<PhotoModTool>();

        LocalPlayerTool.Register(Log, "AskaPhotoMod_Tool", Vector3.zero, new Type[] { typeof(PhotoModTool) });

        // One Harmony instance, identified by the plugin's id, applies each listed class's patches
        // from its attributes; only the classes named here are patched.
        var harmony = new Harmony(PluginGuid);
        harmony.CreateClassProcessor(typeof(SaveGate)).Patch();
        harmony.CreateClassProcessor(typeof(SeasonTint)).Patch();
        harmony.CreateClassProcessor(typeof(DayEventHold)).Patch();
        harmony.CreateClassProcessor(typeof(TurnCameraGate)).Patch();

        Log.LogInfo($"{PluginName} v{PluginVersion} loaded.");
    }
}
