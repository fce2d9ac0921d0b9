// Plain stand-in for the game the plug-in runs in (its managers, weather, network session and storage), for
// running the plug-in outside the game. Not the game's code: a small world built when StreamingWorld loads,
// whose per-frame work is plain and whose methods that the plug-in patches are real, non-inlined methods.
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    /// <summary>
    /// This stub's brain has an empty body, so it never moves or blends the camera, unlike
    /// Cinemachine's brain, which each frame drives its camera from the live virtual camera.
    /// </summary>
    public sealed class CinemachineBrain : Behaviour { }
}

namespace Fusion
{
    public sealed class Simulation
    {
        public bool IsPaused { get; internal set; }
    }

    public sealed class NetworkRunner
    {
        public Simulation _simulation = new();
        public void SinglePlayerPause(bool paused) => _simulation.IsPaused = paused;
    }
}

namespace SandSailorStudio
{
    public static class GameManagers
    {
        public static bool TryGet<T>(out T manager) where T : UnityEngine.Object => (manager = UnityEngine.Object.FindObjectOfType<T>()!) != null;
    }
}

namespace SandSailorStudio.Storage
{
    /// <summary>A save runs for a few frames.</summary>
    public sealed class StorageManager : MonoBehaviour
    {
        public Il2CppSystem.Threading.Tasks.Task? _savingTask;
        internal int FramesLeft;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Il2CppSystem.Threading.Tasks.Task SaveCurrentSession()
        {
            Console.WriteLine("[Game] saving the session...");
            FramesLeft = 3;
            return _savingTask = new Il2CppSystem.Threading.Tasks.Task();
        }
    }
}

namespace SSSGame
{
    public class Character : MonoBehaviour
    {
        public Character() { }
        public Character(IntPtr pointer) : base(pointer) { }
    }

    public class Villager : Character
    {
        public Villager() { }
        public Villager(IntPtr pointer) : base(pointer) { }
    }

    public class Creature : MonoBehaviour
    {
        public Creature() { }
        public Creature(IntPtr pointer) : base(pointer) { }
    }

    public sealed class Den : Creature { }

    public sealed class PlayerBuilder : MonoBehaviour
    {
        public bool _inputActive = true;
        public void PauseInput(bool pause) => _inputActive = !pause;
    }

    public sealed class Player
    {
        public Character? playerCharacter;
    }

    public sealed class PlayerManager : MonoBehaviour
    {
        public readonly UnityEvent OnPlayerSpawned = new();
        public Player? LocalPlayer { get; internal set; }
    }

    [NativeFields("_villagers")]
    public sealed class PopulationManager : MonoBehaviour
    {
        internal Il2CppSystem.Collections.Generic.List<Villager> Villagers
        {
            get => ObjectField<Il2CppSystem.Collections.Generic.List<Villager>>("_villagers");
            set => SetObjectField("_villagers", value);
        }
    }

    [NativeFields("_activeCreatures")]
    public sealed class CreatureSpawner : MonoBehaviour
    {
        internal Il2CppSystem.Collections.Generic.List<Creature> Active
        {
            get => ObjectField<Il2CppSystem.Collections.Generic.List<Creature>>("_activeCreatures");
            set => SetObjectField("_activeCreatures", value);
        }
    }

    public sealed class InputManager : MonoBehaviour
    {
        public enum InputMaps { Player, Camera, Menu }

        public bool HideAllUI;
        public Cinemachine.CinemachineBrain? brain;
        internal Camera Camera = null!;
        internal readonly List<InputContext.Context> Contexts = new();

        public Camera GetCamera() => Camera;
        public bool HasContext(InputContext.Context context) => Contexts.Contains(context);

        public void AddContext(InputContext.Context context)
        {
            if (!Contexts.Contains(context)) Contexts.Add(context);
        }

        public void RemoveContext(InputContext.Context context) => Contexts.Remove(context);

        /// <summary>The game turns its camera by the mouse each frame, a tenth of a degree a unit.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TurnCamera()
        {
            var t = Camera.transform;
            t.rotation = Quaternion.Euler(0f, UnityEngine.InputSystem.Mouse.current!.delta.ReadValue().x * 0.1f, 0f) * t.rotation;
        }
    }

    public enum NotificationType { Notification }

    public enum StackingType { ItemSpecific }

    public static class NotificationMenu
    {
        public static void DisplayStacking(NotificationType type, StackingType stacking, ref string text, ref int id, ref float fade,
            Sprite? icon, Color textColor, Color backColor) => Console.WriteLine($"[Notification] {text}");
    }
}

namespace SSSGame.InputContext
{
    public sealed class Context : ScriptableObject
    {
        public Il2CppStructArray<InputManager.InputMaps> inputMaps = new(0);
        public int priority;
        public bool dontChangeCamera;
        public bool additive;
    }
}

