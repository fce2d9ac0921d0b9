// Plain stand-in for the game's world scene, for running the plug-in outside the game: the host's side of
// the stand-in (not the game's code). It builds a small world, runs the game's per-frame work and prints
// what a renderer would be given.
using System.Text;
using SandSailorStudio.Storage;
using SSSGame;
using SSSGame.Network;
using SSSGame.Weather;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using FormattableString = System.FormattableString;

namespace AskaStandIn
{
    public static class Game
    {

        /// <summary>A third villager arrives after this much running game time.</summary>
        public const float ArrivalSeconds = 5f;

        private static float _settled;

        public static void LoadStreamingWorld() => World.LoadScene("StreamingWorld", Build);

        private static T Make<T>(string name, Vector3 position, Transform? parent = null) where T : Component, new()
        {
            var g = new GameObject(name);
            if (parent != null) g.transform.SetParent(parent, false);
            g.transform.localPosition = position;
            return g.AddComponent<T>();
        }

        private static void Box(Component on, int layer, Vector3 size, bool trigger = false)
        {
            on.gameObject.layer = layer;
            var box = on.gameObject.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
        }

        /// <summary>A body: a skinned box of the given size, centred at half its height, and a box collider.</summary>
        private static T Body<T>(string name, Vector3 at, Vector3 size, int layer, bool skinned = true) where T : Component, new()
        {
            var root = Make<T>(name, at);
            Renderer body = skinned ? Make<SkinnedMeshRenderer>("Body", new Vector3(0f, size.y / 2f, 0f), root.transform)
                : Make<Renderer>("Body", new Vector3(0f, size.y / 2f, 0f), root.transform);
            body.Size = size;
            Box(body, layer, size);
            return root;
        }

        private static void Build()
        {
            Box(Make<Transform>("Ground", new Vector3(0f, -0.5f, 0f)), 11, new Vector3(1000f, 1f, 1000f));
            Box(Make<Transform>("Wall", new Vector3(0f, 3f, 20f)), 11, new Vector3(20f, 6f, 1f));

            var input = Make<InputManager>("InputManager", Vector3.zero);
            input.Camera = Make<Camera>("Main Camera", new Vector3(0f, 2f, -6f));
            var data = input.Camera.gameObject.AddComponent<HDAdditionalCameraData>();
            data.antialiasing = HDAdditionalCameraData.AntialiasingMode.SubpixelMorphologicalAntiAliasing;
            (data.allowDynamicResolution, data.allowDeepLearningSuperSampling) = (true, true);
            input.brain = input.Camera.gameObject.AddComponent<Cinemachine.CinemachineBrain>();

            var fog = new VolumeProfile { name = "Sky and Fog" };
            var gameFog = fog.Add<Fog>();
            gameFog.enabled.Override(true);
            gameFog.meanFreePath.Override(400f);
            var volume = Make<Volume>("Sky and Fog Volume", Vector3.zero);
            (volume.isGlobal, volume.weight, volume.sharedProfile) = (true, 1f, fog);

            Make<PlayerManager>("PlayerManager", Vector3.zero);
            var population = Make<PopulationManager>("PopulationManager", Vector3.zero);
            population.Villagers = new Il2CppSystem.Collections.Generic.List<Villager>();
            AddVillager(new Vector3(2f, 0f, 6f));
            AddVillager(new Vector3(-2f, 0f, 8f));
            var spawner = Make<CreatureSpawner>("CreatureSpawner", Vector3.zero);
            spawner.Active = new Il2CppSystem.Collections.Generic.List<Creature>();
            spawner.Active.Add(Body<Creature>("Boar", new Vector3(6f, 0f, 12f), new Vector3(0.6f, 0.8f, 1.2f), 12));
            spawner.Active.Add(Body<Den>("Den", new Vector3(0f, 0f, 16f), new Vector3(3f, 2f, 3f), 12, skinned: false));
            spawner.Active.Add(Body<Creature>("Wolf", new Vector3(-6f, 0f, 12f), new Vector3(0.5f, 0.8f, 1.2f), 12));

            var weather = Make<WeatherSystem>("WeatherSystem", Vector3.zero);
            WeatherSystem.Instance = weather;
            weather.vfxRainstorm = Make<UnityEngine.VFX.VisualEffect>("Rainstorm", Vector3.zero, weather.transform);
            weather.vfxSnowstorm = Make<UnityEngine.VFX.VisualEffect>("Snowstorm", Vector3.zero, weather.transform);
            foreach (var name in new[] { "Winter", "Spring", "Summer", "Autumn" })
                weather.seasons.Add(new WeatherSystem.Season { config = new SeasonConfig { name = name }, customizationData = new SeasonConfig { name = name + " colours" } });
            weather.CurrentSuperSeason = new WeatherSystem.SuperSeason { config = weather.seasons[1].config, duration = new Vector2(80f, 172f) };
            (float snow, float wet, bool rain, bool fall)[] events =
                { (0f, 0.1f, false, false), (0f, 0.2f, false, false), (0f, 0.3f, false, false), (0f, 0.4f, false, false), (0f, 1f, true, false), (0f, 1f, true, false), (1f, 0f, false, true) };
            string[] presets = { "Overcast", "SpringClouds", "AutumnClouds", "Fog", "HeavyRain", "SkollThunderstorm", "Blizzard" };
            for (int i = 0; i < presets.Length; i++)
                new ProgressingWeatherConditionConfig { name = "WeatherEvent_" + presets[i], snow = events[i].snow, wetness = events[i].wet, rain = events[i].rain, snowfall = events[i].fall };
            weather.ForceRefresh();

            Make<NetworkSession>("NetworkSession", Vector3.zero);
            Make<StorageManager>("StorageManager", Vector3.zero);
            _settled = 0f;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            Engine.GameFrame = GameFrame;
        }

