using System;
using System.Runtime.InteropServices;
using AskaPhotoMod.Core;

namespace AskaPhotoMod;

/// <summary>
/// The walk over the game's own lists of villagers and creatures, read natively so that a walk costs no
/// managed wrappers per entry.
/// </summary>
internal sealed partial class SubjectHider
{
    /// <summary>
    /// Walks the group's lists from group.List and group.Entry, at most budget entries, adding each entry
    /// as a member. The villagers have the population manager's one list; the creatures one list per
    /// spawner, walked in turn. When the walk ends, every member is rescanned so anything new is turned
    /// off. Returns the budget left.
    /// </summary>
    private int Discover(Subject subject, Group group, int budget)
    {
        bool creatures = subject == Subject.Creatures;
        while (group.Hidden && group.List >= 0 && budget > 0)
        {
            nint owner = 0;
            if (creatures && group.List < _spawners.Count && _spawners[group.List] != null)
            {
                owner = _spawners[group.List].Pointer;
            }
            else if (!creatures && group.List == 0 && _population != null)
            {
                owner = _population.Pointer;
            }

            if (owner == 0 && (!creatures || group.List >= _spawners.Count))
            {
                group.List = -1;
                group.Rescan = 0;
                break;
            }

            nint list = owner == 0 ? 0 : Marshal.ReadIntPtr(owner, creatures ? _activeCreaturesOffset : _villagersOffset);
            (int length, nint items) = list == 0 ? (0, (nint)0) : ListContents(list);
            for (; group.Entry < length && budget > 0; group.Entry++, budget--)
            {
                AddListed(group, Element(items, group.Entry), creatures);
            }

            if (group.Entry >= length)
            {
                group.List++;
                group.Entry = 0;
            }
        }

        return budget;
    }

    /// <summary>
    /// A list's length and items array, read at its _size and _items fields; the offsets are cached per
    /// list class.
    /// </summary>
    private (int, nint) ListContents(nint list)
    {
        nint klass = Il2CppInterop.Runtime.IL2CPP.il2cpp_object_get_class(list);
        if (!_listLayouts.TryGetValue(klass, out (int Size, int Items) layout))
        {
            layout = (FieldOffset(list, "_size"), FieldOffset(list, "_items"));
            _listLayouts[klass] = layout;
        }

        return (Marshal.ReadInt32(list, layout.Size), Marshal.ReadIntPtr(list, layout.Items));
    }
}
