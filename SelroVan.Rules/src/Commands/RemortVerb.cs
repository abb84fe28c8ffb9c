using System;
using System.Collections.Generic;
using SelroVan.Rules.Progression;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// REMORT &lt;RACE&gt; — a level-50 mortal folds back to level 6 as a remort
    /// race, and logs back in. Pure result (results style — no sockets, no
    /// files, no disconnects); the command layer sends the lines, saves the
    /// character, and closes the connection.
    /// </summary>
    public static class RemortVerb
    {
        /// <summary>
        /// Remort is gated on this exact level; a character below it gets TooLowLevel and nothing
        /// else changes.
        /// </summary>
        public const int RequiredLevel = 50;
        /// <summary>
        /// Apply drops the character to this level and sets experience to the amount for it.
        /// </summary>
        public const int NewLevel = 6;
        public const int NewHealth = 140;
        public const int NewMana = 180;
        public const int NewMove = 130;

        public const string RemortIntoWhat = "Remort into what ?";
        public const string EvilChoices =
            "Your choices: Balrog, Vampire, Demon Spawn, Shadow.";
        public const string GoodChoices =
            "Your choices: Storm Giant, Phoenix, Aratar, High Elf, Mhrynn, Aiel.";
        public const string NotAValidChoice = "Not a valid choice.";
        public const string AlreadyMorted = "You have already morted once.";
        public const string TooLowLevel = "You must be level 50 to remort.";

        /// <summary>The transformation, verbatim — each line is held a beat.</summary>
        public static readonly string[] Transformation =
        {
            "The power of the gods takes hold of you.",
            "Your flesh peels from your body and burns to the ground.",
            "Your mind is blanked by powerfull magic.",
            "Thoughts fade... You feel...... ",
            "Awaken... You have become a new race."
        };

        /// <summary>
        /// {0} is filled with the new race's table name, not the text the player typed.
        /// </summary>
        public const string TruePowerOf = "You now sense the true power of a {0}.";
        public const string MustLogOut =
            "You must be logged out to reset your charcter..";
        public const string LogBackIn = "Please log back in now!!";

        /// <summary>
        /// Whether the race fits the character's side: evil races for
        /// undermountain, good races for the rest. Remorting never crosses that
        /// line.
        /// </summary>
        public static bool MayBecome(Character who, PlayerRaceInfo race)
        {
            // A race that is not flagged remort is never a valid choice, whatever its side.
            if (who == null || !race.IsRemort) return false;
            // Undermountain characters may only take Undermountain races, and everyone else may
            // take any remort race outside it.
            if (who.Kingdom == Kingdom.Undermountain)
                return race.Kingdom == Kingdom.Undermountain;
            return race.Kingdom != Kingdom.Undermountain;
        }

        /// <summary>The races this character may remort into.</summary>
        public static List<PlayerRaceInfo> ChoicesFor(Character who)
        {
            var choices = new List<PlayerRaceInfo>();
            if (who == null) return choices;
            // The result keeps the table's order.
            foreach (PlayerRaceInfo race in RaceTable.Players)
                if (MayBecome(who, race))
                    choices.Add(race);
            return choices;
        }

        /// <summary>A character keeps the race they remorted into.</summary>
        public static bool HasAlreadyMorted(Character who) =>
            who != null && RaceTable.TryGetPlayerRace(who.RaceName, out PlayerRaceInfo current, out _) && current.IsRemort;

        /// <summary>
        /// Performs the remort: health, mana, move and level back to remort
        /// values, the new race, and the experience of the new level.
        /// </summary>
        public static RemortResult Remort(Character who, string argument)
        {
            var result = new RemortResult { Said = new List<string>() };
            // NPCs and null characters get an empty result with no lines at all.
            if (who == null || who.IsNpc) return result;
            if (who.Level < RequiredLevel)
            {
                result.Said.Add(TooLowLevel);
                return result;
            }

            if (string.IsNullOrWhiteSpace(argument))
            {
                result.Said.Add(RemortIntoWhat);
                // The listed choices are fixed text per side and are not built from ChoicesFor.
                result.Said.Add(who.Kingdom == Kingdom.Undermountain ? EvilChoices : GoodChoices);
                return result;
            }

            // The race is checked before the already-morted test, so an invalid name is reported
            // even to someone who has already remorted.
            if (!RaceTable.TryGetPlayerRace(argument.Trim(), out PlayerRaceInfo into, out _) ||
                !MayBecome(who, into))
            {
                result.Said.Add(NotAValidChoice);
                return result;
            }
            if (HasAlreadyMorted(who))
            {
                result.Said.Add(AlreadyMorted);
                return result;
            }

            // Apply runs only after every check has passed, so a refused remort leaves the
            // character untouched.
            Apply(who, into);

            result.Said.AddRange(Transformation);
            result.Said.Add(string.Format(TruePowerOf, into.Name));
            result.Said.Add(MustLogOut);
            result.Said.Add(LogBackIn);
            result.Remorted = true;
            // The caller has to save and disconnect; the new maximums are only written here.
            result.LogOutNow = true;
            return result;
        }

        /// <summary>
        /// The fold: health, mana and move rebuild on the remort bases, the
        /// level drops to six, the race changes, and the experience is set to
        /// that of level six before the affect cache is refreshed.
        /// </summary>
        private static void Apply(Character who, PlayerRaceInfo into)
        {
            // Perm, max and current values are all set together, so no pool is left above its new
            // maximum.
            who.Level = NewLevel;
            who.PermHit = NewHealth;
            who.MaxHealth = NewHealth;
            who.Health = NewHealth;
            who.PermMana = NewMana;
            who.MaxMana = NewMana;
            who.Mana = NewMana;
            who.PermMove = NewMove;
            who.MaxStamina = NewMove;
            who.Stamina = NewMove;
            who.RaceName = into.Name;

            who.Experience = Levelling.ExperienceForLevel(NewLevel);
            // This runs last so the cache is rebuilt on the new race and level.
            who.RecomputeAffectCache();
        }
    }
}
