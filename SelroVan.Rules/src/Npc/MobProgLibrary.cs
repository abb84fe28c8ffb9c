/*
 * Gathers mudprog source text by program number and, for each mobile number, the trigger
 * attachments its programs declare, all held in static state shared by every caller. Add merges
 * one area file at a time: sources overwrite by number, and programs whose trigger does not parse
 * are logged to Rejected instead of attached. Verify should run once every area is in, because a
 * mobile may name a program that a later area defines. It rebuilds Dangling from whatever is held
 * at that moment. Clear empties all four collections together.
 */
using System.Collections.Generic;
using SelroVan.Rules.Areas;

namespace SelroVan.Rules.Npc
{
    /// <summary>
    /// Every mudprog source that was in an area file, plus every mobile that
    /// names one.
    /// </summary>
    public static class MobProgLibrary
    {
        /// <summary>
        /// Program number to source text; when two areas define the same number, the one added last
        /// wins.
        /// </summary>
        private static readonly Dictionary<int, string> sources = new Dictionary<int, string>();

        /// <summary>
        /// A mobile gets an entry only once it has at least one accepted trigger, so MobileCount
        /// counts mobiles with usable programs, not all mobiles seen.
        /// </summary>
        private static readonly Dictionary<int, List<MobProgAttachment>> byMobile =
            new Dictionary<int, List<MobProgAttachment>>();

        /// <summary>A trigger word this build has no meaning for is recorded here and never run.</summary>
        public static readonly List<string> Rejected = new List<string>();

        /// <summary>A mobile constant that names a program no file defined.</summary>
        public static readonly List<string> Dangling = new List<string>();

        public static int ProgramCount
        {
            get { return sources.Count; }
        }

        public static int MobileCount
        {
            get { return byMobile.Count; }
        }

        public static void Clear()
        {
            sources.Clear();
            byMobile.Clear();
            Rejected.Clear();
            Dangling.Clear();
        }

        public static void Add(AreaFile area)
        {
            // A null area is ignored silently and adds nothing to Rejected.
            if (area == null)
            {
                return;
            }

            foreach (KeyValuePair<int, string> source in area.MobPrograms)
            {
                // The indexer replaces any earlier source with the same number instead of throwing
                // as Dictionary.Add would.
                sources[source.Key] = source.Value;
            }

            foreach (MobileData mobile in area.Mobiles)
            {
                foreach (MobProgram program in mobile.Programs)
                {
                    MobTrigger trigger = MobTriggers.Parse(program.Trigger);

                    // A rejected program adds no attachment and creates no mobile entry, so a
                    // mobile whose triggers all fail stays absent from Has and MobileCount.
                    if (trigger == MobTrigger.None)
                    {
                        Rejected.Add(string.Format(
                            "{0} mobile {1}: trigger '{2}'", area.FileName, mobile.Vnum, program.Trigger));
                        continue;
                    }

                    List<MobProgAttachment> list;

                    // The list is created lazily on the first accepted program, and later programs
                    // for the same mobile append to it in file order.
                    if (!byMobile.TryGetValue(mobile.Vnum, out list))
                    {
                        list = new List<MobProgAttachment>();
                        byMobile[mobile.Vnum] = list;
                    }

                    int percent;
                    // TryParse leaves percent at 0 when the phrase is not a number, so a phrase
                    // "75" gives 75 while "hello" or a null phrase gives 0.
                    int.TryParse(program.Phrase, out percent);

                    list.Add(new MobProgAttachment
                    {
                        Trigger = trigger,
                        Program = program.Vnum,
                        Phrase = program.Phrase ?? "",
                        Percent = percent
                    });
                }
            }
        }

        /// <summary>
        /// Check every attachment resolves to a source we hold.
        /// </summary>
        public static void Verify()
        {
            // Clearing first keeps repeated calls from listing the same dangling attachment twice.
            Dangling.Clear();

            foreach (KeyValuePair<int, List<MobProgAttachment>> pair in byMobile)
            {
                foreach (MobProgAttachment attachment in pair.Value)
                {
                    if (!sources.ContainsKey(attachment.Program))
                    {
                        Dangling.Add(string.Format(
                            "mobile {0} {1} names program {2}",
                            pair.Key, attachment.Trigger, attachment.Program));
                    }
                }
            }
        }

        public static string SourceOf(int program)
        {
            string source;
            // Returns null, not an empty string, for a number no area defined.
            return sources.TryGetValue(program, out source) ? source : null;
        }

        public static bool Has(int mobVnum)
        {
            return byMobile.ContainsKey(mobVnum);
        }

        public static IReadOnlyList<MobProgAttachment> For(int mobVnum)
        {
            List<MobProgAttachment> list;
            // Hands back the stored list itself, not a copy, or a shared empty array for an
            // unknown mobile, so callers never see null.
            return byMobile.TryGetValue(mobVnum, out list) ? list : System.Array.Empty<MobProgAttachment>();
        }

        public static List<MobProgAttachment> For(int mobVnum, MobTrigger trigger)
        {
            // A fresh list on each call, keeping attachment order and empty when nothing matches.
            List<MobProgAttachment> matches = new List<MobProgAttachment>();

            foreach (MobProgAttachment attachment in For(mobVnum))
            {
                if (attachment.Trigger == trigger)
                {
                    matches.Add(attachment);
                }
            }
            return matches;
        }
    }
}
