using System;
using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Items;
using SelroVan.Rules.Npc;

namespace SelroVan.Game
{
    /// <summary>
    /// Fires a mobile's mobile programs.
    ///
    /// A program runs with the mobile as its owner and with the character
    /// who provoked it as the actor.  Every command line the program
    /// produces goes back through the say hook or the command dispatcher.
    ///
    /// Percentage programs roll here, against Unity's RNG unless a test
    /// supplies its own roll.
    /// </summary>
    public static class MobProgService
    {
        /// <summary>How deeply programs may nest before a run is refused.</summary>
        private const int MaxCallLevel = 5;
        /// <summary>
        /// Current nesting depth of running programs. Run raises and lowers it, so a program whose
        /// commands fire further programs is cut off at MaxCallLevel.
        /// </summary>
        private static int callLevel;

        /// <summary>Percentage roll for a percent trigger: 1..100, so a
        /// program gated at 100 always runs.  A test seam — production
        /// leaves it null and Unity's generator rolls.</summary>
        public static Func<int, int> Roll;

        /// <summary>
        /// How a program's command lines are voiced.  Unset, they run
        /// through the command dispatcher.
        /// </summary>
        public static Action<Character, string> Say;

        /// <summary>Back to nothing — set before a test, like every
        /// state the service keeps.</summary>
        public static void Reset()
        {
            // Static state lives on between tests, so each test calls this to start from a nesting
            // depth of zero with act triggers on.
            callLevel = 0;
            ActTriggers = true;
        }

        /// <summary>
        /// Try the trigger on one mobile.  Skipped silently for players,
        /// dead mobiles (but for their death program) and mobiles with no
        /// program at that trigger.  Only the first program that fires runs.
        /// </summary>
        public static bool Fire(Character mob, MobTrigger trigger,
                                Character actor = null, Character victim = null,
                                string heard = null, int amount = 0,
                                Item given = null)
        {
            if (mob is null || !mob.IsNpc || (!mob.IsAlive && trigger != MobTrigger.Death))
            {
                return false;
            }
            if (!MobProgLibrary.Has(mob.MobVnum))
            {
                return false;
            }

            IReadOnlyList<MobProgAttachment> attached = MobProgLibrary.For(mob.MobVnum);
            // Attachments are tried in library order, and the first whose condition holds and
            // whose source exists wins. A later matching attachment never runs on the same call.
            for (int i = 0; i < attached.Count; i++)
            {
                MobProgAttachment slot = attached[i];
                if (slot.Trigger != trigger)
                {
                    continue;
                }
                if (!Fires(slot, trigger, mob, heard, amount, given))
                {
                    continue;
                }

                string program = MobProgLibrary.SourceOf(slot.Program);
                // An attachment naming a program with no source is passed over, so a later
                // attachment may still fire.
                if (program is null)
                {
                    continue;
                }

                Run(mob, program, actor, victim, slot.Program, given);
                return true;
            }
            return false;
        }

        /// <summary>Whether one attachment's own condition holds — the
        /// phrase, the amount, the percentage.</summary>
        private static bool Fires(MobProgAttachment attached, MobTrigger trigger,
                                  Character mob, string heard, int amount,
                                  Item given)
        {
            switch (trigger)
            {
                // A give names the item — by vnum or keywords.
                case MobTrigger.Give:
                    return GiveMatches(attached.Phrase, given);

                // Fires when the phrase sits in what was heard.
                case MobTrigger.Act:
                case MobTrigger.Speech:
                    // The match is ordinal and case-sensitive on a substring, so the phrase
                    // "hello" fires on "say hello there" but not on "Hello".
                    return heard is not null && attached.Phrase is not null
                        && heard.IndexOf(attached.Phrase, StringComparison.Ordinal) >= 0;

                // Fires when the amount reaches the program's figure.
                case MobTrigger.Bribe:
                    // The bribe figure is stored in Percent; an amount of 50 fires a program set
                    // at 50 or lower.
                    return amount >= attached.Percent;

                // Fires when the amount matches the program's figure exactly.
                case MobTrigger.Exit:
                case MobTrigger.ExitAll:
                    return amount == attached.Percent;

                // Fires when hit points fall below the program's percentage.
                case MobTrigger.HitPointCount:
                    // Integer percentage, truncated: 49 of 100 health gives 49, which fires a
                    // program set at 50. A zero maximum never fires, which also avoids dividing by
                    // zero.
                    return mob is not null && mob.MaxHealth > 0
                        && 100 * mob.Health / mob.MaxHealth < attached.Percent;
            }

            // Every trigger not handled above fires unconditionally, unless it is a percent
            // trigger. Then a roll of 1..100 must fall below the figure, so a figure of 30 fires
            // on rolls 1..29.
            if (MobTriggers.PhraseIsPercent(trigger))
            {
                return Percent() < attached.Percent;
            }
            return true;
        }

