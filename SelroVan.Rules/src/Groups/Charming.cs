using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Groups
{
    /// <summary>
    /// Charm person and the caps on how many companions a master may hold. Binding makes
    /// the companion follow the master and joins it to the master's group.
    /// </summary>
    public static class Charming
    {
        public const string CharmSkill = "charm person";

        /// <summary>one charmed pet per this many caster levels</summary>
        public const int CharmPerLevels = 20;

        /// <summary>a servant per this many caster levels</summary>
        public const int ServantPerLevels = 10;

        /// <summary>a guardian per this many caster levels</summary>
        public const int GuardianPerLevels = 25;

        /// <summary>a zombie per this many caster levels</summary>
        public const int ZombiePerLevels = 20;

        public static bool IsCharmed(Character character)
        {
            return character != null && (character.AffectedBy & AffFlags.Charm) != 0;
        }

        /// <summary>
        /// The cap test: one more than the matching charmed followers of the master is past
        /// level / perLevels. npcOnly counts only NPCs; vnum 0 is any. One more because the
        /// candidate himself is counted.
        /// </summary>
        public static bool WouldExceedCap(
            Character master, IReadOnlyList<Character> population, int perLevels, bool npcOnly = false, int vnum = 0)
        {
            // Bad input counts as over the cap, so callers refuse rather than bind.
            if (master == null || population == null || perLevels <= 0)
            {
                return true;
            }

            int count = 1;

            foreach (Character affected in population)
            {
                if (affected == null)
                {
                    continue;
                }

                if (npcOnly && !affected.IsNpc)
                {
                    continue;
                }

                if (vnum != 0 && affected.MobVnum != vnum)
                {
                    continue;
                }

                if (!IsCharmed(affected) || affected.Master != master)
                {
                    continue;
                }

                count++;
            }

            // Integer division: a level 39 master with a per of 20 gets one slot, so a second
            // candidate exceeds it.
            return count > master.Level / perLevels;
        }

        /// <summary>
        /// spell_charm_person: the pet follows the master, gets a timed charm affect lasting a
        /// fuzzed level/4, and joins the master's group.
        /// </summary>
        public static void BindWithAffect(
            Character pet, Character master, int level, IRandomSource random, List<string> said = null)
        {
            if (pet == null || master == null || random == null)
            {
                return;
            }

            // A pet that already follows someone stops first.
            if (pet.Master != null)
            {
                Following.Stop(pet, said);
            }

            Following.Add(pet, master, said);

            Affects.Add(pet, new CharacterAffect
            {
                Where = 0,
                Type = SpellTable.IndexOf(CharmSkill),
                Level = level,
                TimeRemaining = Affects.DurationToSeconds(random.Fuzzy(level / 4)),
                Location = ApplyLocation.None,
                Modifier = 0,
                Bitvector = (int)AffFlags.Charm
            });

            Lead(pet, master);
        }

        /// <summary>Sets the charm flag for good, with no timed affect, and binds the pet to the master.</summary>
        public static void BindPermanently(Character pet, Character master, List<string> said = null)
        {
            if (pet == null || master == null)
            {
                return;
            }

            if (pet.Master != null)
            {
                Following.Stop(pet, said);
            }

            // SelfAffects has no timer, so this charm lasts until Release or Stop clears it.
            pet.SelfAffects |= AffFlags.Charm;
            pet.RecomputeAffectCache();

            Following.Add(pet, master, said);
            Lead(pet, master);
        }

        /// <summary>
        /// Binds without a charm: the pet follows the master and joins the master's group.
        /// </summary>
        public static void BindUncharmed(Character pet, Character master, List<string> said = null)
        {
            if (pet == null || master == null)
            {
                return;
            }

            if (pet.Master != null)
            {
                Following.Stop(pet, said);
            }

            Following.Add(pet, master, said);
            Lead(pet, master);
        }

        /// <summary>Removes the charm: the flag and the timed affect both go</summary>
        public static void Release(Character character)
        {
            if (character == null)
            {
                return;
            }

            character.SelfAffects &= ~AffFlags.Charm;

            // Strip is taken to refresh the cache itself when it removes something; when it
            // removes nothing the cache is refreshed here.
            if (Affects.Strip(character, SpellTable.IndexOf(CharmSkill)) == 0)
            {
                // No affect left to run the refresh through - the flag still moved.
                character.RecomputeAffectCache();
            }
        }

        /// <summary>Adds the pet to the master's group.</summary>
        private static void Lead(Character pet, Character master)
        {
            Grouping.Conscript(master, pet);
        }
    }
}
