/*
 * Defines named groups whose members are skill names or other group names, and flattens a group
 * into its plain skill names. ResolveSkillNames starts a walk with empty result and visited sets.
 * ResolveInto then recurses through the members, using Find to decide whether each name is a group
 * to expand or a skill to keep. Any name that matches no group row is treated as a skill, so a
 * member meant as a group but spelt differently from its row ends up in the result as a skill.
 */
using System.Collections.Generic;

namespace SelroVan.Rules.Tables;

/// <summary>
/// This is a value type, which is why Find can return it as GroupInfo? and callers can test it
/// against null.
/// </summary>
public struct GroupInfo
{
    /// <summary>Group or race name as authored. Compared case-sensitively by callers.</summary>
    public string name;

    /// <summary>Direct members. Entries may themselves be group names.</summary>
    public string[] members;

    public GroupInfo(string name, string[] members)
    {
        this.name = name;
        this.members = members;
    }
}

public static class GroupTable
{
    /// <summary>Groups in source order.</summary>
    public static readonly GroupInfo[] All = new GroupInfo[]
    {
        new GroupInfo("rom basics", new[] { "recall", "riding" }),
        new GroupInfo("mage basics", new[] { "dagger" }),
        new GroupInfo("cleric basics", new[] { "mace" }),
        new GroupInfo("assassin basics", new[] { "dagger" }),
        new GroupInfo("warrior basics", new[] { "sword" }),
        new GroupInfo("mage default", new[] { "attack", "minor attack", "major attack", "major transportation", "enchantment", "illusion", "transportation", "dodge" }),
        new GroupInfo("cleric default", new[] { "benedictions", "major benedictions", "flail", "detection", "healing", "major healing", "protections", "major protection" }),
        new GroupInfo("assassin default", new[] { "mace", "sword", "backstab", "disarm", "dodge", "second attack", "trip", "hide", "peek", "pick lock", "sneak", "circle", "detect trap", "dual wield", "trap" }),
        new GroupInfo("warrior default", new[] { "weaponsmaster", "shield block", "bash", "disarm", "enhanced damage", "parry", "rescue", "third attack", "fourth attack", "mend" }),
        new GroupInfo("barbarian default", new[] { "weaponsmaster", "shield block", "bash", "disarm", "enhanced damage", "parry", "third attack", "dodge", "mend" }),
        new GroupInfo("knight default", new[] { "sword", "shield block", "kick", "disarm", "parry", "protections", "third attack", "dodge", "healing", "benedictions", "detection", "mend" }),
        new GroupInfo("ranger default", new[] { "sword", "bow", "shield block", "kick", "disarm", "parry", "third attack", "dodge", "healing", "elemental", "detection", "mend" }),
        new GroupInfo("warlock default", new[] { "sword", "parry", "second attack", "attack", "minor attack", "transportation", "healing", "kick", "protections", "major transportation" }),
        new GroupInfo("mill default", new[] { "minor attack", "attack", "illusion", "major illusion", "dagger", "transportation", "major transportation", "creation" }),
        new GroupInfo("necromancer default", new[] { "flail", "detection", "major detection", "healing", "major healing", "necromancy", "major necromancy", "protections", "transportation" }),
        new GroupInfo("bard default", new[] { "sword", "parry", "dodge", "healing", "protections", "transportation", "bard special", "major detection", "hunt", "stun", "circle", "dual wield", "hide", "sneak", "detect trap" }),
        new GroupInfo("druid default", new[] { "flail", "benedictions", "healing", "transportation", "elemental", "protections", "creation", "major elemental", "major healing" }),
        new GroupInfo("weaponsmaster", new[] { "axe", "bow", "dagger", "flail", "mace", "polearm", "spear", "sword", "whip" }),
        new GroupInfo("benedictions", new[] { "bless", "remove curse", "cure blindness", "cure disease", "cure poison" }),
        new GroupInfo("major benedictions", new[] { "calm", "frenzy", "holy word", "dispel evil", "ray of truth" }),
        new GroupInfo("attack", new[] { "fireball", "acid blast", "colour spray" }),
        new GroupInfo("minor attack", new[] { "magic missile", "chill touch", "lightning bolt", "shocking grasp" }),
        new GroupInfo("creation", new[] { "continual light", "create food", "create spring", "create water", "floating disc" }),
        new GroupInfo("detection", new[] { "detect evil", "detect good", "detect invisibility", "infravision", "detect magic", "detect poison", "know level", "identify" }),
        new GroupInfo("conjuration", new[] { "servant", "mount" }),
        new GroupInfo("major conjuration", new[] { "guardian", "decoy" }),
        new GroupInfo("major detection", new[] { "locate object", "detect hidden", "farsight" }),
        new GroupInfo("major attack", new[] { "acid breath", "fire breath", "frost breath", "gas breath", "lightning breath", "chain lightning" }),
        new GroupInfo("manipulation", new[] { "reflect" }),
        new GroupInfo("enchantment", new[] { "enchant armor", "enchant weapon", "fireproof", "recharge" }),
        new GroupInfo("healing", new[] { "cure light", "cure serious", "refresh" }),
        new GroupInfo("major healing", new[] { "cure critical", "heal", "mass healing" }),
        new GroupInfo("illusion", new[] { "invisibility", "ventriloquate", "giant strength", "slow" }),
        new GroupInfo("major illusion", new[] { "web", "mass invisibility", "charm person", "sleep", "haste" }),
        new GroupInfo("bard special", new[] { "charm person", "sleep", "blindness" }),
        new GroupInfo("necromancy", new[] { "burning hands", "blindness", "curse", "energy drain", "plague", "poison", "slow", "weaken", "cause light", "cause serious", "flamestrike" }),
        new GroupInfo("major necromancy", new[] { "calm", "cause critical", "harm", "animate dead", "demonfire", "control weather", "dispel good" }),
        new GroupInfo("protections", new[] { "armor", "cancellation", "fireproof", "protection evil", "protection good" }),
        new GroupInfo("major protection", new[] { "dispel magic", "sanctuary", "shield" }),
        new GroupInfo("major holy power", new[] { "smite", "prism" }),
        new GroupInfo("transportation", new[] { "fly", "pass door", "teleport" }),
        new GroupInfo("major transportation", new[] { "gate", "nexus", "portal", "word of recall", "summon" }),
        new GroupInfo("elemental", new[] { "call lightning", "control weather", "faerie fire", "faerie fog", "lightning bolt", "earthquake", "heat metal", "flamestrike", "stone skin" }),
        new GroupInfo("major elemental", new[] { "entangle", "firestorm", "tremor" }),
    };

