using AskaPhotoMod.Core;

namespace AskaPhotoMod;

internal sealed class PhysicalLensRig
{
    private bool _on;
    private UnityEngine.Camera _camera = null!;
    private UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData _cameraData = null!;

    private bool _physical;
    private UnityEngine.Vector2 _sensorSize;
    private UnityEngine.Camera.GateFitMode _gateFit;
    private float _fieldOfView;
    private float _focalLength;
    private float _aperture;
    private float _focusDistance;
    private bool _customFrameSettings;
    private UnityEngine.Rendering.HighDefinition.FrameSettings _frameSettings;
    private UnityEngine.Rendering.HighDefinition.FrameSettingsOverrideMask _frameSettingsMask;

    /// <summary>Whether the rig holds the camera.</summary>
    public bool IsOn => _on;

    /// <summary>
    /// The optics the camera uses while the rig holds it.
    /// </summary>
    public void Apply(RenderedLens lens)
    {
        _camera.sensorSize = new UnityEngine.Vector2(36f, 24f) * lens.SensorScale;
        _camera.focalLength = lens.FocalLength * lens.SensorScale;
        _camera.aperture = lens.Aperture;
        _camera.focusDistance = lens.FocusDistance;

        ModVolume.DepthOfField.focusMode.value = lens.DepthOfField
            ? UnityEngine.Rendering.HighDefinition.DepthOfFieldMode.UsePhysicalCamera
            : UnityEngine.Rendering.HighDefinition.DepthOfFieldMode.Off;
    }
}