        private static void AddVillager(Vector3 at)
        {
            var villager = Body<Villager>("Villager " + (Object.FindObjectsOfType<Villager>(true).Length + 1), at, new Vector3(0.6f, 1.8f, 0.4f), 10);
            Make<Renderer>("Torch", new Vector3(0.4f, 1.2f, 0f), villager.transform).enabled = false;
            Object.FindObjectOfType<PopulationManager>()!.Villagers.Add(villager);
        }

        /// <summary>Spawns the local player and tells PlayerManager.OnPlayerSpawned.</summary>
        public static void SpawnLocalPlayer()
        {
            var character = Body<Character>("Player", Vector3.zero, new Vector3(0.6f, 1.8f, 0.4f), 9);
            Make<PlayerBuilder>("Builder", Vector3.zero, character.transform);
            var players = Object.FindObjectOfType<PlayerManager>()!;
            players.LocalPlayer = new Player { playerCharacter = character };
            players.OnPlayerSpawned.Invoke();
        }

        /// <summary>The game starts a save, as its autosave does.</summary>
        public static void Save() => Object.FindObjectOfType<StorageManager>()!.SaveCurrentSession();

        private static void GameFrame()
        {
            var input = Object.FindObjectOfType<InputManager>()!;
            input.TurnCamera();
            var player = Object.FindObjectOfType<PlayerManager>()?.LocalPlayer?.playerCharacter;
            if (input.brain != null && input.brain.enabled && player != null)
                input.Camera.transform.position = player.transform.position + input.Camera.transform.rotation * new Vector3(0f, 2f, -6f);
            WeatherSystem.Instance!.Tick();
            var storage = Object.FindObjectOfType<StorageManager>()!;
            if (storage._savingTask is { IsCompleted: false } && --storage.FramesLeft == 0)
            {
                storage._savingTask.IsCompleted = true;
                Console.WriteLine("[Game] session saved");
            }
            if (!Object.FindObjectOfType<NetworkSession>()!.runner!._simulation.IsPaused && _settled < ArrivalSeconds
                && (_settled += Time.deltaTime) >= ArrivalSeconds)
            {
                AddVillager(new Vector3(4f, 0f, 10f));
                Console.WriteLine("[Game] a new villager arrived");
            }
        }

        private static string F(FormattableString s) => FormattableString.Invariant(s);

        private static string Enabled<T>(Func<T, bool>? which = null) where T : Component
        {
            var renderers = Object.FindObjectsOfType<T>(true).Where(which ?? (_ => true)).SelectMany(s => s.GetComponentsInChildren<Renderer>(true)).ToList();
            return F($"{renderers.Count(r => r.enabled)} of {renderers.Count}");
        }

