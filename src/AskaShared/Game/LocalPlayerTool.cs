using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Il2CppInterop.Runtime;
using SSSGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace AskaShared.Game;

/// <summary>
/// Attaches components to the character the local player plays in StreamingWorld.
///
/// It hooks PlayerManager.OnPlayerSpawned rather than polling the scene, and takes the local character from
/// PlayerManager.LocalPlayer when the event fires.
/// </summary>
public static class LocalPlayerTool {
    private const string WorldScene = "StreamingWorld";

    private static readonly List<Registration> Registrations = new();
    private static readonly HashSet<int> SubscribedManagers = new();
    private static bool _failureLogged;

    /// <summary>
    /// The local character, captured from PlayerManager.LocalPlayer when OnPlayerSpawned fires - the same
    /// capture that attaches every registration's object. Null before a player has spawned.
    /// </summary>
    public static Character? LocalCharacter { get; private set; }

    /// <summary>
    /// Attaches the registered components to the local character as a child GameObject.
    ///
    /// objectName is the child's name, and the attach is idempotent on it: a second OnPlayerSpawned finds it
    /// and returns without adding components again. Each mod owns a distinct name: two mods registering under
    /// the same name would make the second one's components never attach.
    /// </summary>
    public static void Register(ManualLogSource log, string objectName, Vector3 localPosition, params Type[] components) {
        if (log == null) throw new ArgumentNullException(nameof(log));
        if (string.IsNullOrEmpty(objectName)) throw new ArgumentException("objectName is required and must be unique to this mod.", nameof(objectName));

        // Only the first registration hooks sceneLoaded, so the handler runs once per load however
        // many mods register.
        if (Registrations.Count == 0)
            SceneManager.sceneLoaded += DelegateSupport.ConvertDelegate<UnityAction<Scene, LoadSceneMode>>(new Action<Scene, LoadSceneMode>(OnSceneLoaded));

        Registrations.Add(new Registration {
            Log = log,
            ObjectName = objectName,
            LocalPosition = localPosition,
            Components = components ?? Array.Empty<Type>()
        });
    }

    // Subscribes once per PlayerManager instance.
    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        try {
            // Registrations is never emptied and the hook is only added by Register, so
            // Registrations[0] exists here.
            if (!SandSailorStudio.GameManagers.TryGet<PlayerManager>(out var manager) || manager == null) {
                if (scene.name == WorldScene) // not every loaded scene owns one
                    Registrations[0].Log.LogError($"No PlayerManager when the world scene '{WorldScene}' loaded; the player tools {ObjectNames()} will not attach in this world.");
                return;
            }

            // Instance IDs are never removed. A manager seen on an earlier load gets no second
            // listener, which would otherwise attach and log twice per spawn.
            if (!SubscribedManagers.Add(manager.GetInstanceID())) return;

            manager.OnPlayerSpawned.AddListener(DelegateSupport.ConvertDelegate<UnityAction>(new Action(() => OnPlayerSpawned(manager))));
        }
        catch (Exception ex) {
            LogFailureOnce(Registrations[0].Log, $"subscribing to the player spawn event threw - the player tools {ObjectNames()} may not attach", ex);
        }
    }

    private static void OnPlayerSpawned(PlayerManager manager) {
        Character character;
        try {
            character = manager.LocalPlayer?.playerCharacter;
            // Throwing here sends a missing character down the same logged path as a failed read.
            if (character == null) throw new InvalidOperationException("PlayerManager.OnPlayerSpawned fired with no local player character.");
            // This is set before attaching, so it updates even when every attach fails.
            LocalCharacter = character;
        }
        catch (Exception ex) {
            LogFailureOnce(Registrations[0].Log, $"reading the local character threw - the player tools {ObjectNames()} did not attach", ex);
            return;
        }

        // Each registration has its own try, so one mod's failure does not stop the others.
        foreach (var registration in Registrations) {
            try {
                Attach(character, registration);
            }
            catch (Exception ex) {
                LogFailureOnce(registration.Log, $"{registration.ObjectName}: attaching to the local player threw - it will do nothing in this world", ex);
            }
        }
    }

    private static void Attach(Character character, Registration registration) {
        var transform = character.gameObject.transform;
        // Only direct children are searched by name. This is what makes a repeated spawn a no-op.
        if (transform.Find(registration.ObjectName) != null) return;

        var child = new GameObject(registration.ObjectName);
        // Passing false keeps local coordinates, so localPosition is relative to the character.
        child.transform.SetParent(transform, false);
        child.transform.localPosition = registration.LocalPosition;
        foreach (var type in registration.Components) child.AddComponent(Il2CppType.From(type));

        registration.Log.LogInfo($"{registration.ObjectName} attached to local player '{character.gameObject.name}'.");
    }

    /// <summary>
    /// One failure line per session, not per event.
    /// </summary>
    private static void LogFailureOnce(ManualLogSource log, string message, Exception ex) {
        // A single flag is shared by every registration and failure kind. After the first error,
        // later ones from any mod go unlogged.
        if (_failureLogged) return;
        _failureLogged = true;
        log.LogError($"{message}; reported once per session: {ex}");
    }

    private static string ObjectNames() {
        var names = new string[Registrations.Count];
        for (var i = 0; i < names.Length; i++) names[i] = $"'{Registrations[i].ObjectName}'";
        return string.Join(", ", names);
    }

    private sealed class Registration {
        public ManualLogSource Log = null!;
        public string ObjectName = null!;
        public Vector3 LocalPosition;
        public Type[] Components = null!;
    }
}
