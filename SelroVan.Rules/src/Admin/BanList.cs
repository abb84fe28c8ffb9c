/*
 * Keeps every ban in one static list that all the methods read and change. Set keeps a single
 * entry per kind and subject by lifting any match, compared ignoring case, before adding the new
 * one. Restore and Clear replace or empty the whole table. Catches answers a logon by scanning the
 * live entries twice, address bans before account bans. Expired only reports entries past their
 * time and leaves them in place.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// The in-memory table of bans, one entry per subject.
    /// </summary>
    public static class BanList
    {
        private static readonly List<BanEntry> entries = new List<BanEntry>();

        public static IReadOnlyList<BanEntry> All { get { return entries; } }
        public static int Count { get { return entries.Count; } }

        /// <summary>Replaces the set outright.</summary>
        public static void Restore(IEnumerable<BanEntry> loaded)
        {
            // The list is cleared before the null check, so Restore(null) leaves the table empty
            // rather than unchanged.
            entries.Clear();
            if (loaded == null) return;
            // Null and None entries are dropped. Duplicate subjects in the loaded set are kept as
            // they come, since Restore does not go through Set.
            foreach (BanEntry b in loaded)
                if (b != null && b.Kind != BanSubject.None)
                    entries.Add(b);
        }

        public static void Clear()
        {
            entries.Clear();
        }

        /// <summary>Setting the same subject again replaces it - exactly one
        /// entry per subject.</summary>
        public static void Set(BanEntry entry)
        {
            if (entry == null || entry.Kind == BanSubject.None) return;
            // Lifting any earlier entry for the same kind and subject first is what keeps one
            // entry per subject; the new entry goes to the end of the list.
            Lift(entry.Kind, entry.Subject);
            entries.Add(entry);
        }

        /// <summary>True if something was actually there.</summary>
        public static bool Lift(BanSubject kind, string subject)
        {
            // Walking backwards keeps RemoveAt from shifting entries still to be visited; it stops
            // at the first match.
            for (int i = entries.Count - 1; i >= 0; i--)
                if (entries[i].Kind == kind
                    && String.Equals(entries[i].Subject, subject, StringComparison.OrdinalIgnoreCase))
                {
                    entries.RemoveAt(i);
                    return true;
                }
            return false;
        }

        public static BanEntry Find(BanSubject kind, string subject)
        {
            foreach (BanEntry e in entries)
                if (e.Kind == kind
                    && String.Equals(e.Subject, subject, StringComparison.OrdinalIgnoreCase))
                    return e;
            return null;
        }

        /// <summary>The live entry that would catch this logon, if any.
        /// Address bans are checked first, then account bans.</summary>
        public static BanEntry Catches(string account, string address, DateTime now)
        {
            // A live address ban wins over a live account ban even when the account ban comes
            // earlier in the list.
            foreach (BanEntry e in entries)
            {
                if (!e.IsLive(now)) continue;
                if (e.Kind == BanSubject.Address && e.CatchesAddress(address)) return e;
            }
            foreach (BanEntry e in entries)
            {
                if (!e.IsLive(now)) continue;
                if (e.Kind == BanSubject.Account && e.CatchesAccount(account)) return e;
            }
            return null;
        }

        public static List<BanEntry> Expired(DateTime now)
        {
            // A new list is returned, so a caller can Lift each expired entry while walking it.
            List<BanEntry> gone = new List<BanEntry>();
            foreach (BanEntry e in entries)
                if (!e.IsLive(now)) gone.Add(e);
            return gone;
        }
    }
}
