/*
 * Maps skill names to a level number for each of twelve classes and answers lookups by class name
 * and skill name. Classes fixes the column order, and each row in Levels holds one entry per class
 * in that order, where UnavailableLevel or more means the class cannot have the skill. TryGetLevel
 * lowercases the skill name to find its row, calls IndexOf to turn the class name into a column,
 * and succeeds only for an entry below UnavailableLevel. IsKnownSkill and Names report row
 * membership without regard to class, so a skill can be known yet open to no class. Both tables
 * are static and built when the type is first used.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Tables;

public static class ClassSkillLevels
{
    /// <summary>
    /// Sentinel entry meaning the class cannot have the skill. TryGetLevel treats any entry at or
    /// above it as unavailable, so the 101 in the Barbarian column of infravision also reads as
    /// unavailable. Rows made entirely of it, such as general purpose and high explosive, still
    /// count as known skills to IsKnownSkill and Names.
    /// </summary>
    public const int UnavailableLevel = 100;

    /// <summary>
    /// Column order for every row in Levels: position i here is the class whose level sits at
    /// position i of each row, so reordering, inserting or removing a name shifts every lookup
    /// unless all rows change with it. IndexOf compares against these names ignoring case.
    /// </summary>
    public static readonly string[] Classes = { "Mage", "Cleric", "Assassin", "Warrior", "Barbarian", "Knight", "Ranger", "Warlock", "Illusionist", "Necromancer", "Bard", "Druid" };

    /// <summary>
    /// Keyed by lowercase skill name under the dictionary's default case-sensitive comparer, so
    /// lookups succeed only because callers lowercase the query with ToLowerInvariant; a key stored
    /// with any uppercase letter could never be found. Each row must hold at least as many entries
    /// as Classes, since TryGetLevel reads row[index] directly. The collection initializer calls
    /// Add for each entry, so a repeated key throws while the type initializes and every later use
    /// of the class fails.
    /// </summary>
    private static readonly Dictionary<string, int[]> Levels = new Dictionary<string, int[]>
    {
        { "acid blast", new[] { 28, UnavailableLevel, 35, 32, UnavailableLevel, UnavailableLevel, UnavailableLevel, 28, 28, 28, 35, UnavailableLevel } },
        { "animate dead", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 20, UnavailableLevel, UnavailableLevel } },
        { "armor", new[] { 9, 5, 12, 14, UnavailableLevel, 9, 9, 9, 9, 9, 12, 6 } },
        { "web", new[] { 50, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 50, 46, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "entangle", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 30 } },
        { "bless", new[] { 6, 2, 7, 10, UnavailableLevel, 4, 4, 6, 6, 3, 3, 2 } },
        { "blindness", new[] { 15, 20, 22, 28, UnavailableLevel, 20, 20, 15, 14, 10, 18, 20 } },
        { "burning hands", new[] { 7, 10, 7, 13, UnavailableLevel, 12, 12, 7, 7, 10, 9, 10 } },
        { "call lightning", new[] { 21, 18, 26, 22, UnavailableLevel, 19, 19, 21, 21, 16, 24, 14 } },
        { "cancellation", new[] { 18, 20, 31, 34, UnavailableLevel, 21, 22, 18, 18, 20, 26, 20 } },
        { "calm", new[] { 40, 20, 45, 46, UnavailableLevel, 24, 29, 40, 40, 29, 32, 22 } },
        { "cause critical", new[] { 18, 14, 24, 22, UnavailableLevel, 16, 16, 18, 18, 12, 22, 15 } },
        { "cause light", new[] { 5, 2, 12, 10, UnavailableLevel, 4, 4, 5, 5, 1, 9, 2 } },
        { "cause serious", new[] { 9, 7, 15, 17, UnavailableLevel, 11, 11, 12, 12, 6, 13, 15 } },
        { "chain lightning", new[] { 33, 50, 39, 45, UnavailableLevel, 50, 50, 33, 33, 50, 50, 50 } },
        { "change sex", new[] { 18, 14, 24, 22, UnavailableLevel, 16, 16, 18, 18, 12, 22, 15 } },
        { "charm person", new[] { 26, 32, 39, 49, UnavailableLevel, 32, 32, 26, 20, 32, 26, 32 } },
        { "chill touch", new[] { 4, 7, 9, 11, UnavailableLevel, 11, 11, 4, 4, 4, 8, 7 } },
        { "colour spray", new[] { 16, 19, 24, 23, UnavailableLevel, 22, 22, 16, 16, 16, 17, 19 } },
        { "continual light", new[] { 6, 4, 6, 9, UnavailableLevel, 8, 8, 6, 6, 4, 6, 4 } },
        { "servant", new[] { 10, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 13, 11, UnavailableLevel, 13, 10 } },
        { "decoy", new[] { 45, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 45, 45, UnavailableLevel, 45, 45 } },
        { "guardian", new[] { 38, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 40, 38, UnavailableLevel, 40, 38 } },
        { "mount", new[] { 21, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 24, 21, UnavailableLevel, 23, 21 } },
        { "control weather", new[] { 15, 19, 28, 22, UnavailableLevel, 20, 14, 15, 15, 19, 26, 14 } },
        { "create food", new[] { 10, 5, 11, 12, UnavailableLevel, 8, 7, 10, 10, 10, 9, 5 } },
        { "create rose", new[] { 18, 14, 24, 22, UnavailableLevel, 16, 16, 18, 18, 12, 22, 15 } },
        { "create spring", new[] { 14, 17, 21, 20, UnavailableLevel, 20, 16, 14, 14, 17, 16, 13 } },
        { "create water", new[] { 8, 3, 12, 11, UnavailableLevel, 11, 4, 8, 8, 8, 9, 3 } },
        { "cure blindness", new[] { 11, 6, 18, 17, UnavailableLevel, 6, 8, 11, 11, 17, 16, 6 } },
        { "cure critical", new[] { 18, 13, 26, 26, UnavailableLevel, 18, 18, 18, 18, 15, 22, 14 } },
        { "cure disease", new[] { 16, 13, 17, 16, UnavailableLevel, 13, 14, 16, 16, 16, 16, 13 } },
        { "cure light", new[] { 7, 1, 12, 12, UnavailableLevel, 3, 3, 7, 7, 4, 9, 1 } },
        { "cure poison", new[] { 17, 14, 18, 18, UnavailableLevel, 14, 15, 17, 17, 17, 17, 14 } },
        { "cure serious", new[] { 13, 8, 20, 20, UnavailableLevel, 10, 10, 13, 13, 9, 18, 8 } },
        { "curse", new[] { 18, 18, 26, 22, UnavailableLevel, 19, 19, 18, 18, 15, 22, 18 } },
        { "demonfire", new[] { 39, 34, 46, 45, UnavailableLevel, 34, 32, 39, 39, 30, 22, 31 } },
        { "detect good", new[] { 11, 4, 12, 12, UnavailableLevel, 4, 6, 11, 11, 15, 11, 4 } },
        { "detect hidden", new[] { 15, 11, 19, 12, UnavailableLevel, 11, 11, 15, 15, 9, 12, 11 } },
        { "detect invisibility", new[] { 3, 8, 9, 9, UnavailableLevel, 8, 8, 3, 3, 8, 8, 8 } },
        { "detect magic", new[] { 2, 6, 7, 7, UnavailableLevel, 6, 6, 2, 2, 6, 5, 6 } },
        { "detect poison", new[] { 15, 7, 16, 16, UnavailableLevel, 7, 7, 15, 15, 6, 15, 7 } },
        { "dispel evil", new[] { 18, 15, 22, 21, UnavailableLevel, 15, 15, 18, 18, 31, 20, 15 } },
        { "dispel good", new[] { 18, 31, 22, 21, UnavailableLevel, 31, 31, 18, 18, 18, 20, 31 } },
        { "dispel magic", new[] { 16, 24, 30, 30, UnavailableLevel, 24, 24, 16, 16, 17, 17, 24 } },
        { "earthquake", new[] { 12, 10, 14, 14, UnavailableLevel, 10, 10, 12, 12, 10, 13, 10 } },
        { "tremor", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 45 } },
        { "enchant armor", new[] { 17, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 17, 15, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "enchant weapon", new[] { 16, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 16, 14, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "energy drain", new[] { 19, 22, 26, 26, UnavailableLevel, 22, 22, 19, 19, 18, 24, 22 } },
        { "faerie fire", new[] { 6, 3, 7, 8, UnavailableLevel, 3, 3, 6, 6, 3, 5, 3 } },
        { "faerie fog", new[] { 14, 12, 23, 23, UnavailableLevel, 15, 12, 14, 14, 14, 22, 12 } },
        { "farsight", new[] { 14, 16, 41, 16, UnavailableLevel, 16, 16, 14, 14, 16, 16, 16 } },
        { "fireball", new[] { 22, 28, 30, 30, UnavailableLevel, 28, 28, 24, 22, 25, 26, 28 } },
        { "fireproof", new[] { 13, 12, 19, 18, UnavailableLevel, 12, 12, 13, 13, 12, 17, 12 } },
        { "flamestrike", new[] { 22, 20, 27, 27, UnavailableLevel, 22, 20, 22, 22, 18, 23, 20 } },
        { "fly", new[] { 10, 18, 20, 20, UnavailableLevel, 18, 18, 10, 10, 18, 19, 18 } },
        { "floating disc", new[] { 4, 10, 16, 16, UnavailableLevel, 10, 10, 4, 4, 10, 12, 10 } },
        { "frenzy", new[] { 27, 24, 29, 26, UnavailableLevel, 24, 24, 27, 27, 24, 28, 24 } },
        { "gate", new[] { 26, 27, 32, 32, UnavailableLevel, 27, 27, 26, 26, 27, 31, 27 } },
        { "giant strength", new[] { 11, 17, 33, 33, UnavailableLevel, 17, 17, 11, 11, 13, 21, 17 } },
        { "harm", new[] { 31, 23, 28, 28, UnavailableLevel, 23, 23, 31, 31, 21, 24, 23 } },
        { "haste", new[] { 21, 28, 29, 29, UnavailableLevel, 28, 28, 21, 21, 24, 25, 28 } },
        { "heal", new[] { UnavailableLevel, 21, 33, 33, UnavailableLevel, 24, 24, UnavailableLevel, UnavailableLevel, 23, 32, 22 } },
        { "prism", new[] { UnavailableLevel, 51, 33, 33, UnavailableLevel, 24, 24, UnavailableLevel, UnavailableLevel, 23, 32, 22 } },
        { "heat metal", new[] { 19, 16, 23, 23, UnavailableLevel, 16, 16, 19, 19, 16, 18, 16 } },
        { "holy word", new[] { UnavailableLevel, 36, UnavailableLevel, UnavailableLevel, UnavailableLevel, 36, 36, UnavailableLevel, UnavailableLevel, 36, UnavailableLevel, 36 } },
        { "identify", new[] { 15, 16, 18, 18, UnavailableLevel, 16, 16, 15, 15, 16, 14, 16 } },
        { "infravision", new[] { 9, 13, 16, 16, 101, 13, 13, 9, 9, 13, 14, 13 } },
        { "invisibility", new[] { 5, 8, 9, 9, UnavailableLevel, 8, 8, 5, 8, 8, 8, 8 } },
        { "know level", new[] { 12, 9, 20, 20, UnavailableLevel, 9, 9, 12, 12, 12, 9, 9 } },
        { "lightning bolt", new[] { 13, 23, 18, 18, UnavailableLevel, 23, 18, 13, 13, 13, 14, 15 } },
        { "locate object", new[] { 9, 15, 11, 11, UnavailableLevel, 15, 11, 9, 9, 15, 9, 15 } },
        { "magic missile", new[] { 1, 5, 3, 3, UnavailableLevel, 5, 3, 2, 1, 2, 2, 2 } },
        { "mass healing", new[] { 50, 38, 50, 50, UnavailableLevel, 50, 50, 50, 50, 50, 50, 39 } },
        { "mass invisibility", new[] { 22, 25, 31, 31, UnavailableLevel, 25, 25, 22, 20, 25, 30, 25 } },
        { "nexus", new[] { 40, 35, 50, 50, UnavailableLevel, 50, 50, 40, 40, 35, 50, 35 } },
        { "pass door", new[] { 24, 32, 37, 37, UnavailableLevel, 35, 32, 24, 24, 32, 25, 32 } },
        { "plague", new[] { 23, 36, 36, 36, UnavailableLevel, 36, 36, 23, 23, 17, 36, 36 } },
        { "poison", new[] { 17, 18, 21, 21, UnavailableLevel, 18, 12, 17, 17, 12, 13, 12 } },
        { "portal", new[] { 35, 30, 45, 45, UnavailableLevel, 45, 45, 35, 35, 30, 35, 30 } },
        { "protection evil", new[] { 12, 9, 17, 17, UnavailableLevel, 9, 9, 12, 12, 18, 9, 9 } },
        { "protection good", new[] { 12, 17, 17, 17, UnavailableLevel, 17, 17, 12, 12, 9, 9, 17 } },
        { "ray of truth", new[] { 39, 35, 47, 47, UnavailableLevel, 35, 35, 39, 39, 35, 39, 35 } },
        { "smite", new[] { 39, 43, 47, 47, UnavailableLevel, 35, 35, 39, 39, 35, 39, 35 } },
        { "recharge", new[] { 9, 19, 31, 31, UnavailableLevel, 19, 19, 9, 9, 13, 9, 19 } },
        { "refresh", new[] { 8, 5, 12, 12, UnavailableLevel, 5, 5, 8, 8, 5, 8, 5 } },
        { "remove curse", new[] { 22, 18, 22, 22, UnavailableLevel, 18, 22, 22, 22, 18, 22, 18 } },
        { "sanctuary", new[] { 36, 20, 42, 42, UnavailableLevel, 22, 23, 36, 36, 20, 38, 20 } },
        { "reflect", new[] { 50, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "shield", new[] { 20, 35, 40, 40, UnavailableLevel, 35, 35, 20, 20, 22, 35, 35 } },
        { "noquit", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "shocking grasp", new[] { 10, 13, 14, 14, UnavailableLevel, 13, 13, 19, 10, 12, 12, 13 } },
        { "sleep", new[] { 10, 11, 11, 11, UnavailableLevel, 11, 11, 10, 9, 11, 12, 10 } },
        { "slow", new[] { 23, 30, 29, 29, UnavailableLevel, 30, 30, 23, 23, 23, 24, 30 } },
        { "stone skin", new[] { 25, 40, 45, 45, UnavailableLevel, 40, 40, 25, 25, 40, 28, 40 } },
        { "summon", new[] { 24, 12, 29, 29, UnavailableLevel, 14, 14, 24, 24, 12, 9, 13 } },
        { "teleport", new[] { 13, 22, 25, 25, UnavailableLevel, 22, 22, 13, 13, 22, 15, 22 } },
        { "ventriloquate", new[] { 2, 3, 5, 5, UnavailableLevel, 3, 3, 2, 1, 5, 4, 3 } },
        { "weaken", new[] { 11, 14, 17, 17, UnavailableLevel, 14, 14, 11, 11, 11, 14, 14 } },
        { "word of recall", new[] { 32, 28, 40, 40, UnavailableLevel, 28, 29, 32, 32, 28, 29, 28 } },
        { "acid breath", new[] { 34, 32, 34, 34, UnavailableLevel, 32, 32, 35, 35, 32, 33, 32 } },
        { "fire breath", new[] { 40, 45, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 43, 41, 45, 45, 45 } },
        { "firestorm", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 50 } },
        { "frost breath", new[] { 37, 36, 40, 40, UnavailableLevel, 36, 36, 37, 37, 36, 36, 36 } },
        { "gas breath", new[] { 30, 43, 47, 37, UnavailableLevel, UnavailableLevel, UnavailableLevel, 35, 35, 43, 43, 43 } },
        { "lightning breath", new[] { 40, 40, 46, 46, UnavailableLevel, 46, 46, 41, 41, 40, 46, 46 } },
        { "general purpose", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "high explosive", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "axe", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "dagger", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "flail", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "mace", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "polearm", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "shield block", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "spear", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "sword", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "whip", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "backstab", new[] { UnavailableLevel, UnavailableLevel, 1, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "mend", new[] { UnavailableLevel, UnavailableLevel, 10, 5, 1, 5, 3, 12, UnavailableLevel, UnavailableLevel, 11, UnavailableLevel } },
        { "circle", new[] { UnavailableLevel, UnavailableLevel, 12, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 35, UnavailableLevel } },
        { "bash", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, 1, 1, 1, 1, UnavailableLevel, UnavailableLevel, UnavailableLevel, 11, UnavailableLevel } },
        { "charge", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, 48, UnavailableLevel, 40, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "berserk", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, 33, 2, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "dirt kicking", new[] { UnavailableLevel, UnavailableLevel, 3, 3, 3, UnavailableLevel, UnavailableLevel, 28, UnavailableLevel, UnavailableLevel, 6, UnavailableLevel } },
        { "disarm", new[] { UnavailableLevel, UnavailableLevel, 12, 10, 9, 10, 10, 13, UnavailableLevel, UnavailableLevel, 27, UnavailableLevel } },
        { "dodge", new[] { 20, 22, 1, 13, 3, 13, 13, 15, 20, 22, 1, 22 } },
        { "enhanced damage", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, 1, 1, 8, 8, 33, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "brutal damage", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 41, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "blind fighting", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, 24, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "envenom", new[] { UnavailableLevel, UnavailableLevel, 10, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "hand to hand", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, 6, 6, 9, 9, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "kick", new[] { UnavailableLevel, UnavailableLevel, 14, 8, 1, 8, 8, 16, UnavailableLevel, UnavailableLevel, 14, UnavailableLevel } },
        { "parry", new[] { UnavailableLevel, UnavailableLevel, 13, 1, 1, 1, 1, 13, UnavailableLevel, UnavailableLevel, 13, UnavailableLevel } },
        { "fencing", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, 42, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "rescue", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, 1, 1, 1, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "trip", new[] { UnavailableLevel, UnavailableLevel, 1, 15, 1, UnavailableLevel, 13, 18, UnavailableLevel, UnavailableLevel, 5, UnavailableLevel } },
        { "second attack", new[] { 40, 24, 12, 5, 3, 8, 9, 22, 40, 24, 12, 24 } },
        { "third attack", new[] { UnavailableLevel, UnavailableLevel, 30, 10, 8, 13, 13, 33, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "fourth attack", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, 45, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "dual wield", new[] { UnavailableLevel, UnavailableLevel, 24, 10, 8, 13, 13, 21, UnavailableLevel, UnavailableLevel, 24, UnavailableLevel } },
        { "stun", new[] { UnavailableLevel, UnavailableLevel, 40, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 50, UnavailableLevel } },
        { "trap", new[] { UnavailableLevel, UnavailableLevel, 20, UnavailableLevel, UnavailableLevel, UnavailableLevel, 30, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel } },
        { "detect trap", new[] { UnavailableLevel, UnavailableLevel, 15, UnavailableLevel, UnavailableLevel, UnavailableLevel, 25, UnavailableLevel, UnavailableLevel, UnavailableLevel, 20, UnavailableLevel } },
        { "fast healing", new[] { 16, 9, 14, 6, 2, 7, 7, 14, 16, 9, 14, 9 } },
        { "haggle", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "hunt", new[] { UnavailableLevel, UnavailableLevel, 46, UnavailableLevel, 32, UnavailableLevel, 21, UnavailableLevel, UnavailableLevel, UnavailableLevel, 35, UnavailableLevel } },
        { "hide", new[] { UnavailableLevel, UnavailableLevel, 1, UnavailableLevel, UnavailableLevel, UnavailableLevel, 12, UnavailableLevel, 31, 31, 16, UnavailableLevel } },
        { "lore", new[] { UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 10, UnavailableLevel } },
        { "meditation", new[] { 6, 6, 8, 6, UnavailableLevel, 12, 12, 8, 6, 6, 8, 6 } },
        { "peek", new[] { UnavailableLevel, UnavailableLevel, 1, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 2, UnavailableLevel } },
        { "pick lock", new[] { UnavailableLevel, UnavailableLevel, 7, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 11, UnavailableLevel } },
        { "sneak", new[] { UnavailableLevel, UnavailableLevel, 4, UnavailableLevel, UnavailableLevel, UnavailableLevel, 21, UnavailableLevel, 23, 23, 7, UnavailableLevel } },
        { "steal", new[] { UnavailableLevel, UnavailableLevel, 5, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 13, UnavailableLevel } },
        { "scrolls", new[] { 1, 1, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 1, 1, 1, 1, 1 } },
        { "staves", new[] { 1, 1, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 1, 1, 1, 1, 1 } },
        { "wands", new[] { 1, 1, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, UnavailableLevel, 1, 1, 1, 1, 1 } },
        { "recall", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
        { "riding", new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 } },
    };

    /// <summary>
    /// Reports whether a skill has a row at all, whatever the class. Null or empty returns false
    /// before ToLowerInvariant is reached, and matching ignores case because the name is lowercased
    /// to fit the lowercase keys.
    /// </summary>
    public static bool IsKnownSkill(string skillName)
    {
        // True even for a skill most classes cannot have: "reflect" is known here, yet
        // TryGetLevel("Cleric", "reflect") returns false because only the Mage column holds a
        // level below UnavailableLevel.
        return !string.IsNullOrEmpty(skillName) && Levels.ContainsKey(skillName.ToLowerInvariant());
    }

    /// <summary>
    /// Exposes the dictionary's own key collection, so it lists every row name in lowercase,
    /// including rows no class can use. Dictionary does not promise an enumeration order, so a
    /// caller needing a stable order must sort the names itself.
    /// </summary>
    public static IEnumerable<string> Names => Levels.Keys;

    /// <summary>
    /// Turns a class name into its column in Levels by scanning Classes with an ordinal,
    /// case-insensitive comparison; for example "warrior" or "WARRIOR" returns 3. Null, empty or
    /// unknown names give -1, which TryGetLevel checks before indexing.
    /// </summary>
    public static int IndexOf(string className)
    {
        // string.Equals would also return false for null or empty input, so this guard only skips
        // the loop and returns the same -1 sooner.
        if (string.IsNullOrEmpty(className))
        {
            return -1;
        }
        // Scanning front to back returns the first matching position, which is the column every
        // row in Levels uses for that class.
        for (var i = 0; i < Classes.Length; i++)
        {
            // OrdinalIgnoreCase compares characters without culture rules, so "mage" matches
            // "Mage" regardless of the current culture.
            if (string.Equals(Classes[i], className, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        // No name matched; -1 is the value TryGetLevel tests for, and any other caller must check
        // for it before using the result as an index.
        return -1;
    }

    /// <summary>
    /// Combines the row lookup with IndexOf to give the level listed for a class and skill,
    /// returning true only when both names are found and the entry is below UnavailableLevel; both
    /// names are matched ignoring case. Example: ("Cleric", "Cure Light") lowercases to "cure
    /// light", IndexOf gives 1, row[1] is 1, so it returns true with level 1, while ("Barbarian",
    /// "infravision") finds 101 at column 4 and returns false.
    /// </summary>
    public static bool TryGetLevel(string className, string skillName, out int level)
    {
        // The out parameter must be assigned on every path, so each false return leaves level at
        // 0; callers should read it only when the method returns true.
        level = 0;
        // Either name null or empty fails before any lookup, which also keeps ToLowerInvariant
        // from being called on null.
        if (string.IsNullOrEmpty(className) || string.IsNullOrEmpty(skillName))
        {
            return false;
        }
        // The skill is resolved before the class, so an unknown skill fails without scanning
        // Classes; lowercasing the name matches the lowercase keys of Levels.
        if (!Levels.TryGetValue(skillName.ToLowerInvariant(), out var row))
        {
            return false;
        }
        var index = IndexOf(className);
        // A -1 from IndexOf has to be caught here, because row[-1] would throw
        // IndexOutOfRangeException.
        if (index == -1)
        {
            return false;
        }
        // Reads by position, relying on the row order matching Classes; a row shorter than index +
        // 1 would throw here rather than return false.
        var value = row[index];
        // Using >= rather than == makes any entry of 100 or more unavailable, so a value such as
        // 101 behaves like the sentinel.
        if (value >= UnavailableLevel)
        {
            return false;
        }
        // Only entries below UnavailableLevel reach here; for example, rows made entirely of 1,
        // such as haggle, give level 1 for every class.
        level = value;
        return true;
    }
}
