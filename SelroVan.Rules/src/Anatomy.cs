using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules;

/// <summary>
/// What a living character <i>is made of</i> — the part and form flags that
/// decide which limbs, organs and type a body has.  A mobile carries them on its
/// prototype; a player has none, and their body is worked out from their race.
/// </summary>
public static class Anatomy
{
    /// <summary>The part flags of anything that has anatomy; none for the rest.</summary>
    public static PartFlags PartsOf(Character? who)
    {
        if (who is null) return PartFlags.None;
        // An NPC whose vnum has no catalog entry falls through to the race lookup, the same as a
        // player.
        return who.IsNpc && MobCatalog.TryGet(who.MobVnum, out var template) ? template.Parts : RaceOf(who).Parts;
    }

    /// <summary>The form flags of anything that has anatomy; none for the rest.</summary>
    public static FormFlags FormOf(Character? who)
    {
        if (who is null) return FormFlags.None;
        return who.IsNpc && MobCatalog.TryGet(who.MobVnum, out var template) ? template.Form : RaceOf(who).Form;
    }

    private static RaceInfo RaceOf(Character who)
    {
        // Player races are tried before the plain race table; a name in neither gives the default
        // RaceInfo, so empty part and form flags.
        return RaceTable.TryGetPlayerRace(who.RaceName, out _, out RaceInfo race)
            ? race
            : RaceTable.TryGet(who.RaceName, out var plain) ? plain : default;
    }
}