namespace SSSGame.Network
{
    public sealed class NetworkSession : MonoBehaviour
    {
        public enum Role { SinglePlayer, Host, Client }

        public sealed class SessionParameters
        {
            public Role role;
        }

        public SessionParameters Parameters = new();
        public Fusion.NetworkRunner? runner = new();
    }
}

namespace SSSGame.Weather
{
    /// <summary>A weather event: the snow and wetness it brings at its peak, and what falls.</summary>
    public sealed class ProgressingWeatherConditionConfig : ScriptableObject
    {
        public float snow, wetness;
        public bool rain, snowfall;
    }

    public sealed class SeasonConfig : ScriptableObject { }

    public sealed class WeatherSystem : MonoBehaviour
    {
        public const float HoursPerSecond = 0.1f;

        public sealed class Season : Il2CppSystem.Object
        {
            public sealed class WeatherEvent : Il2CppSystem.Object
            {
                public float SpawnChanceMultiplier { get; set; }
                public float DurationMultiplier { get; set; }
                public ProgressingWeatherConditionConfig? overrideConfig { get; set; }
                public float spawnChance { get; set; }
                public Vector2 durationLimits { get; set; }
            }

            public SeasonConfig? config;
            public ScriptableObject? customizationData;
        }

        public sealed class SuperSeason : Il2CppSystem.Object
        {
            public SeasonConfig? config { get; set; }
            public ScriptableObject? customizationData { get; set; }
            public Il2CppReferenceArray<Season.WeatherEvent>? weatherEvents { get; set; }
            public Vector2 duration { get; set; }
            public float transitionTimeStart { get; set; }
            public float transitionTimeEnd { get; set; }
            public bool Initialized { get; set; }
        }

        public static WeatherSystem? Instance { get; internal set; }

        public float timeOfDay = 12f;
        public int dayOfYear = 100;
        internal int DaysPassed = 3;
        public bool TimeRunningEnabled = true;
        public int MustUpdateNextFrame;
        public bool debugWeatherEvent;
        public ProgressingWeatherConditionConfig? debugWeatherCondition;
        public float weatherConditionProgressDebug, debugSnowBeforeStorm, debugWetnessBeforeStorm;
        public float Snow { get; set; }
        public float Wetness { get; set; }
        public UnityEngine.VFX.VisualEffect? vfxRainstorm, vfxSnowstorm;
        public readonly Il2CppSystem.Collections.Generic.List<Season> seasons = new();
        public SuperSeason? CurrentSuperSeason { get; set; }

        public float TimeOfDay => timeOfDay;
        public int GetDaysPassed() => DaysPassed;

        /// <summary>Sets the clock; an earlier hour than now is the next day's.</summary>
        public void SetGameTime(float hours)
        {
            bool nextDay = hours < timeOfDay;
            timeOfDay = hours;
            if (nextDay) _OnNewDay();
        }

        /// <summary>Applies the weather at once: a forced event brings its snow and wetness by its progress; one with no config holds the baselines.</summary>
        public void ForceRefresh()
        {
            var e = debugWeatherEvent ? debugWeatherCondition : null;
            if (e != null)
            {
                float peak = 1f - Math.Abs(1f - 2f * weatherConditionProgressDebug);
                Snow = debugSnowBeforeStorm + (e.snow - debugSnowBeforeStorm) * peak;
                Wetness = debugWetnessBeforeStorm + (e.wetness - debugWetnessBeforeStorm) * peak;
            }
            else if (debugWeatherEvent) (Snow, Wetness) = (debugSnowBeforeStorm, debugWetnessBeforeStorm);
            vfxRainstorm!.enabled = e?.rain == true;
            vfxSnowstorm!.enabled = e?.snowfall == true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void _OnNewDay()
        {
            dayOfYear = dayOfYear % 365 + 1;
            DaysPassed++;
            Console.WriteLine($"[Game] a new day: day {dayOfYear} of the year, {DaysPassed} days survived");
        }

        /// <summary>The seasonal colour: 0 in winter to 1 in autumn.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void _UpdateSeason()
        {
            if (CurrentSuperSeason?.config is not { } season) return;
            CurrentSuperSeason.Initialized = true;
            Shader.SetGlobalFloat(Shader.PropertyToID("_Global_SeasonalChange"), new[] { "Winter", "Spring", "Summer", "Autumn" }.ToList().IndexOf(season.name) / 3f);
        }

        internal void Tick()
        {
            if (TimeRunningEnabled)
            {
                timeOfDay += Time.deltaTime * HoursPerSecond;
                if (timeOfDay >= 24f)
                {
                    timeOfDay -= 24f;
                    _OnNewDay();
                }
            }
            if (MustUpdateNextFrame > 0)
            {
                MustUpdateNextFrame = 0;
                ForceRefresh();
            }
            _UpdateSeason();
        }
    }
}
