using SelroVan.Rules.Flags;
using SelroVan.Rules.World;

namespace SelroVan.Rules.Clans
{
    /// <summary>
    /// The clan commands.
    /// </summary>
    public static class ClanVerbs
    {
        /// <summary>
        /// The level at which somebody may be recruited.
        /// </summary>
        public const int RecruitLevel = 20;

        /// <summary>
        /// Whether a character belongs to anything at all.
        /// </summary>
        public static bool IsClan(Character? character) => character != null && character.Clan != ClanTable.None;

        /// <summary>
        /// Whether two can be in one clan.
        /// </summary>
        public static bool IsSameClan(Character? asker, Character? other)
        {
            // NPCs never share a clan here, whatever their Clan value holds.
            if (asker == null || other == null) return false;
            if (asker.IsNpc || other.IsNpc) return false;
            // Members of an independent clan, such as loner, are never treated as clanmates, even
            // of each other.
            if (ClanTable.IsIndependent(asker.Clan)) return false;

            return asker.Clan == other.Clan;
        }

        /// <summary>
        /// The tag a character carries before their name.
        /// </summary>
        public static string TagFor(Character? character) => character != null ? ClanTable.WhoNameOf(character.Clan) : "";

        /// <summary>
        /// Toggle whether a character refuses to be recruited; returns
        /// whether they refused before.
        /// </summary>
        public static bool ToggleRecruitable(Character? character)
        {
            if (character == null || character.IsNpc) return false;

            // The return value is the state before the toggle: true means the character had been
            // refusing and now accepts.
            bool refuses = (character.PlayerFlags & PlrFlags.NoClan) != 0;
            if (refuses)
            {
                character.PlayerFlags &= ~PlrFlags.NoClan;
                return refuses;
            }

            character.PlayerFlags |= PlrFlags.NoClan;
            return refuses;
        }

        /// <summary>
        /// Whether a character may be recruited by a leader.
        /// </summary>
        public static bool IsRecruitable(Character? character)
            => character != null && !character.IsNpc && (character.PlayerFlags & PlrFlags.NoClan) == 0;

        /// <summary>
        /// Add somebody to a clan, or take them back out.
        /// </summary>
        public static ClanChange Recruit(Character leader, Character? target, out ClanError error)
        {
            error = ClanError.None;
            if (leader == null || leader.IsNpc)
            {
                error = ClanError.NotALeader;
                return ClanChange.Nothing;
            }
            // Leadership comes only from the ClanLeader flag, which ToggleLeader sets. The
            // leader's own clan is checked later.
            if ((leader.PlayerFlags & PlrFlags.ClanLeader) == 0)
            {
                error = ClanError.NotALeader;
                return ClanChange.Nothing;
            }
            if (target == null)
            {
                error = ClanError.NoSuchPlayer;
                return ClanChange.Nothing;
            }
            if (target.IsNpc)
            {
                error = ClanError.NotAPlayer;
                return ClanChange.Nothing;
            }
            // A recruit must already share the leader's kingdom, and must be at least
            // RecruitLevel, 20.
            if (target.Kingdom != leader.Kingdom)
            {
                error = ClanError.TheEnemy;
                return ClanChange.Nothing;
            }
            if (target.Level < RecruitLevel)
            {
                error = ClanError.TooLowLevel;
                return ClanChange.Nothing;
            }

            // Already in this clan: an invitation to join becomes a removal.
            if (target.Clan != ClanTable.None && target.Clan == leader.Clan)
            {
                target.Clan = ClanTable.None;
                return ClanChange.Removed;
            }

            if (target.Clan != ClanTable.None)
            {
                error = ClanError.AlreadyInAnotherClan;
                return ClanChange.Nothing;
            }
            if (!IsRecruitable(target))
            {
                error = ClanError.TheySaidNo;
                return ClanChange.Nothing;
            }
            // This is checked last, so a leader with no clan hears the earlier reasons first.
            if (leader.Clan == ClanTable.None)
            {
                error = ClanError.NotInAClan;
                return ClanChange.Nothing;
            }

            target.Clan = leader.Clan;
            // The target was recruitable, so their NoClan flag was clear; this toggle sets it.
            // After joining they refuse further recruitment until they toggle it back.
            ToggleRecruitable(target);
            return ClanChange.Joined;
        }

        /// <summary>
        /// Put a character in a named clan, or in none.
        /// </summary>
        public static ClanError SetClan(Character? victim, string? clanName, out int clan)
        {
            // The out value stays None for "none" and for any failure, so it is only meaningful
            // with ClanError.None and a real clan.
            clan = ClanTable.None;

            if (victim == null || victim.IsNpc) return ClanError.NoSuchPlayer;
            if (string.IsNullOrWhiteSpace(clanName)) return ClanError.NoSuchClan;

            // "none" takes them out of any clan.
            if (clanName.Trim().Equals("none", System.StringComparison.OrdinalIgnoreCase))
            {
                victim.Clan = ClanTable.None;
                return ClanError.None;
            }

            // An abbreviation resolves as Lookup does, by first prefix in table order. Neither
            // kingdom nor leadership is checked here.
            clan = ClanTable.Lookup(clanName);
            if (clan == ClanTable.None) return ClanError.NoSuchClan;

            victim.Clan = clan;
            return ClanError.None;
        }

        /// <summary>
        /// Grant or revoke leadership.
        /// </summary>
        public static bool ToggleLeader(Character? victim)
        {
            if (victim == null || victim.IsNpc) return false;

            bool wasLeader = (victim.PlayerFlags & PlrFlags.ClanLeader) != 0;
            if (wasLeader) victim.PlayerFlags &= ~PlrFlags.ClanLeader;
            else victim.PlayerFlags |= PlrFlags.ClanLeader;
            // Unlike ToggleRecruitable, this returns the new state: true means the character is
            // now a leader.
            return !wasLeader;
        }

        /// <summary>
        /// Whether a character is in a clan that may talk.
        /// </summary>
        public static bool MayTalk(Character? character) => IsClan(character) && !ClanTable.IsIndependent(character!.Clan);

        /// <summary>
        /// Toggle hearing the clan channel.
        /// </summary>
        public static bool ToggleChannel(Character? character)
        {
            if (character == null) return false;

            // The return value is the old state: true means the channel was muted and is now heard
            // again.
            bool wasMuted = (character.Comm & CommFlags.NoClan) != 0;
            if (wasMuted)
            {
                character.Comm &= ~CommFlags.NoClan;
                return wasMuted;
            }

            character.Comm |= CommFlags.NoClan;
            return wasMuted;
        }

        /// <summary>
        /// Whether a character hears a clan message.
        /// </summary>
        public static bool Hears(Character? speaker, Character? listener)
        {
            if (speaker == null || listener == null) return false;
            // Speakers are not counted as hearing themselves.
            if (ReferenceEquals(speaker, listener)) return false;
            if (!IsSameClan(speaker, listener)) return false;

            if ((listener.Comm & CommFlags.NoClan) != 0) return false;
            // Quiet mutes clan talk as well as NoClan does.
            if ((listener.Comm & CommFlags.Quiet) != 0) return false;

            // Sharing a clan is not enough; a clanmate whose kingdom differs hears nothing.
            return listener.Kingdom == speaker.Kingdom;
        }
    }
}
