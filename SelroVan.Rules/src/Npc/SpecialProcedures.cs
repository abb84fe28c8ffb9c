using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Npc
{
    /// <summary>What a mobile's special procedure decided to cast this round.</summary>
    public struct SpecialCall
    {
        /// <summary>The spell or breath, by canonical name - null when nothing decided.</summary>
        public string Spell;

        /// <summary>The target the special chose, if any - never the mobile itself.</summary>
        public Character Target;

        /// <summary>A room line to show others in the mobile's room, or null.</summary>
        public string ToRoom;

        /// <summary>A line to show the mobile's own target, or null.</summary>
        public string ToTarget;

        /// <summary>Whether the special has anything to cast - false on every no-act path.</summary>
        public bool Acted { get { return Spell != null; } }
    }

    /// <summary>
    /// The mobile's fixed decision procedures - the cast, breath, judge and poison specials, and
    /// the adept's healer casting.
    /// </summary>
    /// <remarks>
    /// Each fighting special picks its opponent by walking the room and taking the first one who is
    /// fighting it and wins a random roll. A mobile never picks itself.
    /// </remarks>
    public static class SpecialProcedures
    {
        /// <summary>How many times the spell pick is rerolled before falling back to the first entry.</summary>
        public const int RerollCeiling = 64;

        /// <summary>The procedures this class gives behaviour to.</summary>
        private static readonly HashSet<string> Known = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "spec_cast_mage", "spec_cast_cleric", "spec_cast_undead", "spec_cast_judge", "spec_cast_adept",
            "spec_breath_any", "spec_breath_fire", "spec_breath_frost", "spec_breath_acid",
            "spec_breath_gas", "spec_breath_lightning", "spec_poison",
        };

        /// <summary>The mage caster list - minimum level and spell.</summary>
        private static readonly (int Level, string Spell)[] Mage =
        {
            (0, "blindness"), (3, "chill touch"), (7, "weaken"), (8, "blindness"), (11, "colour spray"),
            (12, "change sex"), (13, "energy drain"), (15, "fireball"), (15, "fireball"), (15, "fireball"),
            (20, "plague"), (20, "acid blast"), (20, "acid blast"), (20, "acid blast"), (20, "acid blast"), (20, "acid blast"),
        };

        /// <summary>The cleric caster list.</summary>
        private static readonly (int Level, string Spell)[] Cleric =
        {
            (0, "blindness"), (3, "cause serious"), (7, "earthquake"), (9, "cause critical"),
            (10, "dispel evil"), (12, "curse"), (12, "change sex"), (13, "flamestrike"), (15, "harm"),
            (15, "harm"), (15, "harm"), (15, "plague"),
            (16, "dispel magic"), (16, "dispel magic"), (16, "dispel magic"), (16, "dispel magic"),
        };

        /// <summary>The undead caster list.</summary>
        private static readonly (int Level, string Spell)[] Undead =
        {
            (0, "curse"), (3, "weaken"), (6, "chill touch"), (9, "blindness"), (12, "poison"),
            (15, "energy drain"), (18, "harm"), (21, "poison"), (20, "plague"),
            (18, "harm"), (18, "harm"), (18, "harm"), (18, "harm"), (18, "harm"), (18, "harm"), (18, "harm"),
        };

        /// <summary>The adept healer's spells, each with the line the room sees when it is cast.</summary>
        private static readonly (string Spell, string RoomLine)[] Adept =
        {
            ("armor", "$n utters the word 'abrazak'."),
            ("bless", "$n utters the word 'fido'."),
            ("cure blindness", "$n utters the words 'judicandus noselacri'."),
            ("cure light", "$n utters the words 'judicandus dies'."),
            ("cure poison", "$n utters the words 'judicandus sausabru'."),
            ("refresh", "$n utters the word 'candusima'."),
            ("cure disease", "$n utters the words 'judicandus eugzagz'."),
        };

        /// <summary>Whether the mobile has a special procedure this class gives behaviour to.</summary>
        public static bool Has(Character monster)
        {
            // A mobile whose procedure name is not in Known is treated as having no special, so
            // Decide never acts for it.
            return monster != null && monster.IsNpc
                && !string.IsNullOrEmpty(monster.SpecFun)
                && Known.Contains(monster.SpecFun);
        }

        /// <summary>
        /// The decision for this round - the deciding is done here, the casting is the host's.
        /// </summary>
        public static SpecialCall Decide(Character monster, IReadOnlyList<Character> room, IRandomSource random)
        {
            var call = new SpecialCall();

            if (!Has(monster) || room == null || random == null)
            {
                return call;
            }

            // A dead mobile decides nothing, even while it is still listed in the room.
            if (!monster.IsAlive)
            {
                return call;
            }

            switch (monster.SpecFun.ToLowerInvariant())
            {
                case "spec_cast_mage": return CastFromList(monster, room, random, Mage);
                case "spec_cast_cleric": return CastFromList(monster, room, random, Cleric);
                case "spec_cast_undead": return CastFromList(monster, room, random, Undead);
                case "spec_cast_judge": return CastOne(monster, room, random, "high explosive", 2);
                case "spec_cast_adept": return AdeptCast(monster, room, random);
                case "spec_breath_fire": return CastOne(monster, room, random, "fire breath", 3);
                case "spec_breath_frost": return CastOne(monster, room, random, "frost breath", 3);
                case "spec_breath_acid": return CastOne(monster, room, random, "acid breath", 3);
                case "spec_breath_gas": return CastOne(monster, room, random, "gas breath", 3);
                case "spec_breath_lightning": return CastOne(monster, room, random, "lightning breath", 3);
                // For spec_breath_any the breath is rolled before the opponent walk, so that roll
                // is spent even when no opponent is found.
                case "spec_breath_any": return CastOne(monster, room, random, AnyBreath(random), 3);
                case "spec_poison": return Bite(monster, random);
                default: return call;
            }
        }

        /// <summary>spec_breath_any: a 3-bit pick among the five breaths.</summary>
        public static string AnyBreath(IRandomSource random)
        {
            switch (random.Bits(3))
            {
                case 0: return "fire breath";
                // Values 1 and 2 give lightning breath, and 5 to 7 give frost, so out of 8 the
                // odds are fire 1, lightning 2, gas 1, acid 1, frost 3.
                case 1:
                case 2: return "lightning breath";
                case 3: return "gas breath";
                case 4: return "acid breath";
                default: return "frost breath"; // 5, 6 and 7
            }
        }

        /// <summary>
        /// The room walk - the first living character fighting the mobile who wins the roll of
        /// <paramref name="chanceBits"/> bits is the choice.
        /// </summary>
        public static Character PickOpponent(Character monster, IReadOnlyList<Character> room, IRandomSource random, int chanceBits)
        {
            for (var index = 0; index < room.Count; index++)
            {
                var candidate = room[index];

                if (candidate == null || candidate == monster || !candidate.IsAlive)
                {
                    continue;
                }

                // Each fighter who qualifies costs one roll. With 2 bits each has a 1-in-4 chance,
                // so the walk can pass everyone and return null.
                if (candidate.Fighting == monster && random.Bits(chanceBits) == 0)
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>mage/cleric/undead: only while fighting, an opponent from the 2-bit walk and a
        /// spell from the list.</summary>
        private static SpecialCall CastFromList(Character monster, IReadOnlyList<Character> room, IRandomSource random, (int Level, string Spell)[] list)
        {
            var call = new SpecialCall();

            if (monster.Position != Position.Fighting)
            {
                return call;
            }

            var victim = PickOpponent(monster, room, random, 2);

            if (victim == null)
            {
                return call;
            }

            // The spell pick comes after the opponent walk and uses the same random source.
            call.Spell = ChooseFrom(list, monster.Level, random);
            call.Target = victim;
            return call;
        }

        /// <summary>The 4-bit pick, rerolled until the level gate opens, falling back to the first entry.</summary>
        public static string ChooseFrom((int Level, string Spell)[] list, int level, IRandomSource random)
        {
            // The first entry is the fallback, so list[0] should be level 0, or a low-level mobile
            // could cast a spell above its level.
            var spell = list[0].Spell;

            for (var loop = 0; loop < RerollCeiling; loop++)
            {
                // Four bits give 0 to 15, which covers the 16-entry lists exactly; repeated
                // entries weight the odds, e.g. mage acid blast is 5 of 16.
                var pick = random.Bits(4);

                // A pick outside the list reads its last entry.
                if (pick < 0 || pick >= list.Length)
                {
                    // With a list shorter than 16 entries, every pick past the end lands on its
                    // last entry, which adds weight to that entry.
                    pick = list.Length - 1;
                }

                // Entries are not sorted by level (undead has 21 before 20), so each pick is gated
                // on its own level.
                if (level >= list[pick].Level)
                {
                    return list[pick].Spell;
                }
            }

            return spell;
        }

        /// <summary>judge/breath: one opponent per round, one fixed spell.</summary>
        private static SpecialCall CastOne(Character monster, IReadOnlyList<Character> room, IRandomSource random, string spell, int chanceBits)
        {
            var call = new SpecialCall();

            if (monster.Position != Position.Fighting)
            {
                return call;
            }

            var victim = PickOpponent(monster, room, random, chanceBits);

            if (victim == null)
            {
                return call;
            }

            call.Spell = spell;
            call.Target = victim;
            return call;
        }

        /// <summary>
        /// The healer's beat: above sleeping, the first living other character in the room who wins
        /// a 1-bit roll, and a 4-bit pick among the spells - a pick past the table casts nothing.
        /// </summary>
        private static SpecialCall AdeptCast(Character monster, IReadOnlyList<Character> room, IRandomSource random)
        {
            var call = new SpecialCall();

            // The healer acts while resting or above, including mid-fight, but not while sleeping
            // or lower.
            if (monster.Position <= Position.Sleeping)
            {
                return call;
            }

            Character victim = null;

            for (var index = 0; index < room.Count; index++)
            {
                var candidate = room[index];

                if (candidate == null || candidate == monster || !candidate.IsAlive)
                {
                    continue;
                }

                // Each living candidate has a 1-in-2 chance, so in a room with one other the
                // healer acts about half the time.
                if (random.Bits(1) != 0)
                {
                    continue;
                }

                victim = candidate;
                break;
            }

            if (victim == null)
            {
                return call;
            }

            var pick = random.Bits(4);

            // Picks 7 to 15 have no entry, so on a chosen target the healer casts only 7 times in
            // 16.
            if (pick < 0 || pick >= Adept.Length)
            {
                return call;
            }

            call.Spell = Adept[pick].Spell;
            call.Target = victim;
            // Only $n is filled in here; the room line carries no other cipher.
            call.ToRoom = Adept[pick].RoomLine.Replace("$n", monster.Name);
            return call;
        }

        /// <summary>spec_poison: a level-scaled percentage gate and no walk - the target is just the fight's.</summary>
        private static SpecialCall Bite(Character monster, IRandomSource random)
        {
            var call = new SpecialCall();

            if (monster.Position != Position.Fighting || monster.Fighting == null)
            {
                return call;
            }

            // The bite succeeds when the roll is at most twice the level: at level 10, rolls up to
            // 20 bite.
            if (random.Percent() > 2 * monster.Level)
            {
                return call;
            }

            var victim = monster.Fighting;
            call.Spell = "poison";
            call.Target = victim;
            call.ToRoom = BiteRoom.Replace("$n", monster.Name).Replace("$N", victim.Name);
            call.ToTarget = BiteVictim.Replace("$n", monster.Name);
            return call;
        }

        /// <summary>"You bite $N!" - the biter's own view.</summary>
        public const string BiteActor = "You bite $N!";

        /// <summary>The room's view.</summary>
        public const string BiteRoom = "$n bites $N!";

        /// <summary>"$n bites you!".</summary>
        public const string BiteVictim = "$n bites you!";
    }
}
