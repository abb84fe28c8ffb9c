using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Groups
{
    /// <summary>
    /// A group of players, at most <see cref="MaxSize"/> of them including its leader.
    /// </summary>
    public class PlayerGroup
    {
        /// <summary>How many players one group holds, the leader included.</summary>
        public const int MaxSize = 6;

        /// <summary>The player who formed the group, and who runs it.</summary>
        public Character Leader { get; private set; }

        /// <summary>The players in the group, leader included; the leader comes first.</summary>
        public IReadOnlyList<Character> Members => members;
        private readonly List<Character> members = new List<Character>();

        public int Count => members.Count;

        public bool IsFull => members.Count >= MaxSize;

        public PlayerGroup(Character leader)
        {
            Leader = leader;
            // The leader always sits at index 0, which is why Members lists her first.
            members.Add(leader);
        }

        public bool Contains(Character character)
        {
            return character != null && members.Contains(character);
        }

        internal void Add(Character character)
        {
            // Duplicates are ignored, so Count stays a count of distinct members.
            if (character != null && !members.Contains(character))
                members.Add(character);
        }

        internal void Remove(Character character)
        {
            // Remove does not change Leader; removing the leader leaves Leader pointing at a
            // non-member.
            members.Remove(character);
        }

        /// <summary>The group's combined levels, as <see cref="LevelsOf"/> counts them.</summary>
        public int TotalLevels => LevelsOf(members);

        /// <summary>
        /// The combined levels of <paramref name="characters"/>: a player counts her full level,
        /// an NPC half of it.
        /// </summary>
        public static int LevelsOf(IEnumerable<Character> characters)
        {
            int levels = 0;
            foreach (Character character in characters)
            {
                if (character != null)
                    levels += character.IsNpc ? character.Level / 2 : character.Level;
            }

            return levels;
        }
    }
}
