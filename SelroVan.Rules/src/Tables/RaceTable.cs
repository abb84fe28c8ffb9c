/*
 * Holds two fixed race tables and looks rows up in them by name. The general table gives each race
 * a name, a boolean and ActFlags, AffFlags, OffFlags, three DamageFlags, FormFlags and PartFlags
 * sets. The player table gives each playable race two names, a short code, a number, a kingdom, a
 * size, descriptive text and two groups of five numbers. Both arrays are built once during type
 * initialization, followed by two private dictionaries that map a name, matched without regard to
 * case, to an array position. TryGet reads the general table, the one-result TryGetPlayerRace
 * reads the player table, and the two-result overload chains them. Each lookup returns false with
 * default outputs for a null or unknown name instead of throwing.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Tables;

/// <summary>
/// Static, so the process holds one copy of each table and no instance is ever created. Every field
/// is filled during type initialization, and nothing in the class adds, removes or renames rows
/// afterwards, so the two name indexes match the arrays they were built from.
/// </summary>
public static class RaceTable
{
    /// <summary>
    /// Part set shared by every row of All at positions 1 to 56, human through nether sprite. The
    /// creature rows list their own parts instead. Two of them equal this set plus one more part:
    /// hobgoblin adds Tusks and kobold adds Tail. As a const, the combined value is fixed at
    /// compile time and copied into any code that reads it. Code in other assemblies keeps the old
    /// value after a change here until it is rebuilt.
    /// </summary>
    public const PartFlags Humanoid = PartFlags.Head | PartFlags.Arms | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Hands | PartFlags.Feet | PartFlags.Fingers | PartFlags.Ear | PartFlags.Eye;

    /// <summary>
    /// General race table with 78 rows. Each row passes, in order, a name, a boolean, an ActFlags
    /// set, an AffFlags set, an OffFlags set, three DamageFlags sets, a FormFlags set and a
    /// PartFlags set. Position 0 is "unique", with false and None in every set. Positions 1 to 56
    /// have true and Humanoid parts. Positions 57 to 77, bat to wyvern, have false. Lookups go
    /// through the name index, so rows may be reordered, but names must stay distinct because
    /// BuildIndex keeps only the first row for a repeated name.
    /// </summary>
    public static readonly RaceInfo[] All = new[]
    {
        new RaceInfo("unique", false, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.None, PartFlags.None),
        new RaceInfo("human", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("elf", true, ActFlags.None, AffFlags.Infrared, OffFlags.None, DamageFlags.None, DamageFlags.Charm, DamageFlags.Iron, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("dwarf", true, ActFlags.None, AffFlags.Infrared, OffFlags.None, DamageFlags.None, DamageFlags.Poison | DamageFlags.Disease, DamageFlags.Drowning, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("half-giant", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.Fire | DamageFlags.Cold, DamageFlags.Lightning | DamageFlags.Mental, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("gnome", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("halfling", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("drow", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("ogre", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("vampiel", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("troll", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("Storm Giant", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.Fire, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("Phoenix", true, ActFlags.None, AffFlags.Flying, OffFlags.None, DamageFlags.None, DamageFlags.Fire, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("Aratar", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.Poison, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("High Elf", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.Charm, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("Mhrynn", true, ActFlags.None, AffFlags.Flying, OffFlags.None, DamageFlags.Disease, DamageFlags.Fire, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("Aiel", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.Disease, DamageFlags.Poison, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("Balrog", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.Disease, DamageFlags.Fire, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("Vampire", true, ActFlags.None, AffFlags.Flying, OffFlags.None, DamageFlags.Poison | DamageFlags.Disease, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("Demon Spawn", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.Disease, DamageFlags.Fire, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("Shadow", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.Disease, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("tieran human", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("sun elf", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("hill dwarf", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("firbolg", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("valley gnome", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("hobbit", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("sildier", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("furian", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("slaad", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("kenku", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("drey", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("deva", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("triton", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("gaeb-dur", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("kaelan human", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("wood elf", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("mountain dwarf", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("giant", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("plains gnome", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("kender", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("plains centaur", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("thri-kreen", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("saurial", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("gargoyle", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("satyr", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("dryad", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("rakasta", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("lyscian", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("orc", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("goblin", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("skaven", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("deugar dwarf", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("githyanki", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("svirfnebli", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("illithid", true, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("nether sprite", true, ActFlags.None, AffFlags.Flying, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.Sun, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, Humanoid),
        new RaceInfo("bat", false, ActFlags.None, AffFlags.Flying | AffFlags.DarkVision, OffFlags.Dodge | OffFlags.Fast, DamageFlags.None, DamageFlags.None, DamageFlags.Light, FormFlags.Edible | FormFlags.Animal | FormFlags.Mammal, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye | PartFlags.Wings),
        new RaceInfo("bear", false, ActFlags.None, AffFlags.None, OffFlags.Berserk | OffFlags.Disarm | OffFlags.Crush, DamageFlags.None, DamageFlags.Bash | DamageFlags.Cold, DamageFlags.None, FormFlags.Edible | FormFlags.Animal | FormFlags.Mammal, PartFlags.Head | PartFlags.Arms | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye | PartFlags.Claws | PartFlags.Fangs),
        new RaceInfo("cat", false, ActFlags.None, AffFlags.DarkVision, OffFlags.Dodge | OffFlags.Fast, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Animal | FormFlags.Mammal, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye | PartFlags.Tail | PartFlags.Claws | PartFlags.Fangs),
        new RaceInfo("centipede", false, ActFlags.None, AffFlags.DarkVision, OffFlags.None, DamageFlags.None, DamageFlags.Pierce | DamageFlags.Cold, DamageFlags.Bash, FormFlags.Edible | FormFlags.Poison | FormFlags.Animal | FormFlags.Insect, PartFlags.Head | PartFlags.Legs | PartFlags.Eye),
        new RaceInfo("dog", false, ActFlags.None, AffFlags.None, OffFlags.Fast, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Animal | FormFlags.Mammal, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye | PartFlags.Claws | PartFlags.Fangs),
        new RaceInfo("doll", false, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.Cold | DamageFlags.Poison | DamageFlags.Negative | DamageFlags.Holy | DamageFlags.Mental | DamageFlags.Disease | DamageFlags.Drowning, DamageFlags.Bash | DamageFlags.Light, DamageFlags.Slash | DamageFlags.Fire | DamageFlags.Lightning | DamageFlags.Acid | DamageFlags.Energy, FormFlags.Other | FormFlags.Construct | FormFlags.Biped | FormFlags.ColdBlood, PartFlags.Head | PartFlags.Arms | PartFlags.Legs | PartFlags.Hands | PartFlags.Feet | PartFlags.Eye),
        new RaceInfo("dragon", false, ActFlags.None, AffFlags.Infrared | AffFlags.Flying, OffFlags.None, DamageFlags.None, DamageFlags.Charm | DamageFlags.Bash | DamageFlags.Fire, DamageFlags.Pierce | DamageFlags.Cold, FormFlags.Edible | FormFlags.Sentient | FormFlags.Dragon, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Hands | PartFlags.Feet | PartFlags.Fingers | PartFlags.Ear | PartFlags.Eye | PartFlags.Wings | PartFlags.Tail | PartFlags.Claws | PartFlags.Fangs | PartFlags.Scales),
        new RaceInfo("fido", false, ActFlags.None, AffFlags.None, OffFlags.Dodge | OffFlags.AssistRace, DamageFlags.None, DamageFlags.None, DamageFlags.Magic, FormFlags.Edible | FormFlags.Poison | FormFlags.Animal | FormFlags.Mammal, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye | PartFlags.Tail | PartFlags.Fangs),
        new RaceInfo("fox", false, ActFlags.None, AffFlags.DarkVision, OffFlags.Dodge | OffFlags.Fast, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Animal | FormFlags.Mammal, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye | PartFlags.Tail | PartFlags.Fangs),
        new RaceInfo("hobgoblin", false, ActFlags.None, AffFlags.Infrared, OffFlags.None, DamageFlags.None, DamageFlags.Poison | DamageFlags.Disease, DamageFlags.None, FormFlags.Edible | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, PartFlags.Head | PartFlags.Arms | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Hands | PartFlags.Feet | PartFlags.Fingers | PartFlags.Ear | PartFlags.Eye | PartFlags.Tusks),
        new RaceInfo("kobold", false, ActFlags.None, AffFlags.Infrared, OffFlags.None, DamageFlags.None, DamageFlags.Poison, DamageFlags.Magic, FormFlags.Edible | FormFlags.Poison | FormFlags.Sentient | FormFlags.Biped | FormFlags.Mammal, PartFlags.Head | PartFlags.Arms | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Hands | PartFlags.Feet | PartFlags.Fingers | PartFlags.Ear | PartFlags.Eye | PartFlags.Tail),
        new RaceInfo("lizard", false, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.Poison, DamageFlags.Cold, FormFlags.Edible | FormFlags.Animal | FormFlags.Reptile | FormFlags.ColdBlood, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Eye | PartFlags.Tail | PartFlags.Fangs),
        new RaceInfo("modron", false, ActFlags.None, AffFlags.Infrared, OffFlags.AssistAlign | OffFlags.AssistRace, DamageFlags.Charm | DamageFlags.Negative | DamageFlags.Holy | DamageFlags.Mental | DamageFlags.Disease, DamageFlags.Fire | DamageFlags.Cold | DamageFlags.Acid, DamageFlags.None, FormFlags.Sentient, PartFlags.Head | PartFlags.Arms | PartFlags.Legs | PartFlags.Hands | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye),
        new RaceInfo("pig", false, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Animal | FormFlags.Mammal, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye),
        new RaceInfo("rabbit", false, ActFlags.None, AffFlags.None, OffFlags.Dodge | OffFlags.Fast, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Animal | FormFlags.Mammal, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye),
        new RaceInfo("school monster", false, ActFlags.NoAlign, AffFlags.None, OffFlags.None, DamageFlags.Summon | DamageFlags.Charm, DamageFlags.None, DamageFlags.Magic, FormFlags.Edible | FormFlags.Biped | FormFlags.Mammal, PartFlags.Head | PartFlags.Arms | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye | PartFlags.Tail | PartFlags.Claws),
        new RaceInfo("snake", false, ActFlags.None, AffFlags.None, OffFlags.None, DamageFlags.None, DamageFlags.Poison, DamageFlags.Cold, FormFlags.Edible | FormFlags.Animal | FormFlags.Reptile | FormFlags.Snake | FormFlags.ColdBlood, PartFlags.Head | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Eye | PartFlags.LongTongue | PartFlags.Tail | PartFlags.Fangs | PartFlags.Scales),
        new RaceInfo("song bird", false, ActFlags.None, AffFlags.Flying, OffFlags.Dodge | OffFlags.Fast, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Animal | FormFlags.Bird, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Eye | PartFlags.Wings),
        new RaceInfo("water fowl", false, ActFlags.None, AffFlags.Flying | AffFlags.Swim, OffFlags.None, DamageFlags.None, DamageFlags.Drowning, DamageFlags.None, FormFlags.Edible | FormFlags.Animal | FormFlags.Bird, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Eye | PartFlags.Wings),
        new RaceInfo("wolf", false, ActFlags.None, AffFlags.DarkVision, OffFlags.Dodge | OffFlags.Fast, DamageFlags.None, DamageFlags.None, DamageFlags.None, FormFlags.Edible | FormFlags.Animal | FormFlags.Mammal, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Ear | PartFlags.Eye | PartFlags.Tail | PartFlags.Fangs),
        new RaceInfo("wyvern", false, ActFlags.None, AffFlags.DetectInvis | AffFlags.DetectHidden | AffFlags.Flying, OffFlags.Bash | OffFlags.Dodge | OffFlags.Fast, DamageFlags.Poison, DamageFlags.None, DamageFlags.Light, FormFlags.Edible | FormFlags.Poison | FormFlags.Animal | FormFlags.Dragon, PartFlags.Head | PartFlags.Legs | PartFlags.Heart | PartFlags.Brains | PartFlags.Guts | PartFlags.Feet | PartFlags.Ear | PartFlags.Eye | PartFlags.Tail | PartFlags.Fangs | PartFlags.Scales)
    };

    /// <summary>
    /// Player race table with 56 rows. The first argument is a lowercase name, and the second keeps
    /// the capitalisation used in All, for example "storm giant" beside "Storm Giant". Next come a
    /// three-letter code, a number, a kingdom, a boolean, a size, a descriptive phrase, a string
    /// that is either "infravision" or empty, a description, and ten numbers in two groups of five.
    /// The boolean is true only for the ten rows storm giant to shadow. Each of those rows has 0 as
    /// its number and 13 in every slot of the first group.
    /// </summary>
    public static readonly PlayerRaceInfo[] Players = new[]
    {
        new PlayerRaceInfo("human", "human", "Hum", 0, Kingdom.None, false, Size.Medium, "human", "", "", 13, 13, 13, 13, 13, 18, 18, 18, 18, 18),
        new PlayerRaceInfo("elf", "elf", "Elf", 5, Kingdom.None, false, Size.Medium, "nimble sun elf", "", "", 12, 14, 13, 15, 11, 16, 20, 18, 21, 15),
        new PlayerRaceInfo("dwarf", "dwarf", "Dwa", 5, Kingdom.None, false, Size.Medium, "short hill dwarf", "", "", 14, 12, 14, 10, 15, 20, 16, 19, 14, 21),
        new PlayerRaceInfo("half-giant", "half-giant", "HGi", 6, Kingdom.None, false, Size.Large, "large firbolg", "", "", 16, 11, 13, 11, 14, 22, 15, 18, 15, 20),
        new PlayerRaceInfo("gnome", "gnome", "Gno", 4, Kingdom.None, false, Size.Small, "little valley gnome", "", "", 10, 13, 13, 16, 13, 15, 18, 18, 22, 18),
        new PlayerRaceInfo("halfling", "halfling", "Haf", 4, Kingdom.None, false, Size.Small, "simple hobbit", "", "", 9, 14, 13, 16, 13, 14, 19, 18, 21, 18),
        new PlayerRaceInfo("drow", "drow", "Dro", 2, Kingdom.Undermountain, false, Size.Medium, "evil drow", "infravision", "Violent brethren to elves corrupted.", 12, 14, 12, 16, 12, 17, 19, 18, 21, 17),
        new PlayerRaceInfo("ogre", "ogre", "Ogr", 4, Kingdom.Undermountain, false, Size.Medium, "large ogre", "infravision", "Burly creatures with much strength.", 16, 10, 11, 12, 15, 22, 16, 18, 17, 20),
        new PlayerRaceInfo("vampiel", "vampiel", "Vam", 4, Kingdom.Undermountain, false, Size.Medium, "foul vampiel", "infravision", "[{R*{x] Half vampire half humans.", 13, 13, 13, 13, 16, 18, 18, 18, 18, 20),
        new PlayerRaceInfo("troll", "troll", "Tro", 4, Kingdom.Undermountain, false, Size.Medium, "wretched troll", "infravision", "Scaley tough creature of the night.", 16, 11, 11, 13, 16, 22, 15, 15, 18, 21),
        new PlayerRaceInfo("storm giant", "Storm Giant", "StG", 0, Kingdom.Kael, true, Size.Large, "storm giant", "", "", 13, 13, 13, 13, 13, 25, 21, 20, 20, 25),
        new PlayerRaceInfo("phoenix", "Phoenix", "Pho", 0, Kingdom.Tier, true, Size.Medium, "phoenix", "", "", 13, 13, 13, 13, 13, 21, 23, 23, 22, 21),
        new PlayerRaceInfo("aratar", "Aratar", "Ara", 0, Kingdom.Kael, true, Size.Medium, "aratar", "", "", 13, 13, 13, 13, 13, 20, 25, 25, 23, 21),
        new PlayerRaceInfo("high elf", "High Elf", "HgE", 0, Kingdom.Tier, true, Size.Medium, "high elf", "", "", 13, 13, 13, 13, 13, 20, 22, 25, 25, 21),
        new PlayerRaceInfo("mhrynn", "Mhrynn", "Mhr", 0, Kingdom.Tier, true, Size.Medium, "mhrynn", "", "", 13, 13, 13, 13, 13, 22, 23, 21, 25, 21),
        new PlayerRaceInfo("aiel", "Aiel", "Aie", 0, Kingdom.Kael, true, Size.Medium, "aiel", "", "", 13, 13, 13, 13, 13, 22, 20, 21, 25, 24),
        new PlayerRaceInfo("balrog", "Balrog", "Bal", 0, Kingdom.Undermountain, true, Size.Medium, "firey balrog", "", "", 13, 13, 13, 13, 13, 25, 19, 20, 20, 24),
        new PlayerRaceInfo("vampire", "Vampire", "Vap", 0, Kingdom.Undermountain, true, Size.Medium, "vampire", "", "", 13, 13, 13, 13, 13, 21, 23, 22, 24, 22),
        new PlayerRaceInfo("demon spawn", "Demon Spawn", "Dem", 0, Kingdom.Undermountain, true, Size.Medium, "evil demon spawn", "", "", 13, 13, 13, 13, 13, 24, 20, 19, 21, 24),
        new PlayerRaceInfo("shadow", "Shadow", "Sha", 0, Kingdom.Undermountain, true, Size.Medium, "black shadow", "", "", 13, 13, 13, 13, 13, 20, 21, 22, 25, 23),
        new PlayerRaceInfo("tieran human", "tieran human", "Hum", 0, Kingdom.Tier, false, Size.Medium, "human", "", "A native human to Tier. Good at all classes.", 13, 13, 13, 13, 13, 18, 18, 18, 18, 18),
        new PlayerRaceInfo("sun elf", "sun elf", "Elf", 5, Kingdom.Tier, false, Size.Medium, "nimble sun elf", "infravision", "Simple intelligent elves dedicated to magic.", 12, 14, 13, 15, 11, 16, 20, 18, 21, 15),
        new PlayerRaceInfo("hill dwarf", "hill dwarf", "Dwa", 5, Kingdom.Tier, false, Size.Medium, "short hill dwarf", "", "[{R*{x] Short tough durable dwarfs. Good combat.", 14, 12, 14, 10, 15, 20, 16, 19, 14, 21),
        new PlayerRaceInfo("firbolg", "firbolg", "Fir", 6, Kingdom.Tier, false, Size.Large, "large firbolg", "", "Large brutish humanoids with good combat.", 16, 11, 13, 11, 14, 22, 15, 18, 15, 20),
        new PlayerRaceInfo("valley gnome", "valley gnome", "Gno", 4, Kingdom.Tier, false, Size.Small, "little valley gnome", "", "Quaint peaceful gnomes, good magic and stealth.", 10, 13, 13, 16, 13, 15, 18, 18, 22, 18),
        new PlayerRaceInfo("hobbit", "hobbit", "Hob", 4, Kingdom.Tier, false, Size.Small, "simple hobbit", "", "Short stubby kin furry feet. good stealth.", 9, 14, 13, 16, 13, 14, 19, 18, 21, 18),
        new PlayerRaceInfo("sildier", "sildier", "Sil", 4, Kingdom.Tier, false, Size.Medium, "scaly sildier", "", "Insect like humanoid. good combat.", 14, 10, 12, 14, 15, 19, 15, 17, 19, 20),
        new PlayerRaceInfo("furian", "furian", "Fur", 4, Kingdom.Tier, false, Size.Medium, "stealthy furian", "", "Humanoid beasts like tigers. good stealth.", 12, 13, 12, 16, 12, 17, 18, 17, 21, 17),
        new PlayerRaceInfo("slaad", "slaad", "Sla", 6, Kingdom.Tier, false, Size.Medium, "slimy slaad", "", "Scaley reptilian beasts. good stealth.", 14, 12, 11, 12, 16, 19, 17, 16, 17, 21),
        new PlayerRaceInfo("kenku", "kenku", "Ken", 5, Kingdom.Tier, false, Size.Medium, "feathery kenku", "", "Intelligent bird-like men. good magic.", 11, 16, 12, 13, 13, 16, 21, 17, 18, 18),
        new PlayerRaceInfo("drey", "drey", "Dre", 6, Kingdom.Tier, false, Size.Medium, "savage drey", "", "Strange dragonkin humanoids. good combat.", 15, 11, 11, 14, 14, 20, 16, 16, 19, 19),
        new PlayerRaceInfo("deva", "deva", "Dev", 4, Kingdom.Tier, false, Size.Medium, "brightly colored deva", "", "Hairless bird men. good magic.", 13, 13, 14, 12, 13, 18, 18, 19, 17, 18),
        new PlayerRaceInfo("triton", "triton", "Tri", 6, Kingdom.Tier, false, Size.Medium, "bluish triton", "", "Aquatic humans of legend. good combat.", 12, 14, 13, 14, 12, 17, 19, 18, 19, 17),
        new PlayerRaceInfo("gaeb-dur", "gaeb-dur", "Gae", 6, Kingdom.Tier, false, Size.Medium, "stone gaeb-dur", "", "Stone covered creatures. good combat.", 14, 12, 15, 11, 13, 19, 17, 20, 16, 18),
        new PlayerRaceInfo("kaelan human", "kaelan human", "Hum", 0, Kingdom.Kael, false, Size.Medium, "human", "", "Important backbone of Kael's military. good all.", 13, 13, 13, 13, 13, 18, 18, 18, 18, 18),
        new PlayerRaceInfo("wood elf", "wood elf", "Elf", 5, Kingdom.Kael, false, Size.Medium, "stealthy wood elf", "infravision", "Strong defenders hard headed elves.", 12, 14, 13, 15, 11, 16, 20, 18, 21, 15),
        new PlayerRaceInfo("mountain dwarf", "mountain dwarf", "Dwa", 5, Kingdom.Kael, false, Size.Medium, "rugged dwarf", "", "[{R*{x] Short tough dwarves from the estuary.", 14, 12, 14, 10, 15, 20, 16, 19, 14, 21),
        new PlayerRaceInfo("giant", "giant", "Gia", 6, Kingdom.Kael, false, Size.Large, "large strong giant", "", "Misbred large huamoids. good combat.", 16, 11, 13, 11, 14, 22, 15, 18, 15, 20),
        new PlayerRaceInfo("plains gnome", "plains gnome", "Gno", 4, Kingdom.Kael, false, Size.Small, "little plains gnome", "", "Ernest hard working gnome.good stealth.", 10, 13, 13, 16, 13, 15, 18, 18, 22, 18),
        new PlayerRaceInfo("kender", "kender", "Ken", 4, Kingdom.Kael, false, Size.Small, "small kender", "", "A kin to the hobbits of Tier.", 9, 14, 13, 16, 13, 14, 19, 18, 20, 18),
        new PlayerRaceInfo("plains centaur", "plains centaur", "PCe", 6, Kingdom.Kael, false, Size.Medium, "noble plains centaur", "", "Half man half horse.", 14, 12, 12, 12, 15, 19, 17, 17, 17, 20),
        new PlayerRaceInfo("thri-kreen", "thri-kreen", "Thr", 6, Kingdom.Kael, false, Size.Medium, "scaley thri-kreen", "", "Intelligent half man half mantis.", 13, 11, 13, 14, 14, 18, 17, 18, 19, 19),
        new PlayerRaceInfo("saurial", "saurial", "Sau", 6, Kingdom.Kael, false, Size.Large, "slimy saurial", "", "Jungle lizard men of nomad decent.", 15, 10, 12, 15, 15, 20, 15, 17, 20, 20),
        new PlayerRaceInfo("gargoyle", "gargoyle", "Gar", 6, Kingdom.Kael, false, Size.Medium, "solem gargoyle", "", "Carved rock statue race.", 13, 14, 13, 11, 14, 18, 19, 18, 16, 19),
        new PlayerRaceInfo("satyr", "satyr", "Sat", 4, Kingdom.Kael, false, Size.Medium, "reclusive satyr", "", "Half goat half humanoid.", 14, 13, 13, 13, 12, 19, 18, 18, 18, 17),
        new PlayerRaceInfo("dryad", "dryad", "Dry", 6, Kingdom.Kael, false, Size.Medium, "curious dryad", "", "Simple magical creatures of forest.", 9, 14, 13, 16, 13, 14, 19, 18, 21, 18),
        new PlayerRaceInfo("rakasta", "rakasta", "Rak", 6, Kingdom.Kael, false, Size.Large, "fur covered rakasta", "", "Violent cat like beast.", 15, 13, 11, 12, 14, 20, 18, 16, 17, 19),
        new PlayerRaceInfo("lyscian", "lyscian", "Lys", 4, Kingdom.Kael, false, Size.Small, "sneaky lyscian", "", "Scaley skinned half-humans.", 11, 14, 13, 15, 11, 16, 19, 18, 20, 16),
        new PlayerRaceInfo("orc", "orc", "Orc", 4, Kingdom.Undermountain, false, Size.Medium, "nasty orc", "", "Evil creature of pigman decent.", 15, 12, 11, 13, 14, 20, 17, 16, 18, 19),
        new PlayerRaceInfo("goblin", "goblin", "Gob", 5, Kingdom.Undermountain, false, Size.Medium, "slimy goblin", "", "Small vermin of the dark.", 11, 14, 13, 15, 12, 16, 19, 18, 20, 17),
        new PlayerRaceInfo("skaven", "skaven", "Ska", 6, Kingdom.Undermountain, false, Size.Medium, "filthy skaven", "", "Goblin kin but smaller and stealthy.", 12, 13, 13, 14, 13, 17, 18, 18, 19, 18),
        new PlayerRaceInfo("deugar dwarf", "deugar dwarf", "DDw", 5, Kingdom.Undermountain, false, Size.Medium, "dark skinned deugar dwarf", "", "Corrupt forceful dwarf.", 14, 12, 13, 12, 14, 19, 17, 18, 17, 19),
        new PlayerRaceInfo("githyanki", "githyanki", "Git", 6, Kingdom.Undermountain, false, Size.Large, "evil githyanki", "", "Skeletal warriors of ancient magic.", 15, 11, 11, 14, 14, 20, 16, 16, 19, 19),
        new PlayerRaceInfo("svirfnebli", "svirfnebli", "Svi", 6, Kingdom.Undermountain, false, Size.Medium, "stone svirfnebli", "", "Evil kin to gnomes of stone.", 13, 13, 13, 11, 15, 18, 18, 18, 16, 20),
        new PlayerRaceInfo("illithid", "illithid", "Ill", 6, Kingdom.Undermountain, false, Size.Medium, "mind bending illithid", "", "Squid faced humanoid.", 10, 16, 15, 13, 11, 15, 21, 20, 18, 16),
        new PlayerRaceInfo("nether sprite", "nether sprite", "NSp", 6, Kingdom.Undermountain, false, Size.Small, "ethereal nether sprite", "", "Dark evil sprite.", 9, 15, 14, 15, 10, 14, 20, 19, 20, 15)
    };

    /// <summary>
    /// Maps each name in All to its position. Static field initializers run in textual order, so
    /// this field must stay below All. If it were moved above All, BuildIndex would read a null
    /// array, and the first use of the class would fail with a TypeInitializationException. The
    /// index stores positions, not rows, so TryGet always returns whatever element sits at that
    /// position when it is called. A row renamed or moved after initialization is not re-keyed.
    /// </summary>
    private static readonly Dictionary<string, int> RaceIndexByName = BuildIndex();
    /// <summary>
    /// Follows the same ordering rule as the field above, but for Players. This field must be
    /// initialized after Players, and it is, because it appears later in the file.
    /// </summary>
    private static readonly Dictionary<string, int> PlayerIndexByName = BuildPlayerIndex();

    /// <summary>
    /// Builds the name index for All in one pass from position 0 upward. If two rows share a name,
    /// ignoring case, only the first is kept, so a lookup returns the lower position. For example,
    /// rows "Elf" at 5 and "elf" at 9 would both map to 5. Every name passed in the rows shown is
    /// distinct, so this rule changes no result for them.
    /// </summary>
    private static Dictionary<string, int> BuildIndex()
    {
        // OrdinalIgnoreCase matches by character code while ignoring case under invariant rules
        // rather than the current culture. So "STORM GIANT", "storm giant" and "Storm Giant" all
        // reach the same key on any machine. Passing All.Length as the capacity lets the
        // dictionary take every row without growing while it is filled.
        var index = new Dictionary<string, int>(All.Length, StringComparer.OrdinalIgnoreCase);
        // Walking upward is what lets the first row win in the check below; walking downward would
        // let the last duplicate win instead.
        for (var i = 0; i < All.Length; i++)
        {
            // ContainsKey uses the same case-insensitive comparer, so a name that differs from an
            // earlier one only in case counts as already present and is skipped.
            if (!index.ContainsKey(All[i].Name))
            {
                // Stores the array position, not the row itself, which TryGet reads back from All
                // later.
                index[All[i].Name] = i;
            }
        }

        // An empty All would give an empty index, and every TryGet call would then return false.
        return index;
    }

    /// <summary>
    /// Builds the Players index the same way, except that it writes through the indexer without a
    /// ContainsKey check. A repeated name therefore overwrites the earlier entry and the last row
    /// wins, the opposite of BuildIndex. Neither name column in Players repeats, so the difference
    /// has no effect on the rows shown. The three-letter codes do repeat: "Hum" appears three times
    /// and "Ken" appears on kenku and kender. That is why names, not codes, key the index.
    /// </summary>
    private static Dictionary<string, int> BuildPlayerIndex()
    {
        // Uses the same case-insensitive ordinal comparer as BuildIndex, so player lookups accept
        // any capitalisation. The capacity is preset to the row count.
        var index = new Dictionary<string, int>(Players.Length, StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < Players.Length; i++)
        {
            // The indexer adds a new key or replaces an existing one. Dictionary.Add would throw
            // on a duplicate name, but this line does not.
            index[Players[i].Name] = i;
        }

        // The returned dictionary is never written again; only TryGetPlayerRace reads it.
        return index;
    }

    /// <summary>
    /// Finds a general race by name, ignoring case, and returns true with its row. For example,
    /// TryGet("storm giant", out var r) matches the key "Storm Giant", gets position 11 and returns
    /// All[11]. A null or unknown name returns false.
    /// </summary>
    public static bool TryGet(string? raceName, out RaceInfo info)
    {
        // The null test comes first because Dictionary.TryGetValue throws ArgumentNullException
        // for a null key. Because && short-circuits, a null name never reaches the dictionary and
        // takes the same false path as any unknown name.
        if (raceName is not null && RaceIndexByName.TryGetValue(raceName, out var idx))
        {
            // Reads the row from the array at call time, at the position stored in the index.
            info = All[idx];
            return true;
        }

        // An out parameter must be assigned on every path, so a miss sets info to its default
        // value; the ! only silences the nullable warning. Callers must test the return value
        // before using info.
        info = default!;
        return false;
    }

    /// <summary>
    /// Works like TryGet, but over the Players table and its own index, with the same null handling
    /// and case-insensitive matching. For example, "KENDER" finds the kender row.
    /// </summary>
    public static bool TryGetPlayerRace(string? raceName, out PlayerRaceInfo info)
    {
        // Guards against null before TryGetValue, for the same reason as in TryGet.
        if (raceName is not null && PlayerIndexByName.TryGetValue(raceName, out var idx))
        {
            // Reads the player row from Players at the stored position.
            info = Players[idx];
            return true;
        }

        // Returns the default output on a miss, as in TryGet, so info must not be used when the
        // result is false.
        info = default!;
        return false;
    }

    /// <summary>
    /// Resolves a player race and its general race in one call. The player row is found by name
    /// first. Its RaceName is then passed to TryGet, so the general row is found even when the two
    /// tables capitalise the name differently. The method returns true only when both lookups
    /// succeed. A miss in either lookup gives false with both outputs set to default.
    /// </summary>
    public static bool TryGetPlayerRace(string? raceName, out PlayerRaceInfo player, out RaceInfo race)
    {
        // Because && short-circuits, the second lookup runs only after the first has succeeded, so
        // RaceName is never read from a default player row. On the true path, both out parameters
        // were assigned by the two calls.
        if (TryGetPlayerRace(raceName, out player) && TryGet(player.RaceName, out race))
        {
            return true;
        }

        // If the player row was found but its RaceName is not in All, player already holds that
        // row. Resetting it here means a false result never returns half a pair. race must be set
        // as well, because the failing path may never have reached TryGet.
        player = default!;
        race = default!;
        return false;
    }
}
