using System.Collections.Generic;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Groups
{
    /// <summary>
    /// The follow verb's rules (Wrath's do_follow / add_follower / stop_follower):
    /// who may follow whom, stopping, friendly fire within a group, and followers
    /// released when their master dies.
    /// </summary>
    public static class Following
    {
        /// <summary>
        /// do_follow: a charmed follower never leaves its master, following yourself stops
        /// following, a player flagged against followers refuses, and two players who are
        /// enemies cannot follow one another.
        /// </summary>
        public static FollowError Follow(Character character, Character target, List<string> said = null)
        {
            if (character == null)
            {
                return FollowError.NotHere;
            }

            if (target == null)
            {
                return FollowError.NotHere;
            }

            // A charmed follower with a master cannot follow anyone, itself included.
            if (IsCharmed(character) && character.Master != null)
            {
                return FollowError.RatherFollowMaster;
            }

            // following yourself is a switch-off, not an error
            if (target == character)
            {
                if (character.Master == null)
                {
                    return FollowError.AlreadyYourself;
                }

                Stop(character, said);
                return FollowError.None;
            }

            if (!target.IsNpc && (target.PlayerFlags & PlrFlags.NoFollow) != 0)
            {
                return FollowError.WantsNoFollowers;
            }

            // Clears the NoFollow flag on whoever tries to follow.
            character.PlayerFlags &= ~PlrFlags.NoFollow;

            if (character.Master != null)
            {
                // The old master is dropped before the enemy check, so a refused enemy follow
                // still leaves the character following nobody.
                Stop(character, said);
            }

            if (!character.IsNpc && !target.IsNpc && !SameKingdom(character, target))
            {
                return FollowError.CannotFollowEnemy;
            }

            Add(character, target, said);
            return FollowError.None;
        }

        /// <summary>
        /// add_follower: the master assignment, then the group rule - a follower that is
        /// only a member of a group leaves it. A second add while following is a no-op.
        /// </summary>
        public static void Add(Character follower, Character master, List<string> said = null)
        {
            // Any caller that needs to replace a master must call Stop first.
            if (follower.Master != null)
            {
                // Already following someone: the existing master stays.
                return;
            }

            follower.Master = master;
            LeaveIfMerelyAMember(follower);
            said?.Add("You now follow " + master.Name + ".");
        }

        /// <summary>
        /// Friendly fire: a victim that follows someone and is struck by a member of its
        /// own group stops following. Hitting yourself breaks nothing. Returns true when
        /// a follow broke.
        /// </summary>
        public static bool BreakOnFriendlyFire(
            Character attacker, Character victim, List<string> said = null)
        {
            if (attacker == null || victim == null)
            {
                return false;
            }

            if (ReferenceEquals(attacker, victim))
            {
                return false;
            }

            if (victim.Master == null)
            {
                return false;
            }

            if (!Grouping.IsSameGroup(attacker, victim))
            {
                return false;
            }

            // Stop also releases the charm, so striking your own charmed pet frees it.
            Stop(victim, said);
            return true;
        }

        /// <summary>
        /// stop_follower: the charm is released, the master cleared, and a follower that
        /// is only a member of a group leaves it.
        /// </summary>
        public static void Stop(Character character, List<string> said = null)
        {
            if (character == null || character.Master == null)
            {
                return;
            }

            Character master = character.Master;

            // The charm goes as soon as the follow ends, so a pet that is let go stops being
            // charmed.
            Charming.Release(character);
            character.Master = null;
            LeaveIfMerelyAMember(character);
            said?.Add("You stop following " + master.Name + ".");
        }

        /// <summary>A character in a group it does not lead leaves that group.</summary>
        private static void LeaveIfMerelyAMember(Character character)
        {
            if (character.Group == null)
            {
                return;
            }

            if (character.Group.Leader == character)
            {
                return;
            }

            // The outcome of leaving is not used; a failure to leave goes unreported.
            GroupError error;
            Grouping.Leave(character, out error);
        }

        /// <summary>
        /// A character's death: it stops following its own master, and everyone following
        /// it stops, without a message.
        /// </summary>
        public static void Died(
            Character character, IEnumerable<Character> everyone, List<string> said = null)
        {
            if (character == null)
            {
                return;
            }

            if (character.Master != null)
            {
                Stop(character, said);
            }

            if (everyone == null)
            {
                return;
            }

            // Followers are collected before stopping, as Stop changes the very Master fields
            // being scanned.
            List<Character> followers = new List<Character>();

            foreach (Character other in everyone)
            {
                if (other != null && other.Master == character)
                {
                    followers.Add(other);
                }
            }

            foreach (Character follower in followers)
            {
                // No said list is passed, so followers of the dead get no message.
                Stop(follower);
            }
        }

        /// <summary>Everyone whose master is this character, charmed pets included.</summary>
        public static List<Character> FollowersOf(Character master, IEnumerable<Character> everyone)
        {
            List<Character> followers = new List<Character>();

            if (master == null || everyone == null)
            {
                return followers;
            }

            foreach (Character other in everyone)
            {
                if (other != null && other.Master == master)
                {
                    followers.Add(other);
                }
            }

            return followers;
        }

        /// <summary>The player-facing line for a refused follow; null for None and for the switch-off</summary>
        public static string Say(FollowError error, Character target)
        {
            switch (error)
            {
                case FollowError.FollowWhom:
                    return "Follow whom?";
                case FollowError.NotHere:
                    return "They aren't here.";
                case FollowError.AlreadyYourself:
                    return "You already follow yourself.";
                case FollowError.CannotFollowEnemy:
                    return "You cannot follow the enemy!";
                case FollowError.RatherFollowMaster:
                    return "But you'd rather follow " + (target != null ? target.Name : "your master") + "!";
                case FollowError.WantsNoFollowers:
                    return (target != null ? target.Name : "They") + " doesn't seem to want any followers.";
                default:
                    return null;
            }
        }

        private static bool IsCharmed(Character character)
        {
            return Charming.IsCharmed(character);
        }
        private static bool SameKingdom(Character a, Character b)
        {
            return !Combat.Hostility.AreEnemies(a, b);
        }
    }
}
