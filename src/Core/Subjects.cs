namespace AskaPhotoMod.Core;

/// <summary>
/// The composition selector's three subjects in their fixed order: Player, Villagers, Creatures.
/// </summary>
public static class Subjects
{
    /// <summary>
    /// The selector's fixed order is this array's order.
    /// </summary>
    public static readonly Subject[] All = [ Subject.Player, Subject.Villagers, Subject.Creatures ];
}