        /// <summary>Whether something given matches a program's trigger
        /// phrase: a vnum, or keywords — "all" among them anything.</summary>
        private static bool GiveMatches(string phrase, Item given)
        {
            if (given?.Template is null || string.IsNullOrWhiteSpace(phrase))
            {
                return false;
            }
            // A phrase that parses as a whole number is matched only as a vnum, never as keywords.
            if (int.TryParse(phrase.Trim(), out int vnum))
            {
                return given.Template.Vnum == vnum;
            }
            foreach (string word in phrase.Split(new[] { ' ', '\t' },
                                                 StringSplitOptions.RemoveEmptyEntries))
            {
                // Each word is tried in turn, so any single matching keyword, or the word "all"
                // anywhere in the phrase, accepts the item.
                if (string.Equals(word, "all", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (ItemVerbs.Matches(given, word))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A roll across the percentages: 1..100.</summary>
        private static int Percent()
            => Roll != null ? Roll(100) : UnityEngine.Random.Range(1, 101);

        /// <summary>
        /// Run a program's text — for callers which know the text but not
        /// the attachment carrying it.
        /// </summary>
        public static void RunProgram(Character mob, string source,
                                      Character actor, int program)
        {
            if (mob is null || string.IsNullOrEmpty(source))
            {
                return;
            }
            Run(mob, source, actor, null, program);
        }

        /// <summary>Run one program, refusing it past the nesting limit.</summary>
        private static void Run(Character mob, string source,
                                Character actor, Character victim,
                                int program, Item given = null)
        {
            // A refused run is logged and dropped, and the caller gets no signal of it.
            if (callLevel >= MaxCallLevel)
            {
                UnityEngine.Debug.LogWarning(
                    $"[SelroVan][mprog] MAX_CALL_LEVEL exceeded, program {program} " +
                    $"on mobile {mob.MobVnum}");
                return;
            }
            // The finally block lowers the depth even when a program throws, so one failing
            // program cannot leave the limit permanently closer.
            callLevel++;
            try
            {
                Walk(mob, source, actor, victim, program, given);
            }
            finally
            {
                callLevel--;
            }
        }

        /// <summary>Every item lying on the ground within the mobile's reach.</summary>
        private static IReadOnlyList<Item> LyingBy(Character mob)
        {
            var lying = new List<Item>();
            foreach (GroundItem lay in Ground.WithinReach(mob))
            {
                lying.Add(lay.Item);
            }
            return lying;
        }

        /// <summary>The room a character stands in, or MinValue when there
        /// is none.</summary>
        private static int RoomOf(Character who)
            => who is not null
               && WorldRooms.TryRoomAt(who.X, who.Y, out int room)
                ? room : int.MinValue;

        private static void Walk(Character mob, string source,
                                 Character actor, Character victim, int program,
                                 Item given)
        {
            // RandomPercent is rolled once per run, so every check in one program sees the same
            // value.
            var context = new MobProgContext
            {
                Mob = mob,
                Actor = actor,
                Victim = victim,
                Target = mob.MobProgTarget,
                Hour = WorldClock.Hour,
                RandomPercent = Percent(),
                Here = CommandDispatcher.Near(mob),
                World = CharacterRegistry.Living,
                Lying = LyingBy(mob),
                Objects = null,
                Object1 = given,
                CanSee = Visibility.CanSee,
                RoomOf = RoomOf,
            };

            MobProgResult result = MobProgRunner.Run(source, context);

            foreach (string fault in result.Faults)
            {
                UnityEngine.Debug.LogWarning(
                    $"[SelroVan][mprog] program {program} on mobile {mob.MobVnum}: {fault}");
            }

            foreach (string line in result.Commands)
            {
                // Blank lines are dropped before voicing. Through the dispatcher, each line gets a
                // leading slash and loses its surrounding whitespace.
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                if (Say != null)
                {
                    Say(mob, line);
                }
                else
                {
                    CommandDispatcher.Execute(mob, "/" + line.Trim());
                }
            }
        }

        /// <summary>Whether act triggers are listened to; Reset turns them
        /// back on.</summary>
        public static bool ActTriggers = true;
    }
}