    /// <summary>Group lookup by name. Case-sensitive, matching source behaviour.</summary>
    public static GroupInfo? Find(string name)
    {
        // This is a linear scan on every call that returns the first row whose name matches
        // exactly, and the nullable return lets a miss be told apart from a real group.
        foreach (GroupInfo group in All)
            if (group.name == name)
                return group;
        return null;
    }

    /// <summary>
    /// Resolve a group to its plain skill names, expanding nested groups depth-first.
    /// Cycles are broken; duplicates are collapsed.
    /// </summary>
    public static HashSet<string> ResolveSkillNames(string groupName)
    {
        // For example, "cleric basics" yields {"mace"} and "healing" yields {"cure light", "cure
        // serious", "refresh"}. A name that is no group, such as "sword", yields {"sword"}, and
        // null or empty yields an empty set.
        HashSet<string> result = new HashSet<string>();
        // This set is shared across the whole walk, so each name, group or skill, is handled at
        // most once. That both stops cycles and keeps a group reached by two paths from being
        // expanded twice.
        HashSet<string> visited = new HashSet<string>();
        ResolveInto(groupName, result, visited);
        return result;
    }

    private static void ResolveInto(string groupName, HashSet<string> result,
        HashSet<string> visited)
    {
        // HashSet.Add returns false for a name already seen, which ends this branch. Marking
        // happens before the group check, so a skill met again is skipped too, although the result
        // set would absorb it anyway.
        if (string.IsNullOrEmpty(groupName) || !visited.Add(groupName))
            return;

        // Each step repeats Find's linear scan, so resolving costs roughly the number of distinct
        // names reached times the number of groups.
        GroupInfo? group = Find(groupName);
        if (group == null)
        {
            // No row has this name, so it is kept as a skill. For example, within "warrior
            // default", "bash" lands here while "weaponsmaster" is expanded into its nine weapon
            // skills.
            result.Add(groupName);
            return;
        }

        // Members are visited in array order and each is fully expanded before the next, which
        // gives the depth-first order. A skill listed in two groups, such as "lightning bolt" in
        // both "minor attack" and "elemental", is stored once.
        foreach (string member in group.Value.members)
            ResolveInto(member, result, visited);
    }
}
