using System;
using System.Collections.Generic;
using SelroVan.Rules.Combat;

namespace SelroVan.Rules.Groups
{
    /// <summary>
    /// The group commands -- invitation, acceptance, refusal, leaving and disbanding.
    /// </summary>
    public static class Grouping
    {
        /// <summary>
        /// Whether two characters are in the same group. A character is always in the same group
        /// as herself.
        /// </summary>
        public static bool IsSameGroup(Character a, Character b)
        {
            if (a == null || b == null)
                return false;

            if (ReferenceEquals(a, b))
                return true;

            // Two ungrouped characters are never in the same group, even though both have a null
            // group.
            return a.Group != null && ReferenceEquals(a.Group, b.Group);
        }

        /// <summary>Everyone in <paramref name="character"/>'s group, led or not; herself alone if she is not in one.</summary>
        public static IReadOnlyList<Character> MembersWith(Character character)
        {
            if (character == null)
                return Array.Empty<Character>();

            // The ungrouped case builds a new one-element array on each call.
            return character.Group == null
                ? (IReadOnlyList<Character>)new[] { character }
                : character.Group.Members;
        }

        /// <summary>
        /// Whether <paramref name="leader"/> may invite <paramref name="target"/> to her group, and
        /// the outcome the command would produce if she did.
        /// </summary>
        /// <remarks>
        /// A person may not invite herself, which is reported as no such player.
        /// An invite already out, or a person already in a group, is refused before fullness is
        /// ever asked about.
        /// </remarks>
        public static GroupError CanInvite(Character leader, Character target)
        {
            if (leader == null || target == null)
                return GroupError.NoSuchPlayer;

            // Inviting oneself gives the same answer as a missing player, so no distinct error
            // shows.
            if (ReferenceEquals(leader, target))
                return GroupError.NoSuchPlayer;

            // NPCs, the dead and enemies all read as no such player.
            if (target.IsNpc || !target.IsAlive || Hostility.AreEnemies(leader, target))
                return GroupError.NoSuchPlayer;

            // A leader with no group may still invite; the group is made only on acceptance.
            if (leader.Group != null && !ReferenceEquals(leader.Group.Leader, leader))
                return GroupError.NotLeader;

            if (target.Group != null)
                return GroupError.AlreadyGrouped;

            if (target.PendingInvite != null)
                return GroupError.AlreadyInvited;

            if (leader.Group != null && leader.Group.IsFull)
                return GroupError.GroupFull;

            return GroupError.None;
        }

        /// <summary>
        /// Issues an invitation, recording it against the invitee -- and does nothing at all when
        /// <see cref="CanInvite"/> refuses: a refused invite overwrites nothing.
        /// </summary>
        public static GroupError Invite(Character leader, Character target)
        {
            GroupError refused = CanInvite(leader, target);
            if (refused != GroupError.None)
                return refused;

            target.PendingInvite = leader;
            return GroupError.None;
        }

        /// <summary>
        /// Accepts the outstanding invitation, creating the inviter's group first if she has none.
        /// </summary>
        /// <remarks>
        /// The invitation is taken whether or not the acceptance is refused: it is spent the moment
        /// it is accepted, and has to be sent again to be tried a second time.
        /// </remarks>
        public static GroupError Accept(Character invitee)
        {
            if (invitee == null || invitee.PendingInvite == null)
                return GroupError.NoInvitation;

            Character inviter = invitee.PendingInvite;
            // The invite is cleared before any check, so every refusal below still uses it up.
            invitee.PendingInvite = null;

            if (invitee.Group != null)
                return GroupError.AlreadyGrouped;

            // The inviter is checked again here, because her state may have changed since the
            // invite was sent.
            if (!inviter.IsAlive || inviter.IsNpc || Hostility.AreEnemies(inviter, invitee))
                return GroupError.NoSuchPlayer;

            if (inviter.Group != null && !ReferenceEquals(inviter.Group.Leader, inviter))
                return GroupError.NotLeader;

            // A fresh group is full only when its size limit is 1 or less; inviter.Group is set
            // only after the fullness test passes.
            PlayerGroup group = inviter.Group ?? new PlayerGroup(inviter);
            if (group.IsFull)
                return GroupError.GroupFull;

            inviter.Group = group;
            group.Add(invitee);
            invitee.Group = group;

            return GroupError.None;
        }

        /// <summary>Turns down the outstanding invitation, the counterpart of <see cref="Accept"/>.</summary>
        public static GroupError Decline(Character invitee)
        {
            if (invitee == null || invitee.PendingInvite == null)
                return GroupError.NoInvitation;

            invitee.PendingInvite = null;
            return GroupError.None;
        }

        /// <summary>
        /// Takes <paramref name="character"/> out of her group. A leader leaving disbands the
        /// group, and so does the last member but the leader leaving.
        /// </summary>
        public static IReadOnlyList<Character> Leave(Character character, out GroupError error)
        {
            error = GroupError.None;
            if (character == null || character.Group == null)
            {
                error = GroupError.NotInAGroup;
                return Array.Empty<Character>();
            }

            PlayerGroup group = character.Group;
            // The leader leaving disbands the whole group, and every member, her included, is
            // returned.
            if (ReferenceEquals(group.Leader, character))
                return Disband(group);

            group.Remove(character);
            character.Group = null;

            // One member left means only the leader remains, so the group is broken up and she is
            // freed as well.
            if (group.Count <= 1)
            {
                var left = new List<Character> { character };
                left.AddRange(Disband(group));
                return left;
            }

            return new[] { character };
        }

        /// <summary>
        /// Puts a follower bound to <paramref name="master"/> (a charmed or summoned pet) into her
        /// group without an invitation, making the group first if she has none. A follower
        /// already in a group, or a full group, is left as it is.
        /// </summary>
        public static void Conscript(Character master, Character follower)
        {
            if (master == null || follower == null || follower.Group != null)
                return;

            PlayerGroup group = master.Group ?? new PlayerGroup(master);
            if (group.IsFull)
                return;

            master.Group = group;
            group.Add(follower);
            follower.Group = group;
        }

        /// <summary>Breaks a group up, every member of it free again.</summary>
        public static IReadOnlyList<Character> Disband(PlayerGroup group)
        {
            if (group == null)
                return Array.Empty<Character>();

            // The list is copied first, so the members are still returned after their group
            // references are cleared.
            var members = new List<Character>(group.Members);
            foreach (Character member in members)
                member.Group = null;

            return members;
        }
    }
}
