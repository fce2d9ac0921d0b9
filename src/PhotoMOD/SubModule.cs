/*
 * Adds a photo mode to game missions. While a mission is running, each application tick polls
 * configurable keys to toggle a free ghost camera, pause, interface and banner visibility, and a
 * custom field of view, and to change camera speed and slow motion. Settings are read once at load
 * from a key=value file, and camera values that are private fields of MissionScreen are reached
 * through reflection via GetPrivateField. The first free-camera key press applies Harmony patches,
 * and PhotoModPatch then makes MissionScreen.FindNextCameraAttachableAgent return null while ghost
 * mode is on. Leaving free camera undoes a custom field of view, pause and hidden interface.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine.Screens;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.Screen;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem;
using HarmonyLib; // Namespace of the Harmony library

namespace PhotoMOD
{
    /// <summary>
    /// Game sub-module whose tick handler drives every photo-mode action. Key fields hold InputKey
    /// values as ints so numbers from the config file can be cast straight to InputKey.
    /// </summary>
    public class Main : MBSubModuleBase
    {
        /// <summary>
        /// Whether free camera is on; copied into MissionScreen.IsCheatGhostMode on each toggle.
        /// </summary>
        private bool isFree;
        /// <summary>
        /// The pause state this class last requested. TogglePause flips it and writes it to
        /// MissionState.Paused.
        /// </summary>
        private bool isPaused;
        private int freeKey = (int)InputKey.F10;
        private int pauseKey = (int)InputKey.Q;
        /// <summary>
        /// Set from defaultPauseOnPhotoMode; when true, entering free camera also pauses.
        /// </summary>
        private bool defaultPause;
        /// <summary>
        /// Set from DisableUIOnPhoto; when it is false, entering free camera hides a visible
        /// interface.
        /// </summary>
        private bool uiOnPhoto;
        /// <summary>
        /// Set from DisableUIOutOfPhoto; when true, the interface key also works outside free
        /// camera.
        /// </summary>
        private bool uiOutOfPhoto;
        private int toggleUIKey = (int)InputKey.F11;
        private int toggleBannersKey = -1;
        private int toggleFovKey = (int)InputKey.Numpad5;
        private int decFovKey = (int)InputKey.NumpadMinus;
        private int incFovKey = (int)InputKey.NumpadPlus;

        /// <summary>
        /// Harmony patches are applied once, on the first free-camera key press, and this flag
        /// stops a second PatchAll.
        /// </summary>
        private bool isPatched = false;
        /// <summary>
        /// Mirrors the console toggle, which only flips the interface, so every ToggleUI call must
        /// flip this too to keep them in step.
        /// </summary>
        private bool isUIThere = true;

        //FOV Toggle

        private FieldInfo fovField = null;
        /// <summary>
        /// A value of 0 means the game's own field of view has not been recorded yet.
        /// </summary>
        private float originalFov = 0;
        /// <summary>
        /// Custom field of view applied by ToggleFov and UpdateFov; the config value customFOV and
        /// the +/- keys change it.
        /// </summary>
        private float newFov = 180;
        /// <summary>
        /// True while the custom field of view is applied, so leaving free camera knows to restore
        /// the original.
        /// </summary>
        private bool isFovCustom = false;
        /// <summary>
        /// When true, the field-of-view keys also work outside free camera.
        /// </summary>
        private bool allowFovThirdPerson = false;

        //Extra Controls
        private bool pauseOutOfPhoto = false;

        // banner toggle
        private float originalShowBannerproperty = 0.0f;

        /// <summary>
        /// When true, a hidden interface is not restored automatically outside missions, and the
        /// interface key works on the map instead.
        /// </summary>
        private bool disableUIOnMap = false;

        //Camera Speed Slow Down/Up
        private int fasterKey = (int)InputKey.Numpad7;
        private int slowerKey = (int)InputKey.Numpad8;
        private int resetSpeedKey = (int)InputKey.Numpad9;

        //Slow Mo Control
        private int slowMoFasterKey = (int)InputKey.Numpad1;
        private int slowMoSlowerKey = (int)InputKey.Numpad2;
        private int slowMoKey = (int)InputKey.Numpad3;

        private bool slowMoOutOfPhoto = false;
        /// <summary>
        /// Copy of the scene's slow-motion flag, set when the slow-motion key is pressed; the speed
        /// keys act only while it is true.
        /// </summary>
        private bool slowMoMode = false;

        /// <summary>
        /// Settings are read once here, so changes to the config file take effect on the next load.
        /// </summary>
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            ReadConfigFile();
        }

        /// <summary>
        /// Get a field with name fieldname from the target object including inherited classes
        /// </summary>
        private FieldInfo GetPrivateField(object target, string fieldname)
        {
            // Type.GetField with these flags does not return private fields declared in a base
            // class, so the loop walks up BaseType until the field is found. It throws if no type
            // declares the field, and every caller catches that.
            Type type = target.GetType();
            while (type != null)
            {
                FieldInfo fieldinfo = type.GetField(fieldname, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (fieldinfo != null)
                    return fieldinfo;

                type = type.BaseType;
            }

            throw new Exception("Error 50");
        }

        private void TogglePause()
        {
            try
            {
                // Flipped before the screen is checked, then pushed to the mission state below.
                isPaused = !isPaused;
                ScreenBase screenBase = ScreenManager.TopScreen;
                if (screenBase is MissionScreen screen)
                {
                    // The mission's pause flag is reached through the screen's private
                    // _missionState field.
                    FieldInfo fieldInfo = GetPrivateField(screen, "_missionState");

                    MissionState missionState = (MissionState)fieldInfo.GetValue(screen);
                    missionState.Paused = isPaused;
                }
                else
                {
                    InformationManager.DisplayMessage(new InformationMessage("Error 40"));
                }
            }
            catch (Exception)
            {
                InformationManager.DisplayMessage(new InformationMessage("Error 41"));
            }
        }

        private void ToggleUI()
        {
            try
            {
                // The console command toggles the interface. The branches below keep banner
                // opacity in step, because banners are drawn apart from the interface.
                CommandLineFunctionality.CallFunction("ui.toggle_ui", "");
                // Showing the interface again restores the banner opacity that was saved when it
                // was hidden.
                if (!isUIThere)
                {
                    TaleWorlds.MountAndBlade.ManagedOptions.SetConfig(TaleWorlds.MountAndBlade.ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity, originalShowBannerproperty); // banner toggle
                }
                else
                {
                    // Hiding the interface saves the current banner opacity and then sets it to 0,
                    // so banners disappear along with the rest.
                    originalShowBannerproperty = TaleWorlds.MountAndBlade.ManagedOptions.GetConfig(TaleWorlds.MountAndBlade.ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity); // banner toggle   
                    TaleWorlds.MountAndBlade.ManagedOptions.SetConfig(TaleWorlds.MountAndBlade.ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity, 0.0f); // banner toggle
                }
                isUIThere = !isUIThere;
            }
            catch (Exception)
            {
                InformationManager.DisplayMessage(new InformationMessage("Error 20"));
            }
        }
        private void ToggleFov()
        {
            try
            {
                ScreenBase screenBase = ScreenManager.TopScreen;
                if (screenBase is MissionScreen screen)
                {
                    FieldInfo fieldInfo = GetPrivateField(screen, "_cameraSpecialTargetFOV");

                    // Records the game's field of view on first use, so that later presses can
                    // tell the custom value from the original.
                    if (originalFov == 0)
                    {
                        originalFov = (float)fieldInfo.GetValue(screen);
                    }
                    // If the field is at the original value, the custom one is applied; otherwise
                    // the original is restored. For example, with an original of 65 and newFov
                    // 180, the first press sets 180 and the next press sees 180 ≠ 65 and sets 65.
                    if ((float)fieldInfo.GetValue(screen) == originalFov)
                    {
                        fieldInfo.SetValue(screen, newFov);
                        isFovCustom = true;
                    }
                    else
                    {
                        fieldInfo.SetValue(screen, originalFov);
                        isFovCustom = false;
                    }
                }
                else
                {
                    InformationManager.DisplayMessage(new InformationMessage("Error 10"));
                }
            }
            catch (Exception)
            {
                InformationManager.DisplayMessage(new InformationMessage("Error 11"));
            }
        }

        private void UpdateFov()
        {
            try
            {
                ScreenBase screenBase = ScreenManager.TopScreen;
                if (screenBase is MissionScreen screen)
                {
                    FieldInfo fieldInfo = GetPrivateField(screen, "_cameraSpecialTargetFOV");

                    // Records the game's own field of view first, as ToggleFov does, so leaving restores it.
                    if (originalFov == 0) { originalFov = (float)fieldInfo.GetValue(screen); }
                    // Applies the custom value at once, even if the custom field of view was off,
                    // and marks it as custom so leaving free camera restores the original.
                    fieldInfo.SetValue(screen, newFov);
                    isFovCustom = true;
                }
                else
                {
                    InformationManager.DisplayMessage(new InformationMessage("Error 10"));
                }
            }
            catch (Exception)
            {
                InformationManager.DisplayMessage(new InformationMessage("Error 11"));
            }
        }

        /// <summary>
        /// Switches banner opacity between 0 and 1 only; any value above 0 counts as shown and is
        /// turned off.
        /// </summary>
        private void ToggleBanners()
        {
            // banner toggle
            if (TaleWorlds.MountAndBlade.ManagedOptions.GetConfig(TaleWorlds.MountAndBlade.ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity) > 0.0f)
            {
                TaleWorlds.MountAndBlade.ManagedOptions.SetConfig(TaleWorlds.MountAndBlade.ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity, 0.0f);
            }
            else
            {
                TaleWorlds.MountAndBlade.ManagedOptions.SetConfig(TaleWorlds.MountAndBlade.ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity, 1.0f);
            }
        }

        /// <summary>
        /// The handler runs only while a game is running. Inside a mission, at most one action runs
        /// per tick because the key checks form a single else-if chain, with the free-camera key
        /// first.
        /// </summary>
        protected override void OnApplicationTick(float dt)
        {
            try
            {
                if (TaleWorlds.Core.Game.Current != null && TaleWorlds.Core.Game.Current.CurrentState == TaleWorlds.Core.Game.State.Running)
                {
                    // Photo controls apply only to missions; the branches after this block handle
                    // the map and other states.
                    if (TaleWorlds.Core.GameStateManager.Current.ActiveState is MissionState)
                    {
                        // Re-read every tick while the interface is shown (hidden, it is 0) so that hiding
                        // the interface later saves the opacity the player currently has, not a value from load time.
                        if (isUIThere) originalShowBannerproperty = TaleWorlds.MountAndBlade.ManagedOptions.GetConfig(TaleWorlds.MountAndBlade.ManagedOptions.ManagedOptionsType.FriendlyTroopsBannerOpacity);

                        # region MainKeys
                        // Entering or leaving free camera. This key is checked before all others,
                        // so on a tick where it is pressed, no other key in the chain is handled.
                        if (Input.IsKeyPressed((InputKey)freeKey))
                        {
                            isFree = !isFree;

                            if (!isPatched)
                            {
                                //enabling the patch
                                var harmony = new Harmony("modauthor.photomod.patch");
                                // PatchAll applies every Harmony patch in this assembly, here
                                // PhotoModPatch.
                                harmony.PatchAll();
                                isPatched = true;
                            }
                            ScreenBase screenBase = ScreenManager.TopScreen;
                            if (screenBase is MissionScreen screen)
                            {
                                // Ghost mode frees the camera, and PhotoModPatch reads it to stop
                                // the camera from attaching to an agent.
                                screen.IsCheatGhostMode = isFree;
                                // On leaving, the custom field of view, the pause and a hidden
                                // interface are each undone, but only if they are currently
                                // active.
                                if (!isFree)
                                {
                                    if (isFovCustom)
                                    {
                                        ToggleFov();
                                    }
                                    if (isPaused)
                                    {
                                        TogglePause();
                                    }
                                    if (!isUIThere)
                                    {
                                        ToggleUI();
                                    }
                                }
                                else
                                {
                                    // Pause is toggled rather than set, so entering while already
                                    // paused would unpause.
                                    if (defaultPause) { TogglePause(); }
                                    // The interface is hidden only if it is shown, so that
                                    // isUIThere stays in step with the console toggle.
                                    if (!uiOnPhoto && isUIThere) { ToggleUI(); }
                                }
                            }
                            else
                            {
                                InformationManager.DisplayMessage(new InformationMessage("Error 2"));
                            }
                        }
                        else if ((isFree || pauseOutOfPhoto) && Input.IsKeyPressed((InputKey)pauseKey))
                        {
                            // The pause key works in free camera, or at any time in a mission when
                            // pauseOutOfPhoto is set.
                            TogglePause();
                        }
                        else if ((Input.IsKeyPressed((InputKey)toggleUIKey)) && (uiOutOfPhoto || isFree))
                        {
                            ToggleUI();
                        }
                        else if (Input.IsKeyPressed((InputKey)toggleBannersKey))
                        {
                            ToggleBanners();
                        }
                        else if (Input.IsKeyPressed((InputKey)toggleFovKey) && (isFree || allowFovThirdPerson))
                        {
                            // Caches the field lookup on the first press; ToggleFov below still
                            // looks the field up itself.
                            if (fovField == null)
                            {
                                try
                                {
                                    ScreenBase screenBase = ScreenManager.TopScreen;
                                    if (screenBase is MissionScreen screen)
                                    {
                                        fovField = GetPrivateField(screen, "_cameraSpecialTargetFOV");
                                    }
                                    else
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage("Error 10"));
                                    }
                                }
                                catch (Exception)
                                {
                                    InformationManager.DisplayMessage(new InformationMessage("Error 11"));
                                }
                            }
                            ToggleFov();
                        }
                        else if (Input.IsKeyPressed((InputKey)incFovKey) && (isFree || allowFovThirdPerson))
                        {
                            // Each press changes the custom field of view by one unit and applies
                            // it at once; for example, 180 becomes 181.
                            newFov += 1;
                            UpdateFov();
                        }
                        else if (Input.IsKeyPressed((InputKey)decFovKey) && (isFree || allowFovThirdPerson))
                        {
                            newFov -= 1;
                            UpdateFov();
                        }
                        #endregion

                        //Camera Speed Controls
                        else if (isFree && (Input.IsKeyPressed((InputKey)fasterKey) || Input.IsKeyPressed((InputKey)slowerKey) || Input.IsKeyPressed((InputKey)resetSpeedKey)))
                        {
                            ScreenBase screenBase = ScreenManager.TopScreen;
                            if (screenBase is MissionScreen screen)
                            {
                                // _cameraSpeedMultiplier is a private field of MissionScreen that
                                // sets free-camera movement speed.
                                FieldInfo fieldInfo = GetPrivateField(screen, "_cameraSpeedMultiplier");
                                if (Input.IsKeyPressed((InputKey)fasterKey))
                                {
                                    float valor = (float)fieldInfo.GetValue(screen);
                                    // Multiplying by 1.5 and by 2/3 are inverses, so one faster
                                    // press and then one slower press return to the same speed: 1
                                    // → 1.5 → 1.
                                    fieldInfo.SetValue(screen, valor * 1.5f);
                                }
                                else if (Input.IsKeyPressed((InputKey)slowerKey))
                                {
                                    float valor = (float)fieldInfo.GetValue(screen);

                                    // The cast makes this a float division: (float)2 / 3 is about
                                    // 0.667, while the integer 2 / 3 would be 0 and stop the
                                    // camera.
                                    fieldInfo.SetValue(screen, valor * (float)2 / 3);
                                }
                                else if (Input.IsKeyPressed((InputKey)resetSpeedKey))
                                {
                                    // Resets the speed to a multiplier of 1.
                                    fieldInfo.SetValue(screen, 1.0f);
                                }
                            }
                        }

                        #region SlowMo
                        //Slow Motion Controls
                        else if ((isFree || slowMoOutOfPhoto))
                        {
                            // Reached only if no earlier key in the chain was pressed. Slow motion
                            // works in free camera, or always when slowMoOutOfPhoto is set.
                            if (Input.IsKeyPressed((InputKey)slowMoKey))
                            {
                                Mission.Current.Scene.SlowMotionMode = !Mission.Current.Scene.SlowMotionMode;
                                // The local flag follows the scene's value after the flip, so the
                                // speed keys below act only while slow motion is on.
                                slowMoMode = Mission.Current.Scene.SlowMotionMode;
                            }
                            else if (slowMoMode && Input.IsKeyPressed((InputKey)slowMoFasterKey))
                            {
                                // Scales the scene's slow-motion factor by 1.5, or by 2/3 below;
                                // these undo each other, just as with camera speed.
                                Mission.Current.Scene.SlowMotionFactor *= 1.5f;
                            }
                            else if (slowMoMode && Input.IsKeyPressed((InputKey)slowMoSlowerKey))
                            {
                                Mission.Current.Scene.SlowMotionFactor *= (float)2 / 3;
                            }

                        }
                        #endregion
                    }

                    else if (!isUIThere && !disableUIOnMap)
                    {
                        // Outside a mission, an interface hidden during photo mode is shown again,
                        // unless disableUIOnMap keeps it hidden.
                        ToggleUI();
                    }
                    else if (disableUIOnMap && Input.IsKeyPressed((InputKey)toggleUIKey) && TaleWorlds.Core.GameStateManager.Current.ActiveState is MapState)
                    {// ui toggle only on map, if disableUIOnMap is true
                        // With disableUIOnMap set, the interface key toggles the interface on the
                        // map only.
                        ToggleUI();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during a tick, including a reflection failure in the camera speed
                // block, shows this message instead of ending the tick handler.
                InformationManager.DisplayMessage(new InformationMessage("Error 6"));

            }
        }

        /// <summary>
        /// Reads key=value lines into a dictionary, then overrides each field only when its key is
        /// present and valid. A missing file leaves every default in place.
        /// </summary>
        private void ReadConfigFile()
        {
            // Any exception here, such as an unreadable file or an int too large to parse, ends
            // loading silently, and the settings not yet assigned keep their defaults.
            try
            {
                // Set module root path
                string moduleRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "..", ".."));

                // Define module relative config path
                string configPath = Path.Combine(moduleRoot, "ModuleData", "config.ini");

                // Check if config file is accessible
                if (!File.Exists(configPath))
                {
                    // If not found, skip to default
                    return;
                }

                // Load config file
                string[] configLines = File.ReadAllLines(configPath);
                // Create dictionary to store value of each line
                Dictionary<string, string> config = new Dictionary<string, string>();

                // Iterate each line searching values
                foreach (string configLine in configLines)
                {
                    // Ignore and jump comments
                    if (configLine.StartsWith("#"))
                    {
                        // Lines starting with # are comments; keys and values are not trimmed, so
                        // "freeKey = 68" stores the key "freeKey " and is never found.
                        continue;
                    }
                    // Split line in [key=value] pairs and load in dictionary
                    string[] splittedConfigLine = configLine.Split('=');
                    // Only lines with exactly one '=' and a non-empty value are used; "a=b=c" and
                    // "freeKey=" are skipped.
                    if (splittedConfigLine.Length == 2 && !splittedConfigLine[1].IsStringNoneOrEmpty())
                    {
                        // A key that appears more than once keeps its last value.
                        config[splittedConfigLine[0]] = splittedConfigLine[1];
                    }
                }

                // Iterate dictionary to update key bindings
                int temp = GetIntVal(config, "freeKey");
                // -1 is the "absent or invalid" marker from GetIntVal, so a config value of -1
                // also leaves the default.
                freeKey = temp == -1 ? freeKey : temp;

                temp = GetIntVal(config, "pauseKey");
                pauseKey = temp == -1 ? pauseKey : temp;

                temp = GetBoolVal(config, "defaultPauseOnPhotoMode");
                // GetBoolVal returns 1 only for the text "1", so any other present value sets the
                // option to false.
                defaultPause = temp == -1 ? defaultPause : temp == 1;

                temp = GetIntVal(config, "toggleUIKey");
                toggleUIKey = temp == -1 ? toggleUIKey : temp;

                temp = GetIntVal(config, "toggleBannersKey");
                toggleBannersKey = temp == -1 ? toggleBannersKey : temp;

                temp = GetIntVal(config, "toggleFovKey");
                toggleFovKey = temp == -1 ? toggleFovKey : temp;

                temp = GetIntVal(config, "increaseFovKey");
                incFovKey = temp == -1 ? incFovKey : temp;

                temp = GetIntVal(config, "decreaseFovKey");
                decFovKey = temp == -1 ? decFovKey : temp;

                temp = GetIntVal(config, "customFOV");
                // Parsed as an integer, so a value such as "90.5" fails to parse and the default
                // field of view stays.
                newFov = temp == -1 ? newFov : temp;

                temp = GetBoolVal(config, "allowFovThirdPerson");
                allowFovThirdPerson = temp == -1 ? allowFovThirdPerson : temp == 1;

                temp = GetBoolVal(config, "DisableUIOutOfPhoto");
                // The config name says "Disable", but true here makes the interface key work
                // outside free camera.
                uiOutOfPhoto = temp == -1 ? uiOutOfPhoto : temp == 1;

                temp = GetBoolVal(config, "DisableUIOnPhoto");
                uiOnPhoto = temp == -1 ? uiOnPhoto : temp == 1;

                temp = GetBoolVal(config, "DisableUIOnMap");
                disableUIOnMap = temp == -1 ? disableUIOnMap : temp == 1;

                temp = GetBoolVal(config, "pauseOutOfPhoto");
                pauseOutOfPhoto = temp == -1 ? pauseOutOfPhoto : temp == 1;

                temp = GetIntVal(config, "fasterKey");
                fasterKey = temp == -1 ? fasterKey : temp;

                temp = GetIntVal(config, "slowerKey");
                slowerKey = temp == -1 ? slowerKey : temp;

                temp = GetIntVal(config, "resetSpeedKey");
                resetSpeedKey = temp == -1 ? resetSpeedKey : temp;

                temp = GetIntVal(config, "slowMoFasterKey");
                slowMoFasterKey = temp == -1 ? slowMoFasterKey : temp;

                temp = GetIntVal(config, "slowMoSlowerKey");
                slowMoSlowerKey = temp == -1 ? slowMoSlowerKey : temp;

                temp = GetIntVal(config, "slowMoKey");
                slowMoKey = temp == -1 ? slowMoKey : temp;

                temp = GetBoolVal(config, "slowMoOutOfPhoto");
                slowMoOutOfPhoto = temp == -1 ? slowMoOutOfPhoto : temp == 1;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the parsed integer, or -1 when the key is missing or its value is not a number.
        /// Only FormatException is caught; an out-of-range number reaches the caller.
        /// </summary>
        private int GetIntVal(Dictionary<string, string> conf, string confVal)
        {
            // Check if key exist and return value as integer
            if (confVal != null && conf.ContainsKey(confVal))
            {
                try
                {
                    return Int32.Parse(conf[confVal]);
                }
                catch (FormatException)
                {
                    // If input can't be parsed ignore it
                }
            }

            // If not, return flag value
            return -1;
        }

        /// <summary>
        /// Returns 1 for "1", 0 for any other present value, and -1 when the key is missing.
        /// </summary>
        private int GetBoolVal(Dictionary<string, string> conf, string confVal)
        {
            // Check if key exist
            if (confVal != null && conf.ContainsKey(confVal))
            {
                // Return binary value
                return conf[confVal] == "1" ? 1 : 0;
            }

            // If not, return flag value
            return -1;
        }
    }

    // Patch class
    [HarmonyPatch(typeof(MissionScreen))]
    [HarmonyPatch("FindNextCameraAttachableAgent")]
    internal class PhotoModPatch
    {
        /// <summary>
        /// Harmony runs this after FindNextCameraAttachableAgent and may replace its result through
        /// the ref __result parameter.
        /// </summary>
        static void Postfix(ref Agent __result)
        {
            if (ScreenManager.TopScreen is MissionScreen)
            {
                MissionScreen missionScreen = (MissionScreen)ScreenManager.TopScreen;
                if (missionScreen.IsCheatGhostMode)
                {
                    // A null result means no agent is chosen, so the camera stays free while ghost
                    // mode is on.
                    __result = null;
                }
            }
        }
    }
}
