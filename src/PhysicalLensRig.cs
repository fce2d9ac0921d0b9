/*
 * Puts the game camera on physical lens properties for Photo Mode and later restores it. SwitchOn
 * records every camera and HDRP camera-data value it will touch, then enables depth of field in
 * the custom frame settings and on the mod's volume override. Apply sets the lens from a
 * RenderedLens each frame, and SwitchOff writes the recorded values back. Apply and SwitchOff use
 * the camera stored by SwitchOn, so SwitchOn must come first; SwitchOff returns at once while the
 * rig is off.
 */
using AskaPhotoMod.Core;

namespace AskaPhotoMod;

internal sealed class PhysicalLensRig
{
    private bool _on;
    private UnityEngine.Camera _camera = null!;
    private UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData _cameraData = null!;

    /// <summary>
    /// Values recorded by SwitchOn and written back by SwitchOff.
    /// </summary>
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
    /// Remembers every value the rig changes, then puts the camera on physical properties with depth of
    /// field rendered, and holds it for Apply.
    /// </summary>
    public void SwitchOn(UnityEngine.Camera camera)
    {
        _camera = camera;
        // This is checked before anything is recorded or changed, so a camera without HDRP data
        // leaves the rig off.
        _cameraData = camera.GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>()
            ?? throw new System.InvalidOperationException("The game camera has no HDAdditionalCameraData");
        _physical = camera.usePhysicalProperties;
        _sensorSize = camera.sensorSize;
        _gateFit = camera.gateFit;
        _fieldOfView = camera.fieldOfView;
        _focalLength = camera.focalLength;
        _aperture = camera.aperture;
        _focusDistance = camera.focusDistance;
        _customFrameSettings = _cameraData.customRenderingSettings;
        _frameSettings = _cameraData.renderingPathCustomFrameSettings;
        _frameSettingsMask = _cameraData.renderingPathCustomFrameSettingsOverrideMask;

        camera.usePhysicalProperties = true;
        // The field of view follows the sensor's height, as PhotoLens reckons it.
        camera.gateFit = UnityEngine.Camera.GateFitMode.Vertical;
        var frameSettings = _frameSettings;
        // Depth of field is enabled in the frame settings and its bit is set in the override mask,
        // so the custom settings govern that field; customRenderingSettings then makes the camera
        // use them.
        frameSettings.SetEnabled(UnityEngine.Rendering.HighDefinition.FrameSettingsField.DepthOfField, true);
        var mask = _frameSettingsMask;
        mask.mask[(uint)UnityEngine.Rendering.HighDefinition.FrameSettingsField.DepthOfField] = true;
        _cameraData.renderingPathCustomFrameSettings = frameSettings;
        _cameraData.renderingPathCustomFrameSettingsOverrideMask = mask;
        _cameraData.customRenderingSettings = true;
        ModVolume.DepthOfField.active = true;
        _on = true;
    }

    /// <summary>Puts back every value SwitchOn remembered and turns the depth of field override off.</summary>
    public void SwitchOff()
    {
        if (!_on) return;
        // Cleared first, so a second call returns at once.
        _on = false;
        ModVolume.DepthOfField.active = false;
        _camera.sensorSize = _sensorSize;
        _camera.gateFit = _gateFit;
        _camera.focalLength = _focalLength;
        _camera.aperture = _aperture;
        _camera.focusDistance = _focusDistance;
        _camera.usePhysicalProperties = _physical;
        // Last, so the field of view is set on the camera's own projection.
        _camera.fieldOfView = _fieldOfView;
        _cameraData.customRenderingSettings = _customFrameSettings;
        _cameraData.renderingPathCustomFrameSettings = _frameSettings;
        _cameraData.renderingPathCustomFrameSettingsOverrideMask = _frameSettingsMask;
    }

    /// <summary>
    /// The optics the camera uses while the rig holds it.
    /// </summary>
    public void Apply(RenderedLens lens)
    {
        // Sensor size and focal length are scaled by the same factor, so their ratio and the
        // vertical field of view stay put while depth of field changes. For example, at
        // SensorScale 2 a focal length of 50 becomes 100 on a sensor twice as tall, and the
        // framing is the same.
        _camera.sensorSize = new UnityEngine.Vector2(PhotoLens.SensorWidth, PhotoLens.SensorHeight) * lens.SensorScale;
        _camera.focalLength = lens.FocalLength * lens.SensorScale;
        _camera.aperture = lens.Aperture;
        _camera.focusDistance = lens.FocusDistance;

        // When DepthOfField is off, the override stays active but its focus mode is Off, so the
        // blur goes away without undoing SwitchOn.
        ModVolume.DepthOfField.focusMode.value = lens.DepthOfField
            ? UnityEngine.Rendering.HighDefinition.DepthOfFieldMode.UsePhysicalCamera
            : UnityEngine.Rendering.HighDefinition.DepthOfFieldMode.Off;
    }
}
