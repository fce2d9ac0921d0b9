using System;
using AskaPhotoMod.Core;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace AskaPhotoMod;

/// <summary>
/// Reads and sets the game camera's resolution, upscaling and anti-aliasing settings.
/// </summary>
internal sealed class ScreenGrab : IFramePort
{
    /// <summary>The offset of the data from the start of an Il2Cpp array: klass, monitor, bounds, length.</summary>
    private static readonly int ArrayHeaderBytes = 4 * IntPtr.Size;

    public bool DynamicResolution
    {
        get => CameraData().allowDynamicResolution;
        set => CameraData().allowDynamicResolution = value;
    }

    public Upscaler Upscaler
    {
        get
        {
            HDAdditionalCameraData data = CameraData();
            return data.allowDeepLearningSuperSampling
                ? Upscaler.Dlss
                : data.allowFidelityFX2SuperResolution
                    ? Upscaler.Fsr2
                    : Upscaler.None;
        }

        set
        {
            HDAdditionalCameraData data = CameraData();
            data.allowDeepLearningSuperSampling = value == Upscaler.Dlss;
            data.allowFidelityFX2SuperResolution = value == Upscaler.Fsr2;
        }
    }

    public AntiAliasing AntiAliasing
    {
        get => CameraData().antialiasing;
        set => CameraData().antialiasing = value;
    }

    /// <summary>
    /// The game camera's data, found through the game's input manager.
    /// </summary>
    private static HDAdditionalCameraData CameraData()
    {
        Camera camera = UnityEngine.Object.FindObjectOfType<SSSGame.InputManager>()?.GetCamera()
            ?? throw new InvalidOperationException("The game camera was not found");
        return camera.GetComponent<HDAdditionalCameraData>()
            ?? throw new InvalidOperationException("The game camera has no HDAdditionalCameraData");
    }
}
