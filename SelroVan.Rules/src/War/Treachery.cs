using SelroVan.Rules.Clans;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.War
{
    /// <summary>
    /// War flags.  A PC who is warned before striking a PC of her own kingdom
    /// and then kills her is branded [Traitor]; a PC who steals from one of
    /// her own kingdom is marked [Criminal].  Staff may pardon either flag.
    /// </summary>
    public static class Treachery
    {
        /// <summary>Tags shown before a name.</summary>
        public const string TraitorTag = "[Traitor]";
        /// <summary>
        /// Tags are joined in TagFor with a trailing space each, so a caller can prefix a name
        /// without adding its own separator.
        /// </summary>
        public const string CriminalTag = "[Criminal]";

        /// <summary>Sent when the warning is owed; {0} is the victim's name.</summary>
        public const string WarningFormat
            = "*** WARNING:If you kill {0}, you will be a TRAITOR!! ***";

        /// <summary>Sent to the PC who just became a traitor.</summary>
        public const string Branded = "*** The gods brand you a TRAITOR!! ***";

        /// <summary>Shown to the kingdom: killer, then victim.</summary>
        public const string MurderedFormat = "{0} has just murdered {1}! TRAITOR!";

        /// <summary>Sent to the new criminal.</summary>
        public const string NowCriminal = "*** You are now a CRIMINAL!! ***";

        /// <summary>The evil kingdom.</summary>
        public const Kingdom EvilKingdom = Kingdom.Undermountain;

        /// <summary>
        /// Pardon replies; the flag word may also be given as "killer" or "thief".
        /// </summary>
        public const string PardonSyntax
            = "Syntax: pardon <character> <traitor|criminal>.";
        public const string NotOnNpcs = "Not on NPC's.";
        public const string NotAnEnemy = "You cant pardon an enemy.";
        public const string TraitorRemoved = "Traitor flag removed.";
        public const string CriminalRemoved = "Criminal flag removed.";
        public const string NoLongerTraitor = "You are no longer a TRAITOR.";
        public const string NoLongerCriminal = "You are no longer a CRIMINAL.";

        /// <summary>Traitor is the baser flag; an outlaw wears either.</summary>
        public static bool IsTraitor(Character who)
            => who is { IsNpc: false } && (who.PlayerFlags & PlrFlags.Killer) != 0;

        /// <summary>
        /// Criminal is the Thief flag; NPCs never count, whatever their flags hold.
        /// </summary>
        public static bool IsCriminal(Character who)
            => who is { IsNpc: false } && (who.PlayerFlags & PlrFlags.Thief) != 0;

        public static bool IsOutlaw(Character who) => IsTraitor(who) || IsCriminal(who);

        /// <summary>
        /// The name tag for a character — empty if none.
        /// </summary>
        public static string TagFor(Character who)
        {
            // An NPC or a missing character gets the empty tag; an outlaw with both flags gets
            // "[Traitor] [Criminal] " in that order.
            if (who is null || who.IsNpc) return "";
            string tag = "";
            if (IsTraitor(who))  tag += TraitorTag + " ";
            if (IsCriminal(who)) tag += CriminalTag + " ";
            return tag;
        }

        // ---------------------------------------- warning

        /// <summary>
        /// A warning is owed when a PC strikes an untagged PC of her own
        /// kingdom whom she is not already fighting, outside Undermountain,
        /// and the attacker is neither staff nor already a traitor.  The
        /// attacker is then marked as a pending killer.
        /// </summary>
        /// <returns>The message to echo, or null if none is owed.</returns>
        public static string? Warn(Character attacker, Character victim)
        {
            // Each refusal returns before the flag is set, so TmpKiller is only raised when the
            // warning text is actually returned.
            if (attacker is null || victim is null) return null;
            if (victim.IsNpc || IsOutlaw(victim)) return null;
            if (attacker.IsNpc || ReferenceEquals(attacker, victim)) return null;

            // Staff are never warned, nor is one already branded.
            if (WhoList.IsStaff(attacker)) return null;
            // A branded traitor needs no second warning; setting TmpKiller again would change
            // nothing.
            if (IsTraitor(attacker)) return null;

            // Already fighting the victim: no warning.
            if (ReferenceEquals(attacker.Fighting, victim)) return null;

            // Only a strike within one's own kingdom is treachery.
            if (attacker.Kingdom != victim.Kingdom) return null;

            // Undermountain fights among its own freely.
            if (attacker.Kingdom == Kingdom.Undermountain) return null;

            // TmpKiller is the pending mark Kill reads; it stays set until the kill or until she
            // is slain by a PC outside her clan.
            attacker.PlayerFlags |= PlrFlags.TmpKiller;
            return string.Format(WarningFormat, victim.Name);
        }

        // -------------------------------------- on a kill

        /// <summary>
        /// A kill.  A warned PC who kills a PC of her own kingdom is branded
        /// traitor.  A PC slain by a PC outside her clan loses her pending
        /// warning and one outlaw flag, traitor before criminal.
        /// </summary>
        public static TreacheryResult Kill(Character? killer, Character? victim)
        {
            // NewsTo stays None unless a traitor is branded, so callers can test it to decide
            // whether to announce.
            var result = new TreacheryResult { NewsTo = Kingdom.None };
            if (killer is null || victim is null) return result;

            // Warned and killed anyway: the traitor.
            bool warned = (killer.PlayerFlags & PlrFlags.TmpKiller) != 0;

            // The kingdom test is repeated here because the kingdoms may have changed since the
            // warning.
            if (warned && !victim.IsNpc && !IsOutlaw(victim) && killer.Kingdom == victim.Kingdom)
            {
                // The pending mark is swapped for the permanent one, so one warning brands only
                // once.
                killer.PlayerFlags &= ~PlrFlags.TmpKiller;
                killer.PlayerFlags |= PlrFlags.Killer;

                result.Branded  = true;
                result.ToKiller = Branded;
                result.ToKingdom = string.Format(MurderedFormat, killer.Name,
                                                 victim.Name);
                result.NewsTo = killer.Kingdom;
            }

            // A PC slain by a PC outside her clan.
            if (!ReferenceEquals(killer, victim)
                && !killer.IsNpc && !victim.IsNpc
                && !ClanVerbs.IsSameClan(killer, victim))
            {
                // The slain's pending warning lapses.
                victim.PlayerFlags &= ~PlrFlags.TmpKiller;

                // Only one flag is lifted per death, traitor first, so a PC with both must die
                // twice to be clear of both.
                if ((victim.PlayerFlags & PlrFlags.Killer) != 0)
                {
                    victim.PlayerFlags &= ~PlrFlags.Killer;
                    result.Cleared = PlrFlags.Killer;
                }
                else if ((victim.PlayerFlags & PlrFlags.Thief) != 0)
                {
                    victim.PlayerFlags &= ~PlrFlags.Thief;
                    result.Cleared = PlrFlags.Thief;
                }
            }

            return result;
        }

        // ---------------------------------------- criminals

        /// <summary>
        /// A theft from a PC of one's own kingdom marks the thief criminal.
        /// Returns the line to send, or null when nothing changed.
        /// </summary>
        public static string? MarkThief(Character? thief, Character? victim)
        {
            // Staff are not exempt here, unlike in Warn.
            if (thief is null || victim is null) return null;
            if (thief.IsNpc || victim.IsNpc) return null;
            // Already a criminal: returning null tells the caller nothing changed and no line is
            // sent.
            if (IsCriminal(thief)) return null;
            if (thief.Kingdom != victim.Kingdom) return null;

            thief.PlayerFlags |= PlrFlags.Thief;
            return NowCriminal;
        }

        /// <summary>
        /// Clears a traitor or criminal flag.  Returns the reply for the
        /// pardoner, and through <paramref name="toVictim"/> the line for the
        /// pardoned; null when the flag was not set.
        /// </summary>
        public static string? Pardon(Character? staff, Character? victim,
                                     string? what, out string? toVictim)
        {
            toVictim = null;
            // A missing victim reads as a syntax error, since the caller could not resolve the
            // name.
            if (victim is null || string.IsNullOrWhiteSpace(what)) return PardonSyntax;
            if (victim.IsNpc) return NotOnNpcs;

            // A pardoner who is not staff may only pardon her own kingdom.
            if (staff != null && !WhoList.IsStaff(staff)
                && staff.Kingdom != victim.Kingdom) return NotAnEnemy;

            bool killer;
            switch ((what ?? "").Trim().ToLowerInvariant())
            {
                case "traitor":
                case "killer":  killer = true;  break;
                case "criminal":
                case "thief":   killer = false; break;
                default:        return PardonSyntax;
            }

            if (killer)
            {
                // Null means the flag was already clear; toVictim stays null so the pardoned is
                // sent nothing.
                if ((victim.PlayerFlags & PlrFlags.Killer) == 0) return null;
                victim.PlayerFlags &= ~PlrFlags.Killer;
                toVictim = NoLongerTraitor;
                return TraitorRemoved;
            }

            if ((victim.PlayerFlags & PlrFlags.Thief) == 0) return null;
            victim.PlayerFlags &= ~PlrFlags.Thief;
            toVictim = NoLongerCriminal;
            return CriminalRemoved;
        }
    }
}
