using AskaPhotoMod.Core;
using BepInEx.Unity.IL2CPP.Utils;
using SSSGame;
using SSSGame.Network;
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace AskaPhotoMod;

/// <summary>
/// The Photo Mode behaviour.
///
/// The session logic lives in AskaPhotoMod.Core. This class reads keys and the mouse,
/// keeps the cursor free while the panel shows, and drives the session each frame.
/// </summary>
public class PhotoModTool : MonoBehaviour
{
    private GamePorts _ports;
    private PhotoFolder _folder;
    private PhotoModeSession _session;
    private Vector2Control _mouseDelta;
    private readonly GuideOverlay _guides = new GuideOverlay();
    private PhotoPanel _panel;

    private bool _capturing;
    private bool _hiddenForCapture;
    private int _visit;
    private Task<CapturedPhoto> _saving;
    private int _progressShown;
    private float _grabbedAt;
    private float _statusUntil;
    private bool _drawFailureLogged;

    /// <summary>How long a saved photo's status line stays up.</summary>
    private const float StatusSeconds = 4f;

    /// <summary>Frames to wait after preparing the capture before grabbing.</summary>
    internal const int CaptureSettleFrames = 8;

    /// <summary>Created by IL2CPP through ClassInjector, which hands in the native object.</summary>
    public PhotoModTool(IntPtr ptr) : base(ptr) { }

    /// <summary>True under Photo Mode. Everything below checks it before touching the game.</summary>
    private bool InPhotoMode => _session != null && _session.IsActive;

    private void Update()
    {
        // Completion is checked before progress, so the final line is the result rather than a
        // percentage.
        if (_saving != null && _saving.IsCompleted)
            FinishSaving();

        // Placed after FinishSaving so a frame that set the final percentage cannot
        // overwrite the result line.
        if (_saving != null)
            ShowProgress();

        // Zero means no timer: the status stays until replaced. A status set at 100 s clears on
        // the first frame after 104 s.
        if (_panel != null && _statusUntil > 0f && Time.unscaledTime > _statusUntil)
        {
            _panel.Status = string.Empty;
            _statusUntil = 0f;
        }

        // Turning the mod off in the config while in Photo Mode leaves it and restores the game.
        if (!Plugin.ConfigEnabled.Value)
        {
            if (InPhotoMode)
                LeavePhotoMode();
            return;
        }

        var toggle = Input.GetKeyDown(Plugin.ConfigPhotoModeKey.Value);

        if (InPhotoMode)
        {
            if (toggle || Input.GetKeyDown(Plugin.ConfigLeaveKey.Value))
            {
                LeavePhotoMode();
                // Nothing else runs on the frame Photo Mode is left.
                return;
            }

            if (Input.GetKeyDown(Plugin.ConfigHidePanelKey.Value))
                _session.SetPanelVisible(!_session.PanelVisible);

            if (Input.GetKeyDown(Plugin.ConfigCaptureKey.Value))
                StartCapture();

            if (Input.GetMouseButtonDown(0))
                FocusAt(Input.mousePosition);

            // Checked every frame so the cursor stays free while the panel shows.
            if (_session.PanelVisible && !_ports.CursorFree)
                _ports.CursorFree = true;

            if (_session.HoldFullPause())
                Plugin.Log.LogInfo(
                    "Something else resumed the world under Full Pause, so Photo Mode " +
                    "paused it again. Logged once per visit.");

            // Uses unscaled time, so a zero time scale does not stop it.
            _session.KeepSubjectsHidden(Time.unscaledDeltaTime);

            _ports.StepHiding();

            _ports.StepPrecipitation();

            FlyCamera();
        }
        else if (toggle)
            EnterPhotoMode();
    }

