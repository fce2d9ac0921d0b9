using System.Numerics;

namespace AskaPhotoMod.Core;

/// <summary>The free-fly camera while Photo mode is on. Position and rotation are built here from movement, aim, wheel, speed-modifier and roll input. Movement is kept within range of a centre and stopped short where the collision sweep says something is in the way.</summary>
internal sealed class FreeFlyCamera
{
    /// <summary>Metres per second of movement; the speed modifiers scale it up or down.</summary>
    internal const float Speed = 10f;
    /// <summary>
    /// With both modifiers held the scales cancel: 5 × 0.2 = 1, normal speed.
    /// </summary>
    private const float FasterScale = 5f;
    private const float SlowerScale = 0.2f;

    /// <summary>Distance per wheel notch.</summary>
    private const float WheelStep = 0.5f;

    /// <summary>
    /// About 0.1 degree of turn per aim unit, so ten units turn the view one degree.
    /// </summary>
    internal const float AimRadiansPerUnit = 0.0017453294f;

    /// <summary>Limit is just short of 90° up or down (89°) so the view never flips over the top.</summary>
    private const float PitchLimit = 1.553343f;
    /// <summary>
    /// The camera is held this far from anything the collision sweep reports.
    /// </summary>
    internal const float SphereRadius = 0.3f;

    private CameraPose _entryPose;
    private Vector3 _position;
    private Quaternion _rotation;
    private float _yaw, _pitch;
    private float _rollDegrees;
    private Vector3 _rangeCenter;
    private float _range;

    /// <summary>
    /// Call before Move, since Reset and the range limit read these values.
    /// </summary>
    public void Start(CameraPose entryPose, Vector3 rangeCenter, float range)
    {
        _entryPose = entryPose;
        _rangeCenter = rangeCenter;
        _range = range;
        Reset();
    }

    /// <summary>Back to the pose entered with; yaw and pitch continue from that direction and the roll drops to zero.</summary>
    public void Reset()
    {
        _position = _entryPose.Position;
        _rotation = _entryPose.Rotation;
        var forward = Vector3.Transform(Vector3.UnitZ, _rotation);
        _yaw = MathF.Atan2(forward.X, forward.Z);
        // The clamp keeps Asin from returning NaN when rounding pushes Y just past ±1. Positive
        // pitch looks down.
        _pitch = MathF.Asin(Math.Clamp(-forward.Y, -1f, 1f));
        _rollDegrees = 0f;
    }

    public CameraPose Pose => new(_position, _rotation);
    /// <summary>
    /// Yaw accumulates without bound, so it is wrapped into -180..180 only for display.
    /// </summary>
    public float YawDegrees => MathF.Atan2(MathF.Sin(_yaw), MathF.Cos(_yaw)) * 180f / MathF.PI;
    public float PitchDegrees => _pitch * 180f / MathF.PI;

    /// <summary>The roll, in degrees, applied as a rotation of the view about its own axis together with yaw and pitch.</summary>
    public float RollDegrees
    {
        get => _rollDegrees;
        set
        {
            _rollDegrees = value;
            Turn();
        }
    }

    private void Turn() => _rotation =
        Quaternion.CreateFromYawPitchRoll(_yaw, _pitch, _rollDegrees * MathF.PI / 180f);

    public void Move(CameraInput input, float deltaSeconds, ICameraPort collision)
    {
        if (input.AimX != 0f || input.AimY != 0f)
        {
            _yaw += input.AimX * AimRadiansPerUnit;
            // Positive AimY lowers pitch, tilting the view up, and pitch stays within ±89°.
            _pitch = Math.Clamp(_pitch - input.AimY * AimRadiansPerUnit, -PitchLimit, PitchLimit);
            Turn();
        }
        var forward = Vector3.Transform(Vector3.UnitZ, _rotation);
        // Strafing uses the yaw-only right, so it stays level.
        var right = new Vector3(MathF.Cos(_yaw), 0f, -MathF.Sin(_yaw));
        // Up follows world up, while Forward follows the pitched view.
        var direction = forward * input.Forward + right * input.Right + Vector3.UnitY * input.Up;
        var step = direction * (Speed * deltaSeconds);
        // The wheel moves a fixed distance per notch regardless of frame time, but the speed
        // modifiers still scale it.
        var wheel = forward * (input.WheelNotches * WheelStep);
        // Keep the target within range, then stop short of whatever the collision sweep finds on the way.
        _position = StopShortOfCollision(_position, WithinRange(_position + (step + wheel) * SpeedScale(input)), collision);
    }

    /// <summary>Moves toward the target, stopping a sphere radius short of the first obstacle the sweep reports.</summary>
    private static Vector3 StopShortOfCollision(Vector3 from, Vector3 to, ICameraPort collision)
    {
        var along = to - from;
        var metres = along.Length();
        // No movement returns early, which also avoids dividing by zero.
        if (metres == 0f) return from;
        var direction = along / metres;
        // The sweep reaches one sphere radius past the target so the whole sphere stays out of the obstacle.
        if (collision.CollisionDistance(from, to + direction * SphereRadius) is not { } toObstacle) return to;
        // An obstacle 2 m away gives a 1.7 m move. One within 0.3 m gives zero, so the camera
        // never backs up.
        return from + direction * MathF.Max(0f, toObstacle - SphereRadius);
    }

    private static float SpeedScale(CameraInput input) =>
        (input.Faster ? FasterScale : 1f) * (input.Slower ? SlowerScale : 1f);

    private Vector3 WithinRange(Vector3 position)
    {
        var offset = position - _rangeCenter;
        var distance = offset.Length();
        // With range 10 and a target 15 m out, the target is pulled back to 10 m along the same
        // line.
        return distance <= _range ? position : _rangeCenter + offset * (_range / distance);
    }
}
