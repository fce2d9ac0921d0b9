/*
 * Harmony patches that let Photo Mode hold back game behaviour. Each one reads shared state,
 * either GamePorts.PhotoModeActive or SeasonTint.Override, and then lets the game's method run or
 * stands in for it. A prefix that returns false skips the original method, so saves and the day
 * change do nothing while Photo Mode is on. Camera turning is gated on the input manager's camera
 * brain instead.
 */
using HarmonyLib;
using SandSailorStudio.Storage;
using Il2CppSystem.Threading.Tasks;
using SSSGame;
using SSSGame.Weather;

namespace AskaPhotoMod;

/// <summary>
/// Skips every save while Photo Mode is active, the automatic game save included.
/// </summary>
[HarmonyPatch(typeof(StorageManager), nameof(StorageManager.SaveCurrentSession))]
internal static class SaveGate
{
    /// <summary>Continues past the prefix while Photo Mode is off, and skips the save while it is on.</summary>
    [HarmonyPrefix]
    private static bool Prefix(ref Task __result)
    {
        if (!GamePorts.PhotoModeActive)
        {
            return true;
        }

        // Callers of SaveCurrentSession get a task that has already finished, so anything awaiting
        // the save continues as if it had completed.
        __result = Task.CompletedTask;
        Plugin.Log.LogInfo("Photo Mode is active, so the game's save was skipped.");
        return false;
    }
}

/// <summary>
/// Overrides the game's seasonal colour after the weather system's season update while the
/// player overrides it.
/// </summary>
[HarmonyPatch(typeof(WeatherSystem), "_UpdateSeason")]
internal static class SeasonTint
{
    /// <summary>
    /// The seasonal change to hold.
    /// <br />
    /// It is written after the game's own update rather than substituted for it.
    /// </summary>
    internal static float? Override;

    /// <summary>
    /// -1 marks the shader property id as not yet looked up.
    /// </summary>
    private static int _seasonalChangeId = -1;

    /// <summary>Writes the override after the game's update.</summary>
    [HarmonyPostfix]
    private static void Postfix()
    {
        // A null override leaves the game's own seasonal value in place.
        if (Override is not { } change)
        {
            return;
        }

        if (_seasonalChangeId < 0)
        {
            // Caching the id is one interop call that every frame would pay again.
            _seasonalChangeId = UnityEngine.Shader.PropertyToID("_Global_SeasonalChange");
        }

        // This runs after every season update, so the held value replaces whatever the game wrote
        // that frame.
        UnityEngine.Shader.SetGlobalFloat(_seasonalChangeId, change);
    }
}

/// <summary>
/// Holds back the game's day-change work while Photo Mode is active, so moving the clock past midnight
/// counts no day.
/// </summary>
[HarmonyPatch(typeof(WeatherSystem), nameof(WeatherSystem._OnNewDay))]
internal static class DayEventHold
{
    /// <summary>Continues past the prefix while Photo Mode is off, and skips the day change while it is on.</summary>
    [HarmonyPrefix]
    private static bool Prefix()
    {
        if (!GamePorts.PhotoModeActive)
        {
            return true;
        }

        Plugin.Log.LogInfo("Photo Mode is active, so the game's day change was held.");
        return false;
    }
}

/// <summary>
/// Keeps the game from turning the camera while the camera brain is disabled.
/// </summary>
[HarmonyPatch(typeof(InputManager), nameof(InputManager.TurnCamera))]
internal static class TurnCameraGate
{
    /// <summary>Continues past the prefix while there is no brain or the brain is enabled.</summary>
    [HarmonyPrefix]
    private static bool Prefix(InputManager __instance)
    {
        // With no brain assigned, the game keeps turning the camera; with a brain, its enabled
        // flag decides.
        return __instance.brain == null || __instance.brain.enabled;
    }
}