    private void OnGUI()
    {
        // Hidden during a capture so neither the panel nor the guides end up in the photo.
        if (!InPhotoMode || _hiddenForCapture)
            return;

        try
        {
            _guides.Draw(_session);

            if (!_session.PanelVisible)
            {
                _panel.DrawStatusOnly();
                return;
            }

            switch (_panel.Draw(_session))
            {
                case PanelAction.Capture:
                    StartCapture();
                    break;
                case PanelAction.HidePanel:
                    _session.SetPanelVisible(false);
                    break;
                case PanelAction.Exit:
                    LeavePhotoMode();
                    break;
                case PanelAction.FullPauseOn:
                    SetFullPause(true);
                    break;
                case PanelAction.FullPauseOff:
                    SetFullPause(false);
                    break;
                case PanelAction.SeasonPreset:
                    SetSeasonPreset(_panel.ChosenSeason);
                    break;
                case PanelAction.WeatherPreset:
                    SetWeather(_panel.ChosenWeather);
                    break;
            }
        }
        catch (Exception e)
        {
            // Logged once and not again: a broken panel must never take IMGUI down with it.
            if (_drawFailureLogged)
                return;
            _drawFailureLogged = true;
            Plugin.Log.LogError($"Drawing the Photo Panel failed (logged once): {e}");
        }
    }

    private void OnDestroy()
    {
        if (InPhotoMode)
            LeavePhotoMode();
    }

    private void FlyCamera()
    {
        if (Input.GetKeyDown(Plugin.ConfigResetCameraKey.Value))
        {
            _session.ResetCamera();
            // A reset frame applies no movement.
            return;
        }

        // Mouse.current is null without a mouse, and aim is then zero.
        var aim = Input.GetKey(Plugin.ConfigAimKey.Value) && _mouseDelta != null
            ? _mouseDelta.ReadValue()
            : Vector2.zero;

        _session.MoveCamera(new CameraInput
        {
            Forward = Axis(Plugin.ConfigForwardKey, Plugin.ConfigBackKey),
            Right = Axis(Plugin.ConfigRightKey, Plugin.ConfigLeftKey),
            Up = Axis(Plugin.ConfigUpKey, Plugin.ConfigDownKey),
            // One notch a frame, the sign of the wheel.
            WheelNotches = Math.Sign(Input.mouseScrollDelta.y),
            AimX = aim.x,
            AimY = aim.y,
            Faster = Input.GetKey(Plugin.ConfigFasterKey.Value),
            Slower = Input.GetKey(Plugin.ConfigSlowerKey.Value),
        }, Time.unscaledDeltaTime);
    }

    /// <summary>
    /// A click on the panel is left to the panel. Anywhere else focuses there, and
    /// nothing to focus on says so in the status line.
    /// </summary>
    private void FocusAt(Vector2 mouse)
    {
        // Input.mousePosition counts y from the bottom, IMGUI from the top.
        if (_session.PanelVisible && _panel.Covers(new Vector2(mouse.x, Screen.height - mouse.y)))
            return;
        // Normalised to 0..1 with y from the bottom: (960, 540) on a 1920x1080 screen becomes
        // (0.5, 0.5). False means nothing was hit.
        if (!_session.FocusAt(new System.Numerics.Vector2(mouse.x / Screen.width, mouse.y / Screen.height)))
            ShowStatus(AskaShared.Game.ModStrings.Get("status.nothing_to_focus"));
    }

    /// <summary>
    /// +1, -1, or 0 when both or neither key is held.
    /// </summary>
    private static float Axis(
        BepInEx.Configuration.ConfigEntry<KeyCode> positive,
        BepInEx.Configuration.ConfigEntry<KeyCode> negative) =>
        (Input.GetKey(positive.Value) ? 1f : 0f) - (Input.GetKey(negative.Value) ? 1f : 0f);