        /// <summary>What a renderer would be given this frame.</summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            var input = Object.FindObjectOfType<InputManager>()!;
            var c = input.GetCamera();
            var t = c.transform;
            Vector3 f = t.rotation * Vector3.forward, u = t.rotation * Vector3.up;
            float yaw = MathF.Atan2(f.x, f.z) * 180f / MathF.PI, pitch = -MathF.Asin(Math.Clamp(f.y, -1f, 1f)) * 180f / MathF.PI;
            var level = new Vector3(f.z, 0f, -f.x).normalized;
            float roll = MathF.Atan2(-(level.x * u.x + level.z * u.z), u.y) * 180f / MathF.PI;
            text.AppendLine(F($"camera: at {t.position}, yaw {yaw:0.#}, pitch {pitch:0.#} (down +), roll {roll:0.#}; brain {(input.brain!.enabled ? "on" : "off")}"));
            text.AppendLine(F($"optics: field of view {c.fieldOfView:0.##}, physical {(c.usePhysicalProperties ? "on" : "off")}, sensor {c.sensorSize} mm, gate fit {c.gateFit}, focal length {c.focalLength:0.##} mm, aperture f/{c.aperture:0.##}, focus {c.focusDistance:0.##} m"));
            var d = c.GetComponent<HDAdditionalCameraData>()!;
            text.AppendLine($"camera data: anti-aliasing {d.antialiasing}, dynamic resolution {d.allowDynamicResolution}, DLSS {d.allowDeepLearningSuperSampling}, FSR2 {d.allowFidelityFX2SuperResolution}, custom frame settings {d.customRenderingSettings} (depth of field {d.renderingPathCustomFrameSettings.IsEnabled(FrameSettingsField.DepthOfField)}, overridden {d.renderingPathCustomFrameSettingsOverrideMask.mask[(uint)FrameSettingsField.DepthOfField]})");
            foreach (var v in Object.FindObjectsOfType<Volume>(true).OrderBy(v => v.priority))
                foreach (var vc in v.sharedProfile.components.Where(vc => vc.active))
                {
                    var set = vc.Parameters().Where(p => p.Parameter.overrideState).Select(p => F($"{p.Name}={p.Parameter.Boxed}"));
                    text.AppendLine(F($"volume {v.gameObject.name} (priority {v.priority}): {vc.GetType().Name} {string.Join(", ", set)}"));
                }
            text.AppendLine("shader globals: " + string.Join(", ", Shader.Globals.Select(g => F($"{g.Key}={g.Value:0.###}"))));
            var network = Object.FindObjectOfType<NetworkSession>()!;
            text.AppendLine(F($"time scale {Time.timeScale}, simulation {(network.runner!._simulation.IsPaused ? "paused" : "running")}, role {network.Parameters.role}"));
            var w = WeatherSystem.Instance!;
            text.AppendLine(F($"clock {(int)w.timeOfDay:00}:{(int)(w.timeOfDay % 1f * 60f):00} ({(w.TimeRunningEnabled ? "running" : "frozen")}), day {w.dayOfYear} of the year, {w.GetDaysPassed()} days survived"));
            string weather = w.debugWeatherEvent ? F($"forced {w.debugWeatherCondition?.name ?? "clear sky"} at progress {w.weatherConditionProgressDebug:0.###}") : "the forecast";
            text.AppendLine(F($"weather: {weather}; snow {w.Snow:0.##}, wetness {w.Wetness:0.##}; rain {Vfx(w.vfxRainstorm!)}, snowfall {Vfx(w.vfxSnowstorm!)}"));
            text.AppendLine($"season: {w.CurrentSuperSeason?.config?.name ?? "none"}");
            text.AppendLine($"HUD {(input.HideAllUI ? "hidden" : "shown")}; input contexts: {string.Join(", ", input.Contexts.Select(x => x.name + " " + x.priority))}; cursor {(Cursor.visible ? "visible" : "hidden")}, {Cursor.lockState}");
            text.AppendLine($"renderers enabled: player {Enabled<Character>(c => c is not Villager)}, villagers {Enabled<Villager>()}, creatures {Enabled<Creature>()}");
            return text.ToString();
        }

        private static string Vfx(UnityEngine.VFX.VisualEffect vfx) => vfx.enabled ? F($"on ({vfx.Simulated:0.#} s simulated)") : "off";
    }
}
