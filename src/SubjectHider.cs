/*
 * Hides the player, villagers or creatures in Photo Mode by switching off every renderer under
 * each member and recording its previous enabled state for Show to restore. Hide turns off the
 * members it can find at once. Step then runs per frame: within fixed budgets it walks the game's
 * villager and creature lists for new members and rescans a few members so that renderers added
 * later are turned off too. HideNew restarts those sweeps. Members and renderers are tracked by
 * native pointer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AskaPhotoMod.Core;
using AskaShared.Game;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using SSSGame;
using UnityEngine;

namespace AskaPhotoMod;

/// <summary>
/// Turns a subject's renderers off for as long as the subject is hidden, and puts each back to
/// its own state when the subject is shown again.
/// </summary>
internal sealed partial class SubjectHider
{
    /// <summary>Members rescanned for new renderers per frame, across every group.</summary>
    private const int SubjectsPerFrame = 4;

    /// <summary>Entries of the game's lists walked per frame, across every group.</summary>
    private const int ListEntriesPerFrame = 32;

    /// <summary>
    /// Indexed by casting a Subject, so the order must stay player, villagers, creatures; Step
    /// sweeps lists only from index 1.
    /// </summary>
    private readonly Group[] _groups =
    {
        new("player"),
        new("villagers"),
        new("creatures"),
    };

    /// <summary>Renderers this hider has turned off and not put back.</summary>
    private readonly HashSet<IntPtr> _recorded = new();

    /// <summary>The list each member's renderers are gathered into.</summary>
    private readonly Il2CppSystem.Collections.Generic.List<Renderer> _found = new();

    /// <summary>The population manager holding the villager list.</summary>
    private PopulationManager? _population;

    /// <summary>The offset of the villager list within the population manager.</summary>
    private int _villagersOffset;

    /// <summary>The offset of the active creature list within a creature spawner.</summary>
    private int _activeCreaturesOffset;

    /// <summary>The creature spawners in the scene.</summary>
    private readonly List<CreatureSpawner> _spawners = new();

    /// <summary>List entries found to be dens rather than creatures.</summary>
    private readonly HashSet<IntPtr> _dens = new();

    private readonly Dictionary<IntPtr, (int, int)> _listLayouts = new();

    public bool IsHidden(Subject subject) => _groups[(int)subject].Hidden;

    /// <summary>
    /// Hides the subject's renderers now and keeps them hidden, or puts them back.
    /// </summary>
    public void SetHidden(Subject subject, bool hidden)
    {
        Group group = _groups[(int)subject];
        // Repeating the current state returns at once, so the lookup in Hide and the restore in
        // Show run only on a real change.
        if (hidden == group.Hidden)
        {
            return;
        }

        if (hidden)
        {
            Hide(subject, group);
        }
        else
        {
            Show(group);
        }
    }

    /// <summary>
    /// Keeps the subject hidden by starting the sweep over it again, so anything new of it is
    /// turned off too.
    /// </summary>
    public void HideNew(Subject subject)
    {
        Group group = _groups[(int)subject];
        if (!group.Hidden)
        {
            return;
        }

        // The player has no game list to walk, so only the member rescan restarts; the other
        // groups set List and Entry back to 0.
        if (subject == Subject.Player)
        {
            // A rescan already under way is left to finish rather than restarted from 0.
            if (group.Rescan < 0)
            {
                group.Rescan = 0;
            }
        }
        else if (group.List < 0)
        {
            group.List = 0;
            group.Entry = 0;
        }
    }

    public void Step()
    {
        // Villagers and creatures share 32 list entries per frame, in that order. Each Discover
        // call returns what is left, and once the budget reaches 0 the creatures wait for a later
        // frame.
        int listBudget = ListEntriesPerFrame;
        for (int i = 1; i < _groups.Length && listBudget > 0; i++)
        {
            listBudget = Discover((Subject)i, _groups[i], listBudget);
        }

        int rescanBudget = SubjectsPerFrame;
        foreach (Group group in _groups)
        {
            while (group.Rescan >= 0 && rescanBudget > 0)
            {
                // Reaching the end of the members sets Rescan to -1, which ends the sweep until
                // HideNew restarts it; any unused budget passes to the next group.
                if (group.Rescan >= group.Members.Count)
                {
                    group.Rescan = -1;
                    break;
                }

                Component member = group.Members[group.Rescan];
                group.Rescan++;
                rescanBudget--;
                // Members destroyed since they were added are skipped, but they still count
                // against the budget.
                if (member != null)
                {
                    TurnOff(group, member);
                }
            }

            // Once the budget is spent, later groups wait. Example: ten player members starting at
            // Rescan 0 take three frames, rescanning 4, 4 and 2 members, and only the third
            // frame's remaining 2 reach the next group.
            if (rescanBudget == 0)
            {
                return;
            }
        }
    }

    private void Hide(Subject subject, Group group)
    {
        group.Hidden = true;
        // FindLists runs before Find, so the lists and offsets are ready for later sweeps; dens
        // found among creatures are never added as members.
        FindLists(subject);

        foreach (Component found in Find(subject))
        {
            if (found != null && !IsDen(found))
            {
                AddMember(group, found);
            }
        }

        foreach (Component member in group.Members)
        {
            TurnOff(group, member);
        }

        Plugin.Log.LogInfo(
            $"Hid {group.Members.Count} {group.Name}: {group.Renderers.Count} renderers recorded and turned off.");
    }

    private void Show(Group group)
    {
        int restored = 0;
        int destroyed = 0;
        for (int i = 0; i < group.Renderers.Count; i++)
        {
            Renderer renderer = group.Renderers[i];
            // The pointer is removed from the shared set before the null check, so destroyed
            // renderers are released from it too.
            _recorded.Remove(renderer.Pointer);
            if (renderer == null)
            {
                destroyed++;
                continue;
            }

            // WasEnabled runs parallel to Renderers, so index i holds this renderer's state from
            // before it was turned off.
            renderer.enabled = group.WasEnabled[i];
            restored++;
        }

        group.Renderers.Clear();
        group.WasEnabled.Clear();
        group.Members.Clear();
        group.MemberPointers.Clear();
        // Setting Rescan and List to -1 stops both sweeps for this group.
        group.Rescan = -1;
        group.List = -1;
        group.Hidden = false;
        Plugin.Log.LogInfo(
            $"Showed {group.Name}: {restored} renderers put back, {destroyed} destroyed while hidden.");
    }

    /// <summary>
    /// Finds the game's lists the subject's members live in, and the offsets they are read at.
    /// </summary>
    private void FindLists(Subject subject)
    {
        if (subject == Subject.Villagers)
        {
            _population = UnityEngine.Object.FindObjectOfType<PopulationManager>();
            if (_population != null)
            {
                _villagersOffset = FieldOffset(_population.Pointer, "_villagers");
            }
        }
        else if (subject == Subject.Creatures)
        {
            _spawners.Clear();
            _dens.Clear();
            foreach (CreatureSpawner spawner in UnityEngine.Object.FindObjectsOfType<CreatureSpawner>(true))
            {
                _spawners.Add(spawner);
            }

            if (_spawners.Count > 0)
            {
                // The offset is read from the first spawner and used for every spawner; with no
                // spawners it keeps its previous value.
                _activeCreaturesOffset = FieldOffset(_spawners[0].Pointer, "_activeCreatures");
            }
        }
    }

    private static IEnumerable<Component> Find(Subject subject)
    {
        switch (subject)
        {
            case Subject.Player:
                return new Component[]
                {
                    LocalPlayerTool.LocalCharacter ?? throw new InvalidOperationException("No local character"),
                };
            case Subject.Villagers:
                // Passing true includes inactive objects, so members that are disabled at the
                // moment are hidden as well.
                return UnityEngine.Object.FindObjectsOfType<Villager>(true);
            default:
                return UnityEngine.Object.FindObjectsOfType<Creature>(true);
        }
    }

    /// <summary>
    /// Whether the instance is a den rather than a creature.
    /// </summary>
    internal static bool IsDen(Component component) =>
        component.TryCast<Den>() != null;

    /// <summary>
    /// Adds the component as a member, unless the group already has it.
    /// </summary>
    private static void AddMember(Group group, Component component)
    {
        if (group.MemberPointers.Add(component.Pointer))
        {
            group.Members.Add(component);
        }
    }

    /// <summary>
    /// Adds a list entry as a member, as a creature when the list may hold dens and as a villager
    /// otherwise; a den is remembered and passed over.
    /// </summary>
    private void AddListed(Group group, nint pointer, bool dens)
    {
        // A null entry, a known member or a remembered den returns before any wrapper is made.
        if (pointer == IntPtr.Zero || group.MemberPointers.Contains(pointer) || _dens.Contains(pointer))
        {
            return;
        }

        Component component;
        if (!dens)
        {
            component = new Villager(pointer);
        }
        else
        {
            component = new Creature(pointer);
        }

        // Because dens are remembered, each one is cast only once across repeated list walks.
        if (dens && IsDen(component))
        {
            _dens.Add(pointer);
            return;
        }

        AddMember(group, component);
    }

    /// <summary>
    /// Turns off every renderer under the member that this hider has not already recorded.
    /// </summary>
    private void TurnOff(Group group, Component member)
    {
        // Passing true also collects renderers on inactive children.
        member.GetComponentsInChildren<Renderer>(true, _found);
        (int length, nint array) = ListContents(_found.Pointer);
        for (int i = 0; i < length; i++)
        {
            nint pointer = Element(array, i);
            // Only a renderer not yet recorded is turned off, so the stored state is always the
            // one from before any hiding.
            if (_recorded.Add(pointer))
            {
                Renderer renderer = new Renderer(pointer);
                group.Renderers.Add(renderer);
                group.WasEnabled.Add(renderer.enabled);
                renderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Skips the four pointer-sized header words of an Il2Cpp array: on 64-bit, element 0 is at
    /// byte 32 and element 1 at byte 40.
    /// </summary>
    private static nint Element(nint array, int i) => Marshal.ReadIntPtr(array, (4 + i) * IntPtr.Size);

    /// <summary>
    /// An Il2Cpp field's offset, read through the runtime's own exports.
    /// </summary>
    private static int FieldOffset(nint instance, string name)
    {
        nint field = Il2CppInterop.Runtime.IL2CPP.GetIl2CppField(
            Il2CppInterop.Runtime.IL2CPP.il2cpp_object_get_class(instance), name);
        // A missing field throws here rather than returning an offset of 0.
        if (field == nint.Zero)
        {
            throw new InvalidOperationException("Il2Cpp object has no " + name + " field");
        }

        return (int)Il2CppInterop.Runtime.IL2CPP.il2cpp_field_get_offset(field);
    }

    private sealed class Group
    {
        internal readonly string Name;
        internal bool Hidden;
        /// <summary>
        /// Entry, List and Rescan are sweep positions; -1 in List or Rescan means that sweep is
        /// idle.
        /// </summary>
        internal int Entry;
        internal readonly System.Collections.Generic.List<Component> Members = new();
        internal readonly HashSet<nint> MemberPointers = new();
        internal readonly System.Collections.Generic.List<Renderer> Renderers = new();
        internal readonly System.Collections.Generic.List<bool> WasEnabled = new();
        internal int Rescan = -1;
        internal int List = -1;

        internal Group(string name)
        {
            Name = name;
        }
    }
}