    private void EnterPhotoMode()
    {
        // Built once, on the first entry, and reused for every later visit.
        _ports ??= new GamePorts();
        _folder ??= new PhotoFolder();
        _session ??= new PhotoModeSession(_ports, _ports, _ports, _ports, _ports, _ports, new ScreenGrab(), _folder, _ports);
        _panel ??= new PhotoPanel();
        // Config values are reread on each entry.
        _session.RangeLimit = Plugin.ConfigCameraRange.Value;
        _session.AddToSteam = Plugin.ConfigAddToSteam.Value;
        // Read on each entry so a mouse connected later is picked up.
        _mouseDelta = Mouse.current?.delta;

        EnterResult entered;
        try
        {
            entered = _session.Enter();
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Photo Mode could not start, and its changes were undone: {e}");
            // Returns before the folder path and panel are refreshed.
            return;
        }

        // Refusals return before the folder path is updated.
        if (entered == EnterResult.RefusedInMultiplayer)
        {
            Plugin.Log.LogWarning(
                $"Photo Mode is single player only. This session's role is {_ports.SessionRole()}.");
            ShowRefusal(AskaShared.Game.ModStrings.Get("status.refused_multiplayer"));
            return;
        }

        if (entered == EnterResult.RefusedSaveInProgress)
        {
            Plugin.Log.LogWarning(
                "Photo Mode did not start: the game is saving. Nothing was changed. Try again when the save is done.");
            ShowRefusal(AskaShared.Game.ModStrings.Get("status.refused_saving"));
            return;
        }

        // Editing the path in the config file must take effect on the next entry rather
        // than waiting for a game restart.
        _folder.Path = Plugin.ConfigPhotoFolder.Value;
        _panel.Refresh();
        Plugin.Log.LogInfo($"Photo Mode entered in Full Pause at {_ports.Clock()}.");
    }

    /// <summary>
    /// Shows a refusal on screen as a red notification. Any exception here leaves the
    /// LogWarning before it as the only notice.
    /// </summary>
    private static void ShowRefusal(string text)
    {
        try
        {
            // The same refusal text always gives the same id within a run.
            var id = text.GetHashCode();
            var fade = 1f;
            var colour = new Color(0.85f, 0.2f, 0.18f, 1f);
            NotificationMenu.DisplayStacking(
                NotificationType.Notification, StackingType.ItemSpecific,
                ref text, ref id, ref fade, null, colour, colour);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Showing the refusal on screen failed: {e}");
        }
    }

    /// <summary>
    /// Leaves Photo Mode, logging every step that could not be restored and the time it
    /// was left.
    /// </summary>
    private void LeavePhotoMode()
    {
        // Bumped before leaving so any capture coroutine still waiting sees a different visit and
        // abandons instead of grabbing.
        _visit++;
        // Each failed restore is logged and the rest still run.
        foreach (var failure in _session.Leave().Failures)
            Plugin.Log.LogWarning(
                $"Photo Mode could not restore {failure.Step}: {failure.Error}");
        Plugin.Log.LogInfo($"Photo Mode left at {_ports.Clock()}.");
    }

    /// <summary>Full Pause on or off, logged. One line per switch.</summary>
    private void SetFullPause(bool on)
    {
        try
        {
            _session.SetFullPause(on);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Switching Full Pause {(on ? "on" : "off")} failed: {e}");
            // Skips the success line.
            return;
        }
        Plugin.Log.LogInfo(on ? "Full Pause on." : "Full Pause off: Clock Freeze only.");
    }

    private void SetSeasonPreset(Season? season)
    {
        try { _session.SetSeasonPreset(season); }
        catch (Exception e) { Plugin.Log.LogError($"Setting the season preset to {season?.ToString() ?? "off"} failed: {e}"); }
    }

    private void SetWeather(WeatherPreset? preset)
    {
        try { _session.SetWeather(preset); }
        catch (Exception e) { Plugin.Log.LogError($"Setting the weather to {preset?.ToString() ?? "the game forecast"} failed: {e}"); }
    }

    // ---- Capture ----------------------------------------------------------

    /// <summary>
    /// A photo is three steps and lands across several frames: hide the panel, wait for
    /// the renderers, grab. Saving runs as a task, and its percentage is shown from
    /// Update.
    /// </summary>
    private void StartCapture()
    {
        // Stays true from the start of a capture until the saving task finishes, so a second
        // request is ignored. This covers the key and the panel button in the same frame, and
        // OnGUI running more than once per frame.
        if (_capturing)
            return;
        _capturing = true;
        _hiddenForCapture = true;
        _panel.Status = AskaShared.Game.ModStrings.Get("status.capturing");
        // Cancels any pending clear, so an older status timer cannot wipe the capturing line.
        _statusUntil = 0f;
        this.StartCoroutine(CaptureFrames());
    }

