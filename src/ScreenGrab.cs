/*
 * Implements the Core frame port over the live game camera. Three properties map the camera's HDRP
 * data to Core's dynamic resolution, upscaler and anti-aliasing settings, and Grab captures the
 * rendered screen into a Frame. Every property access looks the camera up again through the game's
 * input manager, so it throws when no camera is present.
 */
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
            // DLSS is reported first when both flags are set; the setter writes both flags,
            // leaving at most one on.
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
        // The Core enum lists the camera's own modes in the camera's order.
        get => (AntiAliasing)CameraData().antialiasing;
        set => CameraData().antialiasing = (HDAdditionalCameraData.AntialiasingMode)value;
    }

    /// <summary>
    /// The finished frame at superSize times the screen, rows from the top, read from the texture's raw
    /// data; the texture is destroyed afterwards.
    /// </summary>
    public Frame Grab(int superSize)
    {
        // superSize multiplies each side: 2 on a 1920 by 1080 screen gives 3840 by 2160.
        Texture2D texture = ScreenCapture.CaptureScreenshotAsTexture(superSize);
        try
        {
            int width = texture.width;
            int height = texture.height;
            // Four bytes per pixel, matching the RGBA layout copied into the Frame.
            int stride = width * 4;
            byte[] rgba = new byte[stride * height];
            // GetRawTextureData returns an Il2Cpp array, so the pixels start after its header.
            IntPtr data = texture.GetRawTextureData().Pointer + ArrayHeaderBytes;
            // The texture's rows run from the bottom up.
            for (int y = 0; y < height; y++)
            {
                // Source row height-1-y goes to row y. With a height of 1080, row 0 of the frame
                // is copied from the texture's row 1079.
                System.Runtime.InteropServices.Marshal.Copy(data + (height - 1 - y) * stride, rgba, y * stride, stride);
            }

            return new Frame(width, height, rgba);
        }
        finally
        {
            // The texture is destroyed even when copying throws, so each grab leaves no texture
            // behind.
            UnityEngine.Object.Destroy(texture);
        }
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
