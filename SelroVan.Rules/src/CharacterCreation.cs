using System.Collections.Generic;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules
{
    /// <summary>
    /// The validation a character-creation dialogue applies before a character is
    /// allowed into existence, and the race and pool setup of a new character.
    /// </summary>
    public static class CharacterCreation
    {
        /// <summary>
        /// Shortest character name permitted, in letters.
        /// </summary>
        public const int NameMinLength = 3;

        /// <summary>
        /// Longest character name permitted, in letters.
        /// </summary>
        public const int NameMaxLength = 12;

        /// <summary>
        /// Character slots per account.
        /// </summary>
        public const int MaxCharactersPerAccount = 8;

        /// <summary>
        /// Maximum stamina used while no permanent move has been set.
        /// </summary>
        public const int FallbackMaxStamina = 100;

        /// <summary>
        /// Maximum health used while PermHit is still zero.
        /// </summary>
        public const int FallbackPermHit = 20;

        public const int StartingHit = 30;
        public const int StartingTrains = 3;

        public const int StartingMana = 100;

        public const int StartingMove = 100;

        /// <summary>
        /// Validates a requested character name against the rules above and,
        /// independently of them, whether the name is already taken.
        /// </summary>
        public static CreationError ValidateName(string name, bool nameTaken)
        {
            // A whitespace-only name reports as empty rather than as non-letters.
            if (string.IsNullOrWhiteSpace(name))
            {
                return CreationError.NameEmpty;
            }

            // Length is checked before letters, so a short name with digits reports too short.
            if (name.Length < NameMinLength)
            {
                return CreationError.NameTooShort;
            }

            if (name.Length > NameMaxLength)
            {
                return CreationError.NameTooLong;
            }

            // Letters only: ASCII A-Z and a-z.
            foreach (char c in name)
            {
                if (!IsAsciiLetter(c))
                {
                    return CreationError.NameNotLetters;
                }
            }

            // Reserved names are matched exactly, ignoring case.
            foreach (string reserved in ReservedNames)
            {
                if (string.Equals(name, reserved, System.StringComparison.OrdinalIgnoreCase))
                {
                    return CreationError.NameReserved;
                }
            }

            // The taken check comes last, so a reserved or malformed name reports that fault even
            // if also taken.
            return nameTaken ? CreationError.NameTaken : CreationError.None;
        }

        private static bool IsAsciiLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        /// <summary>
        /// Reserved names, matched exactly and case-insensitively.
        /// </summary>
        private static readonly string[] ReservedNames =
        {
            "all", "self", "someone", "something", "none", "nobody",
            "immortal", "imm", "god", "gods",
            "admin", "administrator", "system", "server", "console", "staff"
        };

        /// <summary>
        /// Verifies a requested class is present in the class table.
        /// </summary>
        public static CreationError ValidateClass(string className)
        {
            // Matching rules for the class name are those of ClassTable.TryGet.
            return ClassTable.TryGet(className, out _) ? CreationError.None : CreationError.UnknownClass;
        }

        /// <summary>
        /// Verifies a requested class is known and available to a kingdom.
        /// </summary>
        public static CreationError ValidateClass(string className, Kingdom kingdom)
        {
            // An unknown class reports UnknownClass before any kingdom check.
            if (ValidateClass(className) != CreationError.None)
            {
                return CreationError.UnknownClass;
            }

            return ClassKingdoms.IsAvailable(className, kingdom)
                ? CreationError.None
                : CreationError.ClassWrongKingdom;
        }

        /// <summary>
        /// Verifies a requested race is a selectable principal race belonging to a
        /// kingdom, and to the requested kingdom where one is given.
        /// </summary>
        public static CreationError ValidateRace(string raceName, Kingdom kingdom)
        {
            if (!RaceTable.TryGetPlayerRace(raceName, out PlayerRaceInfo player, out RaceInfo definition))
            {
                return CreationError.UnknownRace;
            }

            if (!definition.PlayerSelectable)
            {
                return CreationError.RaceNotSelectable;
            }

            // Remort races exist in the player table but cannot be chosen at creation.
            if (player.IsRemort)
            {
                return CreationError.RaceNotSelectable;
            }

            // A race of no kingdom cannot be chosen, even when no kingdom is requested.
            if (player.Kingdom == Kingdom.None)
            {
                return CreationError.RaceNotSelectable;
            }

            // Kingdom.None means no restriction here.
            if (kingdom != Kingdom.None && player.Kingdom != kingdom)
            {
                return CreationError.RaceWrongKingdom;
            }

            return CreationError.None;
        }

        /// <summary>
        /// Sets the character's race and its base stats from the race table, then
        /// applies the race's traits. False when the character is missing or the
        /// race is not a player race.
        /// </summary>
        public static bool ApplyRace(Character character, string raceName)
        {
            if (character == null)
            {
                return false;
            }

            if (!RaceTable.TryGetPlayerRace(raceName, out PlayerRaceInfo player, out _))
            {
                return false;
            }

            // Stores the table's spelling of the race, not the caller's.
            character.RaceName = player.Name;
            for (int i = 0; i < Character.StatCount; i++)
            {
                Stat stat = (Stat)i;
                character.SetBaseStat(stat, player.BaseStat(stat));
            }

            // ApplyRaceTraits looks the race up again by the stored name, so that name must match
            // the table.
            return ApplyRaceTraits(character);
        }

        /// <summary>
        /// Gives a new character its starting permanent pools.
        /// </summary>
        public static void ApplyStartingPools(Character character)
        {
            if (character == null)
            {
                return;
            }

            character.PermHit = StartingHit;
            character.PermMana = StartingMana;
            character.PermMove = StartingMove;
        }

        /// <summary>
        /// Sets the maximum pools from the permanent ones, falling back where
        /// health or move has not been set.
        /// </summary>
        public static void ApplyBasePools(Character character)
        {
            if (character == null)
            {
                return;
            }

            // A zero permanent health falls back to 20; zero or negative mana is kept as is.
            character.MaxHealth = character.PermHit > 0 ? character.PermHit : FallbackPermHit;
            character.MaxMana = character.PermMana;
            character.MaxStamina = character.PermMove > 0 ? character.PermMove : FallbackMaxStamina;
        }

        /// <summary>
        /// Applies the size, natural affects and resistances of the character's race.
        /// </summary>
        public static bool ApplyRaceTraits(Character character)
        {
            if (character == null)
            {
                return false;
            }

            if (!RaceTable.TryGetPlayerRace(character.RaceName, out PlayerRaceInfo player, out RaceInfo definition))
            {
                return false;
            }

            character.Size = player.Size;
            character.RaceAffects = definition.Affects;
            character.RaceImmune = definition.Immune;
            character.RaceResist = definition.Resist;
            character.RaceVulnerable = definition.Vulnerable;
            // The cache must be rebuilt after the race sets change, or AffectedBy and the
            // resistances keep the old race.
            character.RecomputeAffectCache();
            return true;
        }

        /// <summary>
        /// Resolves the starting kingdom: an explicit choice wins, and otherwise the
        /// race's own kingdom does, or None for an unknown race.
        /// </summary>
        public static Kingdom ResolveKingdom(Kingdom requested, string raceName)
        {
            if (requested != Kingdom.None)
            {
                return requested;
            }

            return RaceTable.TryGetPlayerRace(raceName, out PlayerRaceInfo player, out _)
                ? player.Kingdom
                : Kingdom.None;
        }

        /// <summary>
        /// The alignment a fresh character starts with: its kingdom's.
        /// </summary>
        public static int StartingAlignment(Kingdom requested, string raceName)
        {
            return KingdomTable.StartingAlignment(ResolveKingdom(requested, raceName));
        }

        /// <summary>
        /// The principal races offered to choose from: not a remort branch and
        /// belonging to a kingdom, optionally restricted to one kingdom.
        /// </summary>
        public static List<PlayerRaceInfo> SelectableRaces(Kingdom kingdom)
        {
            var races = new List<PlayerRaceInfo>();

            foreach (PlayerRaceInfo race in RaceTable.Players)
            {
                if (!race.IsRemort
                    && race.Kingdom != Kingdom.None
                    && (kingdom == Kingdom.None || race.Kingdom == kingdom))
                {
                    races.Add(race);
                }
            }

            return races;
        }

        /// <summary>
        /// The starting weapons a class may choose at a level. A class without
        /// taught skill levels may choose any; otherwise a weapon counts only if its
        /// skill can be learned by the class and is taught at or below the level.
        /// </summary>
        public static List<string> SelectableWeapons(string className, int level = 1)
        {
            var weapons = new List<string>();
            // Classes absent from the skill-level table take the unrestricted path below.
            bool taught = ClassSkillLevels.IndexOf(className) >= 0;

            foreach (string candidate in Items.Outfit.Weapons)
            {
                if (!taught)
                {
                    weapons.Add(candidate);
                    continue;
                }

                string skill = Items.Outfit.SkillFor(candidate);
                // A weapon with no skill is left out for a taught class.
                if (skill != null
                    && ClassSkillAccess.CanEverLearn(className, skill)
                    && ClassSkillLevels.TryGetLevel(className, skill, out int taughtAt)
                    && level >= taughtAt)
                {
                    weapons.Add(candidate);
                }
            }

            return weapons;
        }

        public static CreationError ValidateWeapon(string weapon, string className)
        {
            // No choice is valid; ResolveWeapon turns it into the sword.
            if (string.IsNullOrEmpty(weapon))
            {
                return CreationError.None;
            }

            // Zero from StarterItem marks a name that is not a starter weapon.
            if (Items.Outfit.StarterItem(weapon) == 0)
            {
                return CreationError.UnknownWeapon;
            }

            // Checked at level 1, the creation level, whatever the character's later level.
            foreach (string allowed in SelectableWeapons(className))
            {
                if (string.Equals(allowed, weapon, System.StringComparison.OrdinalIgnoreCase))
                {
                    return CreationError.None;
                }
            }

            return CreationError.WeaponWrongClass;
        }

        /// <summary>
        /// The chosen weapon, or the sword where none was chosen.
        /// </summary>
        public static string ResolveWeapon(string weapon)
        {
            return string.IsNullOrEmpty(weapon) ? "sword" : weapon;
        }

        /// <summary>
        /// Confirms the account has a free character slot.
        /// </summary>
        public static CreationError ValidateSlotAvailable(int existingCharacterCount)
        {
            // A count of 8 or more is refused.
            return existingCharacterCount < MaxCharactersPerAccount
                ? CreationError.None
                : CreationError.TooManyCharacters;
        }

        /// <summary>Renders a CreationError in player-facing words.</summary>
        public static string Describe(CreationError error)
        {
            switch (error)
            {
                case CreationError.None:
                    return "";
                case CreationError.NameEmpty:
                    return "You must choose a name.";
                case CreationError.NameTooShort:
                    return $"Names must be at least {NameMinLength} letters.";
                case CreationError.NameTooLong:
                    return $"Names may be at most {NameMaxLength} letters.";
                case CreationError.NameNotLetters:
                    return "Names may contain letters only.";
                case CreationError.NameReserved:
                    return "That name is reserved.";
                case CreationError.NameTaken:
                    return "That name is already taken.";
                case CreationError.UnknownClass:
                    return "That is not a class you can play.";
                case CreationError.UnknownRace:
                    return "That is not a race you can play.";
                case CreationError.RaceNotSelectable:
                    return "That race is not available to players.";
                case CreationError.RaceWrongKingdom:
                    return "That race does not belong to your kingdom.";
                case CreationError.ClassWrongKingdom:
                    return "Your kingdom has no such calling.";
                case CreationError.TooManyCharacters:
                    return $"An account may hold at most {MaxCharactersPerAccount} characters.";
                case CreationError.UnknownWeapon:
                    return "That is not a weapon you can start with.";
                case CreationError.WeaponWrongClass:
                    return "Your class was never taught that weapon.";
                default:
                    return "That character cannot be created.";
            }
        }
    }
}