    private IEnumerator CaptureFrames()
    {
        // Remembers which visit started the capture. Leaving bumps _visit, so a leave and re-entry
        // during the wait frames still abandons this capture, which the InPhotoMode check alone
        // would miss.
        var visit = _visit;
        try
        {
            // One frame for the panel and the guides to actually disappear.
            yield return null;
            // Leaving during that frame abandons the capture, which frees _capturing for the next
            // one.
            if (!InPhotoMode || _visit != visit)
            {
                AbandonCapture();
                yield break;
            }

            if (!CaptureStep(_session.PrepareCapture))
                yield break;

            for (var i = 0; i < CaptureSettleFrames; i++)
                yield return null;
            // The grab waits until the frame has finished rendering, so it reads a complete image.
            yield return new WaitForEndOfFrame();

            if (!InPhotoMode || _visit != visit)
            {
                AbandonCapture();
                yield break;
            }

            // On success _capturing stays true. FinishSaving clears it once the task completes.
            CaptureStep(Grab);
        }
        finally
        {
            // Runs on every exit path, including abandon and a failed step, so the panel and
            // guides always come back.
            _hiddenForCapture = false;
        }
    }

    private void AbandonCapture()
    {
        _capturing = false;
        _panel.Status = string.Empty;
    }

    private bool CaptureStep(Action step)
    {
        try
        {
            step();
            return true;
        }
        catch (Exception e)
        {
            // Cleared so the capture can be retried.
            _capturing = false;
            ShowStatus(AskaShared.Game.ModStrings.Get("status.capture_failed"));
            Plugin.Log.LogError($"Capture failed: {e}");
            return false;
        }
    }

    private void Grab()
    {
        _saving = _session.Capture(DateTime.Now);
        // -1 never matches a real percentage, so the first ShowProgress always writes, even at 0%.
        _progressShown = -1;
        _grabbedAt = Time.realtimeSinceStartup;
        ShowProgress();
    }

    private void FinishSaving()
    {
        // Cleared before reading the result, so a later frame cannot finish the same task twice.
        var task = _saving;
        _saving = null;
        _capturing = false;

        if (task.IsFaulted)
        {
            ShowStatus(AskaShared.Game.ModStrings.Get("status.save_failed"));
            // Task.Exception wraps the failure in an AggregateException; the inner one is the real
            // error.
            Plugin.Log.LogError($"Saving the photo failed: {task.Exception?.InnerException}");
            return;
        }

        var photo = task.Result;
        ShowStatus(AskaShared.Game.ModStrings.Get("status.saved", photo.PngFile));
        Plugin.Log.LogInfo(
            $"Photo saved: {_folder.Path}\\{photo.PngFile} ({photo.Width}x{photo.Height}) and " +
            $"{photo.SettingsFile}, {Time.realtimeSinceStartup - _grabbedAt:0.0} s after the grab");
        // Skipped and failed are different lines.
        if (photo.SteamSkipped)
            Plugin.Log.LogInfo($"{photo.PngFile} was not added to Steam: {PhotoFolder.SteamTooLarge}.");
        if (photo.SteamError != null)
            Plugin.Log.LogWarning(
                $"{photo.PngFile} is saved, but adding it to Steam failed: {photo.SteamError}");
    }

    private void ShowProgress()
    {
        // Truncates, so 0.999 shows 99 and 100 appears only when progress reaches 1.
        var percent = (int)(_session.CaptureProgress * 100f);
        if (percent == _progressShown)
            return;
        _progressShown = percent;
        _panel.Status = AskaShared.Game.ModStrings.Get("status.saving", percent);
    }

    private void ShowStatus(string text)
    {
        _panel.Status = text;
        _statusUntil = Time.unscaledTime + StatusSeconds;
    }
}
