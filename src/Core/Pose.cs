using System.Numerics;

namespace AskaPhotoMod.Core;

/// <summary>Where the camera is and which way it's pointing.</summary>
public readonly record struct CameraPose(Vector3 Position, Quaternion Rotation);

/// <summary>
/// Measures roll against a level horizon built from world up, so yaw and pitch don't affect the
/// result.
/// </summary>
public static class CameraRoll
{
    /// <summary>The angle, in degrees, the view is rolled about its own axis, zero when level. It is measured from the rotation rather than stored beside it.</summary>
    public static float Degrees(Quaternion rotation)
    {
        var forward = Vector3.Transform(Vector3.UnitZ, rotation);
        var right = Vector3.Transform(Vector3.UnitX, rotation);
        var horizon = Vector3.Cross(Vector3.UnitY, forward);
        // Looking straight up or down leaves no horizon to measure against, so the roll reads as
        // zero.
        if (horizon.LengthSquared() < 1e-8f) return 0f;
        horizon = Vector3.Normalize(horizon);
        var up = Vector3.Cross(forward, horizon);
        return MathF.Atan2(Vector3.Dot(right, up), Vector3.Dot(right, horizon)) * 180f / MathF.PI;
    }
}
