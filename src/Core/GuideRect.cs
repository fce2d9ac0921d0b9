namespace AskaPhotoMod.Core;

/// <summary>
/// A rectangle in pixel space with the Y axis pointing down the way IMGUI draws. Not a UnityEngine.Rect: this
/// has to be constructible where Unity is not loaded.
/// </summary>
public readonly record struct GuideRect(float X, float Y, float Width, float Height);
