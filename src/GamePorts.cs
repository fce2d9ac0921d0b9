/*
 * Connects the mod's engine-neutral port interfaces to the running game: camera and lens, subject
 * picking and collision, HUD and input blocking, weather and season, post effects, session and
 * time. Values cross the boundary as System.Numerics vectors and quaternions and are copied
 * component by component into Unity types. The InputManager is found once and cached. The weather
 * system, session and storage are looked up on every call, and a missing one throws
 * InvalidOperationException. StepHiding and StepPrecipitation do deferred work, so they must be
 * called every frame.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using AskaPhotoMod.Core;
using Cinemachine;
using Fusion;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SandSailorStudio.Storage;
using SSSGame;
using SSSGame.InputContext;
using SSSGame.Network;
using SSSGame.Weather;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;
using Cursor = UnityEngine.Cursor;
using Vector2 = System.Numerics.Vector2;
using Vector3 = System.Numerics.Vector3;
using Quaternion = System.Numerics.Quaternion;

namespace AskaPhotoMod;

/// <summary>
/// One object implements all seven ports, so they share the cached InputManager, the lens rig, the
/// subject hider and the forced-weather and season backups.
/// </summary>
internal sealed class GamePorts : ICameraPort, ISubjectsPort, IInputPort, IWorldPort, ISessionInfoPort,
    ISaveGatePort, IEffectsPort
{
    /// <summary>
    /// While the Cinemachine brain is enabled it drives the camera transform, so a pose written
    /// through Pose may be replaced by it.
    /// </summary>
    public bool BrainEnabled
    {
        get => Brain().enabled;
        set => Brain().enabled = value;
    }

    public CameraPose Pose
    {
        get
        {
            var t = GameCamera().transform;
            var p = t.position;
            var r = t.rotation;
            // System.Numerics and Unity both store quaternions as x, y, z, w, so the components
            // map one to one.
            return new CameraPose(new Vector3(p.x, p.y, p.z), new Quaternion(r.x, r.y, r.z, r.w));
        }
        set => GameCamera().transform.SetPositionAndRotation(
            new UnityEngine.Vector3(value.Position.X, value.Position.Y, value.Position.Z),
            new UnityEngine.Quaternion(value.Rotation.X, value.Rotation.Y, value.Rotation.Z, value.Rotation.W));
    }

    public float FieldOfView => GameCamera().fieldOfView;

    private readonly PhysicalLensRig _lens = new();

    public bool PhysicalLens
    {
        get => _lens.IsOn;
        set
        {
            if (value) _lens.SwitchOn(GameCamera());
            else _lens.SwitchOff();
        }
    }

    public void SetLens(RenderedLens lens) => _lens.Apply(lens);

    /// <summary>
    /// Viewport coordinates follow Unity's convention, running from 0 to 1 with the origin at the
    /// bottom left. The result is the world point at the nearest picked distance along the camera
    /// ray, or null when nothing is hit.
    /// </summary>
    public Vector3? SurfaceAt(Vector2 viewportPoint)
    {
        var ray = GameCamera().ViewportPointToRay(new UnityEngine.Vector3(viewportPoint.X, viewportPoint.Y, 0));
        var distance = PickDistance(ray);
        if (distance is null) return null;
        var p = ray.GetPoint(distance.Value);
        return new Vector3(p.x, p.y, p.z);
    }

    /// <summary>
    /// Buffers reused on every pick. _hitSkinned is index-aligned with the raycast hits. _pickRoots
    /// deduplicates subjects, and _pickRootList keeps them in the order they were added. _baked is
    /// one mesh shared by every bake.
    /// </summary>
    private readonly HashSet<nint> _pickRoots = new();
    private readonly List<Transform> _pickRootList = new();
    private readonly List<Transform> _hitSkinned = new();
    private readonly List<Vector3> _pickVertices = new();
    private readonly List<int> _pickTriangles = new();
    private Mesh? _baked;
    /// <summary>
    /// A ray that starts inside a collider does not report it, so a tiny sphere at the ray origin
    /// catches subjects that enclose the camera.
    /// </summary>
    private const float InsideRadius = 0.01f;

    /// <summary>
    /// Colliders give only a coarse answer for animated subjects, so those are measured against
    /// their baked skinned meshes. Example: a wall hit at 10 and a character collider hit at 6
    /// whose mesh surface lies at 6.4 gives 6.4; a character collider hit at 12 is never tested.
    /// </summary>
    private float? PickDistance(UnityEngine.Ray ray)
    {
        var hits = UnityEngine.Physics.RaycastAll(ray, float.PositiveInfinity,
            UnityEngine.Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide);
        var staticNear = float.PositiveInfinity;
        _hitSkinned.Clear();
        foreach (var hit in hits)
        {
            var skin = SkinnedSubject(hit.collider);
            _hitSkinned.Add(skin);
            // Triggers are collected so they can find subjects, but only solid, non-subject
            // colliders set the static limit.
            if (skin == null && !hit.collider.isTrigger && hit.distance < staticNear)
                staticNear = hit.distance;
        }
        _pickRoots.Clear();
        _pickRootList.Clear();
        // Only subjects whose collider is hit no farther than the static limit can be closer than
        // it. The <= also keeps a subject hit at exactly that distance.
        for (var i = 0; i < hits.Length; i++)
            if (_hitSkinned[i] != null && hits[i].distance <= staticNear)
                AddPickRoot(_hitSkinned[i]);
        var insideHits = UnityEngine.Physics.OverlapSphere(ray.origin, InsideRadius,
            UnityEngine.Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide);
        foreach (var inside in insideHits)
            if (SkinnedSubject(inside) is { } root)
                AddPickRoot(root);
        var near = staticNear;
        foreach (var root in _pickRootList)
        {
            foreach (var skin in root.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (!skin.enabled) continue;
                // A bounds test is cheap compared with baking, and bounds that start at or beyond
                // the current nearest distance cannot give a closer mesh hit.
                if (!skin.bounds.IntersectRay(ray, out var boundsDist) || boundsDist >= near) continue;
                if (MeshDistance(skin, ray) is { } meshDist && meshDist < near) near = meshDist;
            }
        }
        // Positive infinity means no static collider and no mesh was hit.
        return float.IsPositiveInfinity(near) ? null : near;
    }

    /// <summary>
    /// Character wins over Creature. Dens are excluded. A subject counts only if it has a
    /// SkinnedMeshRenderer somewhere below it, inactive ones included, and the subject's own
    /// transform is returned, not the collider's.
    /// </summary>
    private static Transform? SkinnedSubject(UnityEngine.Collider collider)
    {
        UnityEngine.Component? subject = collider.GetComponentInParent<Character>();
        subject ??= collider.GetComponentInParent<Creature>();
        if (subject is not null && SubjectHider.IsDen(subject)) return null;
        return subject is not null && subject.GetComponentInChildren<SkinnedMeshRenderer>(true) is not null
            ? subject.transform
            : null;
    }

    private void AddPickRoot(UnityEngine.Transform root)
    {
        // Keyed on the native object pointer rather than on the managed wrapper reference.
        if (!_pickRoots.Add(root.Pointer)) return;
        _pickRootList.Add(root);
    }

    /// <summary>
    /// Bakes the renderer's current animated pose, moves its vertices into world space, and lets
    /// RayMesh.Nearest find the nearest triangle hit along the ray, or null.
    /// </summary>
    private float? MeshDistance(SkinnedMeshRenderer skin, UnityEngine.Ray ray)
    {
        _baked ??= new Mesh();
        // Baked without scale, since the local-to-world matrix below applies it.
        skin.BakeMesh(_baked, useScale: false);
        var toWorld = skin.transform.localToWorldMatrix;
        _pickVertices.Clear();
        foreach (var v in _baked.vertices)
        {
            var w = toWorld.MultiplyPoint3x4(v);
            _pickVertices.Add(new Vector3(w.x, w.y, w.z));
        }
        _pickTriangles.Clear();
        foreach (var t in _baked.triangles) _pickTriangles.Add(t);
        var o = ray.origin;
        var d = ray.direction;
        return RayMesh.Nearest(new Vector3(o.x, o.y, o.z), new Vector3(d.x, d.y, d.z),
            _pickVertices, _pickTriangles);
    }

    /// <summary>
    /// Bits 11 and 31 select two physics layers. 1 &lt;&lt; 31 makes the int negative, which is
    /// still a valid layer mask.
    /// </summary>
    internal const int CollisionMask = 1 << 11 | 1 << 31;

    /// <summary>
    /// Returns how far along from→to the camera sphere can travel before touching the collision
    /// layers, or null if the path is clear or has zero length. A sphere cast ignores colliders it
    /// already overlaps at its start, so an overlapping start falls back to a thin raycast.
    /// </summary>
    public float? CollisionDistance(Vector3 from, Vector3 to)
    {
        var o = new UnityEngine.Vector3(from.X, from.Y, from.Z);
        var delta = new UnityEngine.Vector3(to.X, to.Y, to.Z) - o;
        var length = delta.magnitude;
        if (length == 0) return null;
        var d = delta / length;
        const float r = FreeFlyCamera.SphereRadius;
        if (UnityEngine.Physics.CheckSphere(o, r, CollisionMask, QueryTriggerInteraction.Ignore))
        {
            return UnityEngine.Physics.Raycast(o, d, out var start, length, CollisionMask,
                QueryTriggerInteraction.Ignore)
                ? start.distance
                : null;
        }
        // The cast covers length − r and adds r to the result, so the sphere's front never passes
        // the target. Example: r 0.2 and a wall face 3 ahead: the centre stops at 2.8, and 3.0 is
        // returned.
        return UnityEngine.Physics.SphereCast(o, r, d, out var hit, length - r, CollisionMask,
            QueryTriggerInteraction.Ignore)
            ? hit.distance + r
            : null;
    }

    /// <summary>
    /// Throws when there is no local character, for example before one has spawned.
    /// </summary>
    public Vector3 CharacterPosition
    {
        get
        {
            var p = (AskaShared.Game.LocalPlayerTool.LocalCharacter
                ?? throw new InvalidOperationException("No local character")).transform.position;
            return new Vector3(p.x, p.y, p.z);
        }
    }

    public bool HudHidden
    {
        get => Manager().HideAllUI;
        set => Manager().HideAllUI = value;
    }

    /// <summary>
    /// Hiding state lives in SubjectHider, and StepHiding advances it each frame.
    /// </summary>
    private readonly SubjectHider _hider = new();
    public bool IsHidden(Subject subject) => _hider.IsHidden(subject);
    public void SetHidden(Subject subject, bool hidden) => _hider.SetHidden(subject, hidden);
    public void HideNew(Subject subject) => _hider.HideNew(subject);
    public void StepHiding() => _hider.Step();

    private const int PhotoContextPriority = 10000;
    /// <summary>
    /// Static, so every instance adds and removes the same Context object. The getter reports false
    /// until that context has first been created.
    /// </summary>
    private static Context? _photoContext;
    private InputManager? _inputManager;

    public bool GameInputBlocked
    {
        get => _photoContext is not null && Manager().HasContext(_photoContext);
        set
        {
            if (value) Manager().AddContext(PhotoContext());
            else Manager().RemoveContext(PhotoContext());
        }
    }

    /// <summary>
    /// True only when a local builder exists and its input is active. Setting the value with no
    /// local builder does nothing.
    /// </summary>
    public bool BuildAimFollowsCamera
    {
        get => LocalBuilder() is { _inputActive: true };
        set => LocalBuilder()?.PauseInput(!value);
    }

    private static PlayerBuilder? LocalBuilder()
    {
        var character = AskaShared.Game.LocalPlayerTool.LocalCharacter;
        if (character is null) return null;
        // Searches children, inactive ones included, before looking up the parent chain.
        return character.GetComponentInChildren<PlayerBuilder>(true)
            ?? character.GetComponentInParent<PlayerBuilder>();
    }

    public bool CursorFree
    {
        // Confined counts as free, because only Locked is excluded.
        get => Cursor.visible && Cursor.lockState != CursorLockMode.Locked;
        set
        {
            Cursor.lockState = value ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = value;
        }
    }

    /// <summary>
    /// Static, so code without an instance can read it. It is set through the explicit
    /// ISessionInfoPort property.
    /// </summary>
    internal static bool PhotoModeActive;

    public float TimeOfDay
    {
        get => Weather().TimeOfDay;
        set
        {
            // SetGameTime changes the clock, and MustUpdateWeather makes the system apply it on
            // the next frame.
            var ws = Weather();
            ws.SetGameTime(value);
            MustUpdateWeather(ws);
        }
    }

    private readonly FogAndExposure _fogAndExposure = new();

    public float Fog
    {
        get => _fogAndExposure.Fog;
        set => _fogAndExposure.SetFog(value, GameCamera());
    }

    public float Exposure
    {
        get => _fogAndExposure.Exposure;
        set => _fogAndExposure.SetExposure(value, GameCamera());
    }

    public bool InstantExposure
    {
        get => _fogAndExposure.InstantExposure;
        set => _fogAndExposure.InstantExposure = value;
    }

    /// <summary>
    /// Diagnostic text. It returns a message instead of throwing when no weather system exists.
    /// </summary>
    public string Clock()
    {
        var ws = WeatherSystem.Instance;
        return ws is null
            ? "no weather system"
            : $"time of day {ws.TimeOfDay:0.000} h, day of year {ws.dayOfYear}, " +
              $"Days Survived {ws.GetDaysPassed()}";
    }

    /// <summary>
    /// The game's own debug-weather fields are captured on the first force and written back when
    /// forcing ends.
    /// </summary>
    private WeatherOverride? _forcedWeather;
    private bool _debugEventBeforeForce;
    private ProgressingWeatherConditionConfig? _debugConfigBeforeForce;
    private float _debugProgressBeforeForce;
    private float _snowBaselineBeforeForce;
    private float _wetnessBaselineBeforeForce;

    public WeatherOverride? ForcedWeather
    {
        get => _forcedWeather;
        set
        {
            var ws = Weather();
            // On the first force, the debug fields are saved and the storm baselines are set to
            // the current snow and wetness, so the event starts from what is on screen. Later
            // calls replace the config only when the preset changes. Clear has no weather event, so
            // it gives a null config.
            if (value is { } forced)
            {
                // On the first force _forcedWeather is null, so presetChanged is true. Forcing the
                // same preset again only updates the progress value.
                var presetChanged = _forcedWeather?.Preset != forced.Preset;
                var config = presetChanged && forced.Preset is not WeatherPreset.Clear
                    ? WeatherEventConfig(forced.Preset)
                    : null;
                if (_forcedWeather is null)
                {
                    _debugEventBeforeForce = ws.debugWeatherEvent;
                    _debugConfigBeforeForce = ws.debugWeatherCondition;
                    _debugProgressBeforeForce = ws.weatherConditionProgressDebug;
                    _snowBaselineBeforeForce = ws.debugSnowBeforeStorm;
                    _wetnessBaselineBeforeForce = ws.debugWetnessBeforeStorm;
                    ws.debugSnowBeforeStorm = ws.Snow;
                    ws.debugWetnessBeforeStorm = ws.Wetness;
                }
                if (presetChanged)
                {
                    ws.debugWeatherCondition = config;
                    Plugin.Log.LogInfo($"Weather preset {forced.Preset} forced.");
                }
                ws.weatherConditionProgressDebug = forced.DebugProgress;
                ws.debugWeatherEvent = true;
            }
            else if (_forcedWeather is not null)
            {
                // Snow and wetness are restored from the baselines before those baselines are
                // overwritten below. Snow and wetness set while forced end up here.
                ws.Snow = ws.debugSnowBeforeStorm;
                ws.Wetness = ws.debugWetnessBeforeStorm;
                ws.debugWeatherEvent = _debugEventBeforeForce;
                ws.debugWeatherCondition = _debugConfigBeforeForce;
                ws.weatherConditionProgressDebug = _debugProgressBeforeForce;
                ws.debugSnowBeforeStorm = _snowBaselineBeforeForce;
                ws.debugWetnessBeforeStorm = _wetnessBaselineBeforeForce;
                Plugin.Log.LogInfo("Weather back on the game's forecast.");
            }
            _forcedWeather = value;
            // The refresh applies the new state, and the settle request lets precipitation catch
            // up a few frames later.
            ws.ForceRefresh();
            RequestPrecipitationSettle();
        }
    }

    /// <summary>
    /// -1 means no settle is pending. Otherwise it holds the frame count at which to settle.
    /// </summary>
    private int _settleFrame = -1;

    private void RequestPrecipitationSettle() => _settleFrame = Time.frameCount + SettleDelayFrames;

    /// <summary>
    /// Runs once per request, and the request is cleared before the checks. It acts only while the
    /// time scale is zero, advancing the rain and snow effects by 40 steps of 0.05 s, that is 2 s
    /// of simulation.
    /// </summary>
    public void StepPrecipitation()
    {
        if (_settleFrame < 0 || Time.frameCount < _settleFrame) return;
        _settleFrame = -1;
        var ws = WeatherSystem.Instance;
        if (Time.timeScale != 0 || ws is null) return;
        Settle(ws.vfxRainstorm);
        Settle(ws.vfxSnowstorm);
    }

    private const int SettleDelayFrames = 2;
    private const float SettleStepSeconds = 0.05f;
    private const uint SettleSteps = 40;

    private static void Settle(VisualEffect? vfx)
    {
        if (vfx is null || !vfx.isActiveAndEnabled) return;
        vfx.Simulate(SettleStepSeconds, SettleSteps);
    }

    /// <summary>
    /// A preset named X looks up the config named "WeatherEvent_X" among all loaded objects, and
    /// throws if there is none.
    /// </summary>
    private static ProgressingWeatherConditionConfig WeatherEventConfig(WeatherPreset preset)
    {
        var name = "WeatherEvent_" + preset;
        foreach (var config in Resources.FindObjectsOfTypeAll<ProgressingWeatherConditionConfig>())
            if (config.name == name) return config;
        throw new InvalidOperationException("No weather event config named " + name);
    }

    public float Snow
    {
        get => Weather().Snow;
        set
        {
            var ws = Weather();
            // While weather is forced, the value goes into the storm baseline, which the
            // ForcedWeather setter writes back to Snow when forcing ends.
            if (_forcedWeather is not null)
            {
                ws.debugSnowBeforeStorm = value;
                ws.ForceRefresh();
                return;
            }
            ws.Snow = value;
            MustUpdateWeather(ws);
        }
    }

    public float Wetness
    {
        get => Weather().Wetness;
        set
        {
            var ws = Weather();
            // As with snow, a value set while weather is forced goes into the storm baseline.
            if (_forcedWeather is not null)
            {
                ws.debugWetnessBeforeStorm = value;
                ws.ForceRefresh();
                return;
            }
            ws.Wetness = value;
            MustUpdateWeather(ws);
        }
    }

    private Season? _seasonPreset;
    private WeatherSystem.SuperSeason? _superSeasonBeforePreset;

    public Season? SeasonPreset
    {
        get => _seasonPreset;
        set
        {
            var ws = Weather();
            if (value is { } season)
            {
                // The original super season is saved only on the first preset, so switching
                // between presets still restores what the game had.
                if (_seasonPreset is null) _superSeasonBeforePreset = ws.CurrentSuperSeason;
                var superSeason = SuperSeasonFrom(ws, season);
                ws.CurrentSuperSeason = null;
                ws.CurrentSuperSeason = superSeason;
                if (_seasonPreset != season)
                    Plugin.Log.LogInfo(
                        $"Season preset {season}: super season built from base season '{superSeason.config?.name}'.");
            }
            else if (_seasonPreset is not null)
            {
                ws.CurrentSuperSeason = null;
                if (_superSeasonBeforePreset is not null)
                    ws.CurrentSuperSeason = _superSeasonBeforePreset;
                Plugin.Log.LogInfo($"Season preset off: super season " +
                    $"'{_superSeasonBeforePreset?.config?.name ?? "none"}' put back.");
                _superSeasonBeforePreset = null;
            }
            // Settling is requested only when the preset actually changes, not when the same one
            // is set again.
            if (_seasonPreset != value) RequestPrecipitationSettle();
            _seasonPreset = value;
            MustUpdateWeather(ws);
        }
    }

    public float? FoliageTint
    {
        get => SeasonTint.Override;
        set
        {
            var ws = Weather();
            // The tint override is static in SeasonTint, and the weather update makes it take
            // effect.
            SeasonTint.Override = value;
            MustUpdateWeather(ws);
        }
    }

    /// <summary>
    /// Requires exactly four base seasons and indexes them by the Season value, so Season values
    /// must match that order. The season runs from 0.01 day before now to one day after. Example:
    /// day 100 at 18 h gives today 100.75 and a duration of (100.74, 101.75).
    /// </summary>
    private static WeatherSystem.SuperSeason SuperSeasonFrom(WeatherSystem ws, Season season)
    {
        if (ws.seasons.Count != 4)
            throw new InvalidOperationException(
                $"WeatherSystem.seasons holds {ws.seasons.Count} base seasons, not 4");
        var backing = ws.seasons[(int)season];
        var today = ws.dayOfYear + ws.timeOfDay / 24f;
        return new WeatherSystem.SuperSeason
        {
            config = backing.config,
            customizationData = backing.customizationData,
            weatherEvents = NoWeatherEvents(),
            duration = new UnityEngine.Vector2(today - 0.01f, today + 1),
            transitionTimeStart = 0,
            transitionTimeEnd = 0,
            Initialized = false
        };
    }

    /// <summary>
    /// A one-entry event array with spawn chance 1, multipliers 1, no override config and a
    /// duration fixed at 0.1.
    /// </summary>
    private static Il2CppReferenceArray<WeatherSystem.Season.WeatherEvent> NoWeatherEvents() =>
        new WeatherSystem.Season.WeatherEvent[]
        {
            new()
            {
                SpawnChanceMultiplier = 1,
                DurationMultiplier = 1,
                overrideConfig = null,
                spawnChance = 1,
                durationLimits = new UnityEngine.Vector2(0.1f, 0.1f)
            }
        };

    /// <summary>
    /// Flags the weather system to recompute on the next frame.
    /// </summary>
    private static void MustUpdateWeather(WeatherSystem ws) => ws.MustUpdateNextFrame = 1;

    public bool IsSinglePlayer => SessionRole() == NetworkSession.Role.SinglePlayer;

    bool ISessionInfoPort.PhotoModeActive
    {
        get => PhotoModeActive;
        set
        {
            PhotoModeActive = value;
            // Entering photo mode drops any settle that is still pending.
            if (value) _settleFrame = -1;
        }
    }

    public bool SaveInProgress
    {
        get
        {
            var storage = UnityEngine.Object.FindObjectOfType<StorageManager>()
                ?? throw new InvalidOperationException("StorageManager not found");
            var saving = storage._savingTask;
            // A save counts as running only while a task exists and has not completed.
            return saving is not null && !saving.IsCompleted;
        }
    }

    /// <summary>
    /// Null means the effect is off. Any effect other than Vignette or FilmGrain reads lens
    /// distortion.
    /// </summary>
    public float? Get(LensEffect effect) => effect switch
    {
        LensEffect.Vignette => ModVolume.Vignette.active
            ? ModVolume.Vignette.intensity.value : null,
        LensEffect.FilmGrain => ModVolume.FilmGrain.active
            ? ModVolume.FilmGrain.intensity.value : null,
        _ => ModVolume.LensDistortion.active
            ? ModVolume.LensDistortion.intensity.value : null
    };

    /// <summary>
    /// Null deactivates the effect and leaves its last intensity in place. A value activates the
    /// effect and overrides its intensity.
    /// </summary>
    public void Set(LensEffect effect, float? value)
    {
        switch (effect)
        {
            case LensEffect.Vignette:
                ModVolume.Vignette.active = value is not null;
                if (value is { } vignette) ModVolume.Vignette.intensity.Override(vignette);
                break;
            case LensEffect.FilmGrain:
                ModVolume.FilmGrain.active = value is not null;
                if (value is { } grain) ModVolume.FilmGrain.intensity.Override(grain);
                break;
            default:
                ModVolume.LensDistortion.active = value is not null;
                if (value is { } distortion) ModVolume.LensDistortion.intensity.Override(distortion);
                break;
        }
    }

    public NetworkSession.Role SessionRole() => Session().Parameters.role;

    /// <summary>
    /// Searched with FindObjectOfType on every call. It is not cached.
    /// </summary>
    private static NetworkSession Session() =>
        UnityEngine.Object.FindObjectOfType<NetworkSession>()
        ?? throw new InvalidOperationException("NetworkSession not found");

    private static NetworkRunner Runner() =>
        Session().runner ?? throw new InvalidOperationException("NetworkSession.runner is null");

    public float TimeScale
    {
        get => Time.timeScale;
        set => Time.timeScale = value;
    }

    public bool SimulationPaused
    {
        get => (Runner()._simulation ?? throw new InvalidOperationException("NetworkRunner has no simulation")).IsPaused;
        // Pausing goes through the runner's single-player pause, and the getter reads the
        // simulation's paused flag.
        set => Runner().SinglePlayerPause(value);
    }

    public bool ClockFrozen
    {
        get => !Weather().TimeRunningEnabled;
        set => Weather().TimeRunningEnabled = !value;
    }

    private CinemachineBrain Brain() =>
        Manager().brain ?? throw new InvalidOperationException("InputManager.brain is null");

    private UnityEngine.Camera GameCamera() =>
        Manager().GetCamera() ?? throw new InvalidOperationException("InputManager.GetCamera() is null");

    private InputManager Manager()
    {
        // Unity's == also treats a destroyed object as null, so a destroyed manager is searched
        // for again.
        if (_inputManager == null)
            _inputManager = UnityEngine.Object.FindObjectOfType<InputManager>();
        return _inputManager ?? throw new InvalidOperationException("InputManager not found");
    }

    private static WeatherSystem Weather() =>
        WeatherSystem.Instance ?? throw new InvalidOperationException("WeatherSystem.Instance is null");

    /// <summary>
    /// Created once. HideAndDontSave keeps it out of the hierarchy and out of saving. It carries no
    /// input maps and sets dontChangeCamera.
    /// </summary>
    private static Context PhotoContext()
    {
        if (_photoContext != null) return _photoContext;
        _photoContext = ScriptableObject.CreateInstance<Context>();
        _photoContext.name = "PhotoModPhotoMode";
        _photoContext.hideFlags = HideFlags.HideAndDontSave;
        _photoContext.inputMaps = new Il2CppStructArray<InputManager.InputMaps>(0);
        _photoContext.priority = PhotoContextPriority;
        _photoContext.dontChangeCamera = true;
        _photoContext.additive = false;
        return _photoContext;
    }
}
