using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Commands
{
    /// <summary>
    /// The command `advance &lt;player&gt; &lt;level&gt;`: set another player's level, up to the
    /// actor's own trust, and tell her.
    ///
    /// Raising climbs the ladder one level at a time; lowering first resets the player to level
    /// one and then climbs back up to the level asked for.
    /// </summary>
    public static class AdvanceVerb
    {
        public const string Syntax = "Syntax: advance <char> <level>.";

        public const string NotHere  = "That player is not here.";
        public const string NotOnNpcs = "Not on NPC's.";

        /// <summary>Said when the level asked for is above the actor's trust.</summary>
        public const string BeyondTrust      = "Limited to your trust level.";

        /// <summary>What the actor is told on a raise.</summary>
        public const string Raising          = "Raising a player's level!";

        /// <summary>What the actor is told on a lowering.</summary>
        public const string Lowering         = "Lowering a player's level!";

        /// <summary>The line the advanced is told on a raise.</summary>
        public const string RaisedAtYou      = "**** OOOOHHHHHHHHHH  YYYYEEEESSS ****";

        /// <summary>The line the lowered is told.</summary>
        public const string LoweredAtYou     = "**** OOOOHHHHHHHHHH  NNNNOOOO ****";

        /// <summary>Said when the level asked for is out of range.</summary>
        public static string BadLevel        => "Level must be 1 to 75.";

        /// <summary>'You are now level N.' -- what the advanced is finally told.</summary>
        public static string NowLevel(int level) { return $"You are now level {level}."; }

        /// <summary>
        /// Advances a player as <paramref name="actor"/> asks in <paramref name="argument"/>. The
        /// result is what the actor is told, in the order told. What the advanced player is told
        /// is appended to <paramref name="told"/> when one is given, in the same order.
        /// </summary>
        public static List<string> Advance(
            Character actor,
            string argument,
            IEnumerable<Character> everyone,
            IRandomSource random,
            List<Told> told = null)
        {
            var said = new List<string>();
            if (actor == null)
                return said;

            // Only the first two words count; anything after the level is ignored.
            string[] words = (argument ?? "").Trim().Split(
                new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || !int.TryParse(words[1], out int level))
            {
                said.Add(Syntax);
                return said;
            }

            Character victim = Find(everyone, words[0]);
            if (victim == null)
            {
                said.Add(NotHere);
                return said;
            }

            if (victim.IsNpc)
            {
                said.Add(NotOnNpcs);
                return said;
            }

            // The level range is checked before trust, so out-of-range levels report BadLevel even
            // beyond trust.
            if (level < 1 || level > 75)
            {
                said.Add(BadLevel);
                return said;
            }

            if (level > Interpreter.TrustOf(actor))
            {
                said.Add(BeyondTrust);
                return said;
            }

            // Asking for the current level counts as lowering, so the player is reset and climbed
            // back to the same level.
            bool lowering = level <= victim.Level;
            said.Add(lowering ? Lowering : Raising);
            Tell(told, victim, lowering ? LoweredAtYou : RaisedAtYou);

            if (lowering)
                ResetToFirstLevel(victim, random);

            while (victim.Level < level)
            {
                // Level is raised before AdvanceLevel runs, so that call sees the new level.
                victim.Level += 1;
                SelroVan.Rules.Progression.Levelling.AdvanceLevel(victim, random);
            }

            Tell(told, victim, NowLevel(victim.Level));

            // experience is set to the start of the level the victim has
            victim.Experience = SelroVan.Rules.Progression.Levelling.ExperienceForLevel(Math.Max(1, victim.Level));

            ClearTrust(victim);
            return said;
        }

        /// <summary>
        /// Clears the victim's trust, except in test mode.
        /// </summary>
        private static void ClearTrust(Character victim)
        {
            if (GameSettings.Mode == GameMode.Test)
                return;

            victim.Trust = 0;
        }

        /// <summary>
        /// Resets an advanced-down player to level one: thirty permanent hit points, a hundred
        /// each of permanent mana and moves, the base pools reapplied and filled. The trainings
        /// she already had survive the reset.
        /// </summary>
        private static void ResetToFirstLevel(Character victim, IRandomSource random)
        {
            // Trains are saved before the reset and put back after, so base pool setup cannot
            // change them.
            int trains = victim.Trains;
            victim.Level = 1;
            victim.PermHit = 30;
            victim.PermMana = 100;
            victim.PermMove = 100;
            CharacterCreation.ApplyBasePools(victim);
            victim.Health = victim.MaxHealth;
            victim.Mana = victim.MaxMana;
            victim.Stamina = victim.MaxStamina;
            victim.Trains = trains;
        }

        /// <summary>
        /// Finds a character by a case-insensitive name prefix -- the first match wins, player
        /// name and mob name alike.
        /// </summary>
        private static Character Find(IEnumerable<Character> everyone, string name)
        {
            if (everyone == null || string.IsNullOrWhiteSpace(name))
                return null;

            foreach (Character character in everyone)
            {
                if (character?.Name == null)
                    continue;

                // The first prefix match in enumeration order wins, so a short name can pick
                // someone other than intended.
                if (character.Name.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                    return character;
            }

            return null;
        }

        private static void Tell(List<Told> told, Character who, string line)
        {
            told?.Add(new Told { Who = who, Line = line });
        }

        public struct Told
        {
            public Character Who;
            public string Line;
        }
    }
}
