/*
 * Turns an operator's ban or allow argument into a BanResult holding the outcome, the entry or
 * subject, and the lines to show. Parse and Lift only read the table through BanList.Find; neither
 * adds nor removes an entry. Both send the first word through KindOf, which uses AddressMask to
 * tell an address or network from an account name and to put it in canonical form. Both refuse
 * when the existing ban's Authority is above the actor's trust. ListLines and Notice render the
 * ban table and the text a refused caller sees.
 */
using System;
using System.Collections.Generic;
using SelroVan.Rules.Commands;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// The ban and allow commands.  An operator may not replace or lift a
    /// ban set by someone of higher trust.
    /// </summary>
    public static class BanVerb
    {
        public const string Nothing = "Nothing is banned.";
        public const string BanWhat = "Ban what? ban <account|address> [duration] [reason]";
        public const string AllowWhat = "Lift the ban on what? allow <account|address>";
        public const string NotBanned = "That is not banned.";
        public const string HigherPower = "That ban was set by a higher power.";
        public const string BadAddress = "That looks like an address and is not one. Try 192.0.2.7 or 192.0.2.0/24.";
        public const string TooWide = "That covers too much of the internet. The widest network you may ban is a /8.";
        public const string Heading = "Subject              Set by      Expires              Reason";

        /// <summary>
        /// Words are read as subject, then an optional duration, then free reason text. "bob 3d
        /// spam" gives an account ban on bob ending three days from now with reason "spam". "bob
        /// spam" keeps the 24-hour default and takes "spam" as the reason.
        /// </summary>
        public static BanResult Parse(Character actor, string argument, bool permanent, DateTime now)
        {
            List<string> said = new List<string>();
            int trust = Interpreter.TrustOf(actor);

            string rest = (argument ?? "").Trim();
            if (rest.Length == 0)
                return new BanResult { Outcome = BanOutcome.Listed, Said = ListLines(now) };

            string subjectWord = Word(ref rest);
            string subject; string complaint;
            BanSubject kind = KindOf(subjectWord, out subject, out complaint);
            if (kind == BanSubject.None)
            {
                said.Add(complaint);
                return new BanResult { Outcome = BanOutcome.Refused, Said = said };
            }

            BanEntry existing = BanList.Find(kind, subject);
            // Equal trust may replace a ban; only a strictly higher Authority stops it.
            if (existing != null && existing.Authority > trust)
            {
                said.Add(HigherPower);
                return new BanResult { Outcome = BanOutcome.Refused, Said = said };
            }

            TimeSpan? dur = permanent ? (TimeSpan?)null : BanDuration.Default;
            // Peek looks before taking, so a reason whose first word is not a duration stays whole
            // in rest.
            string durWord = Peek(rest);
            if (durWord.Length > 0)
            {
                TimeSpan? parsed;
                if (BanDuration.TryParse(durWord, out parsed))
                {
                    Word(ref rest);
                    dur = parsed;
                }
            }

            // The permanent flag overrides any duration word, but that word has already been taken
            // from rest, so it does not appear in the reason.
            if (permanent) dur = null;

            string why = rest.Trim();
            // The setter's trust is stored as Authority, which later decides who may replace or
            // lift the ban; a null actor is recorded as "?".
            BanEntry e = new BanEntry
            {
                Kind = kind, Subject = subject, Reason = why,
                SetBy = actor == null ? "?" : actor.Name, Authority = trust,
                SetAt = now,
                ExpiresAt = dur == null ? (DateTime?)null : now + dur.Value,
            };

            said.Add(Describe(e) + " is banned " + BanDuration.Describe(e.ExpiresAt) + ".");
            return new BanResult { Outcome = BanOutcome.Set, Entry = e, Kind = kind, Subject = subject, Said = said };
        }

        public static BanResult Lift(Character actor, string argument, DateTime now)
        {
            List<string> said = new List<string>();
            // The argument is not trimmed here as it is in Parse; Word treats null as empty and
            // skips leading spaces.
            string rest = argument;
            string subjectWord = Word(ref rest);
            if (String.IsNullOrEmpty(subjectWord))
            {
                said.Add(AllowWhat);
                return new BanResult { Outcome = BanOutcome.Refused, Said = said };
            }

            string subject; string complaint;
            BanSubject kind = KindOf(subjectWord, out subject, out complaint);
            if (kind == BanSubject.None)
            {
                said.Add(complaint);
                return new BanResult { Outcome = BanOutcome.Refused, Said = said };
            }

            BanEntry e = BanList.Find(kind, subject);
            if (e == null)
            {
                said.Add(NotBanned);
                return new BanResult { Outcome = BanOutcome.Refused, Said = said };
            }

            // This is the same rule as in Parse: only a strictly higher Authority than the actor's
            // trust blocks lifting.
            if (e.Authority > Interpreter.TrustOf(actor))
            {
                said.Add("You are not powerful enough to lift that ban.");
                return new BanResult { Outcome = BanOutcome.Refused, Said = said };
            }

            said.Add("The ban on " + Describe(e) + " is lifted.");
            // The Lifted result carries the kind and the canonical subject, the same pair
            // BanList.Lift compares on.
            return new BanResult { Outcome = BanOutcome.Lifted, Kind = kind, Subject = subject, Said = said };
        }

        public static List<string> ListLines(DateTime now)
        {
            List<string> l = new List<string>();
            if (BanList.Count == 0)
            {
                l.Add(Nothing);
                return l;
            }

            l.Add(Heading);
            foreach (BanEntry e in BanList.All)
            {
                // Expired entries still in the table show "expired" instead of a time. The widths
                // 20, 11 and 20 line up with Heading, and Pad never cuts text, so longer values
                // push later columns right.
                string until = e.IsPermanent ? "never" : e.IsLive(now) ? e.ExpiresAt.Value.ToString("yyyy-MM-dd HH:mm") : "expired";
                l.Add(Pad(Describe(e), 20) + " " + Pad(e.SetBy, 11) + " " + Pad(until, 20) + " " + (String.IsNullOrEmpty(e.Reason) ? "-" : e.Reason));
            }
            return l;
        }

        /// <summary>
        /// What a caller is told when the logon is refused.
        /// </summary>
        public static string Notice(BanEntry entry)
        {
            if (entry == null)  return "You are banned from this server.";

            // Only a timed ban names its expiry; a reason, when one is set, is added after either
            // message.
            string n = entry.IsPermanent ? "You are banned from this server."
                : "You are banned from this server " + BanDuration.Describe(entry.ExpiresAt) + ".";

            return String.IsNullOrEmpty(entry.Reason) ? n : n + " Reason: " + entry.Reason;
        }

        /// <summary>Decides whether a word is an address or an account.  A
        /// word that has the punctuation of an address and does not parse is
        /// refused with the reason; a word without it is an account; an empty
        /// word is refused.</summary>
        public static BanSubject KindOf(string word, out string canonical, out string complaint)
        {
            canonical = "";
            complaint = BanWhat;
            if (String.IsNullOrWhiteSpace(word)) return BanSubject.None;
            word = word.Trim();

            // Any word with a dot, colon or slash is treated as an address, so "bob.smith" gets
            // BadAddress rather than becoming an account ban.
            if (AddressMask.LooksLikeAddress(word))
            {
                AddressMask mask;
                if (!AddressMask.TryParse(word, out mask))
                {
                    complaint = TooNarrowPrefix(word) ? TooWide : BadAddress;
                    return BanSubject.None;
                }
                canonical = mask.ToString();
                return BanSubject.Address;
            }
            // Account names are kept as typed; Find and CatchesAccount ignore case when they
            // compare.
            canonical = word;
            return BanSubject.Account;
        }

        public static string Describe(BanEntry entry)
        {
            if (entry == null) return "";
            return entry.Subject;
        }

        /// <summary>True when the word carries a prefix shorter than the
        /// widest one allowed, so it gets the cap-specific refusal.</summary>
        private static bool TooNarrowPrefix(string word)
        {
            int slash = word.IndexOf('/');
            if (slash < 0) return false;
            int bits;
            return Int32.TryParse(word.Substring(slash + 1), out bits)
                   && bits >= 0 && bits < AddressMask.NarrowestPrefix;
        }

        /// <summary>Takes the next space-separated word; an empty input
        /// returns "" rather than throwing.</summary>
        private static string Word(ref string rest)
        {
            // Only the space character separates words, and the rest is trimmed at the start, so
            // several spaces count as one; a tab stays inside a word.
            rest = (rest ?? "").TrimStart();
            if (rest.Length == 0) return "";
            int end = rest.IndexOf(' ');
            if (end < 0) { string only = rest; rest = ""; return only; }
            string head = rest.Substring(0, end);
            rest = rest.Substring(end + 1).TrimStart();
            return head;
        }

        /// <summary>The next word without taking it.</summary>
        private static string Peek(string rest)
        {
            // Word takes its argument by ref, so a local copy is passed and the caller's rest is
            // left unchanged.
            string copy = rest;
            return Word(ref copy);
        }

        private static string Pad(string text, int width)
        {
            text = text ?? "";
            // Text at or over the width is returned whole and is never shortened.
            return text.Length >= width ? text : text + new string(' ', width - text.Length);
        }
    }
}
