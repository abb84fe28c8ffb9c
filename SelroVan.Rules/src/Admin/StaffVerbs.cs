/*
 * Checks staff commands against a target found by WorldLocator and returns a StaffResult that
 * describes what should happen, leaving saving, ejecting or killing to the caller. On refusal, a
 * verb puts its lines in Said with Outcome Refused. Otherwise it sets flags on characters directly
 * and reports Done, Eject or Kill, with the target and any line meant for it. Freeze and
 * Disconnect share FindVictim, while Deny and Slay run their own versions of the same checks.
 * Invis and HolyLight act only on the actor.
 */
using System.Collections.Generic;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// The staff verbs:
    ///
    ///   - <see cref="Deny"/>: a PC only, below your trust; sets the deny flag
    ///     and asks the caller to eject the victim. <see cref="IsDenied"/> is
    ///     the login half.
    ///   - <see cref="Freeze"/>: toggles the freeze flag on a PC below your trust.
    ///   - <see cref="Disconnect"/>: ejects a PC, no trust test, no message to
    ///     the victim.
    ///   - <see cref="Slay"/>: suicide is refused before the trust test, a PC at
    ///     or above your trust fails, and the effect is a kill intent.
    ///   - <see cref="Invis"/> / <see cref="HolyLight"/>: toggles.
    /// </summary>
    public static class StaffVerbs
    {
        // ---- deny ----

        public const string DenyWhom = "Deny whom?";
        public const string NotOnNpcs = "Not on NPCs.";
        public const string Failed = "You failed.";
        public const string Denied = "You are denied access!";

        /// <summary>
        /// Returns the ejection as an intent for the loop: the caller decides
        /// when the victim is saved and removed.
        /// </summary>
        public static StaffResult Deny(Character actor, string argument, IEnumerable<Character> world)
        {
            var said = new List<string>();
            // A null argument counts as empty and gets the prompt.
            string needle = (argument ?? "").Trim();
            if (needle.Length == 0)
            {
                said.Add(DenyWhom);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }

            var victim = WorldLocator.Find(needle, world);
            if (victim == null)
            {
                said.Add("No target found by that name.");
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            if (victim.IsNpc)
            {
                said.Add(NotOnNpcs);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            // Equal trust also fails, so staff cannot deny their peers; both sides are compared by
            // Interpreter.TrustOf.
            if (Interpreter.TrustOf(victim) >= Interpreter.TrustOf(actor))
            {
                said.Add(Failed);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }

            // The flag is set here, before the caller ejects, so IsDenied already holds for the
            // victim when the Eject result is acted on.
            victim.PlayerFlags |= PlrFlags.Deny;
            said.Add($"{victim.Name} is denied access.");
            return new StaffResult
            {
                Outcome = StaffOutcome.Eject, Target = victim,
                ToldTarget = Denied, Said = said,
            };
        }

        /// <summary>True for a player carrying the deny flag.</summary>
        public static bool IsDenied(Character character)
            => character != null
               && !character.IsNpc
               && (character.PlayerFlags & PlrFlags.Deny) != 0;

        // ---- freeze ----

        public const string FreezeWhom = "Freeze whom?";
        public const string FrozenSet = "FREEZE set.";
        public const string FrozenRemoved = "FREEZE removed.";
        public const string ToldFrozen = "You can't do ANYthing!";
        public const string ToldThawed = "You can play again.";

        public static StaffResult Freeze(Character actor, string argument, IEnumerable<Character> world)
        {
            // NPCs are refused and the trust test applies; any refusal result is passed back
            // unchanged.
            var found = FindVictim(actor, argument, world, prompt: FreezeWhom, npcsAllowed: false);
            if (found.Outcome != StaffOutcome.Done)
                return found;

            var victim = found.Target;
            // removed is true when the flag was already set, and it then picks the thaw lines for
            // both the victim and the actor.
            bool removed = (victim.PlayerFlags & PlrFlags.Freeze) != 0;
            if (removed)
                victim.PlayerFlags &= ~PlrFlags.Freeze;
            else
                victim.PlayerFlags |= PlrFlags.Freeze;

            return new StaffResult
            {
                Outcome = StaffOutcome.Done,
                Target = victim,
                ToldTarget = removed ? ToldThawed : ToldFrozen,
                Said = new List<string> { removed ? FrozenRemoved : FrozenSet },
            };
        }

        // ---- disconnect ----

        public const string DisconnectWhom = "Disconnect whom?";
        public const string Disconnected = "Ok.";

        public static StaffResult Disconnect(Character actor, string argument, IEnumerable<Character> world)
        {
            // There is no trust test, so a player at any trust can be ejected; NPCs are still
            // refused.
            var found = FindVictim(actor, argument, world,
                prompt: DisconnectWhom, npcsAllowed: false, trustTested: false);
            if (found.Outcome != StaffOutcome.Done)
                return found;
            return new StaffResult
            {
                Outcome = StaffOutcome.Eject,
                Target = found.Target,
                ToldTarget = null,   // no message to the victim
                Said = new List<string> { Disconnected },
            };
        }

        // ---- slay ----

        public const string SlayWhom = "Slay whom?";
        public const string Suicide = "Suicide is a mortal sin.";
        public const string SlayToActor = "You slay {0} in cold blood!";
        public const string SlayToVictim = "{0} slays you in cold blood!";
        public const string SlayToRoom = "{0} slays {1} in cold blood!";

        public static StaffResult Slay(Character actor, string argument, IEnumerable<Character> nearby)
        {
            var said = new List<string>();
            string needle = (argument ?? "").Trim();
            if (needle.Length == 0)
            {
                said.Add(SlayWhom);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            // The search covers only the characters passed as nearby, so that list decides how far
            // slay reaches.
            var victim = WorldLocator.Find(needle, nearby);
            if (victim == null)
            {
                said.Add("No target found by that name.");
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            // Suicide is refused before the trust test, so even the highest-trust actor cannot
            // slay themselves.
            if (victim == actor)
            {
                said.Add(Suicide);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            // Mobiles are never trust-tested; a player is refused at equal or higher trust.
            if (!victim.IsNpc && Interpreter.TrustOf(victim) >= Interpreter.TrustOf(actor))
            {
                said.Add(Failed);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }

            // The actor's line names the victim, and the victim's line in ToldTarget names the
            // actor.
            said.Add(string.Format(SlayToActor, victim.Name));
            return new StaffResult
            {
                Outcome = StaffOutcome.Kill,
                Target = victim,
                ToldTarget = string.Format(SlayToVictim, actor.Name),
                Said = said,
            };
        }

        // ---- invis / holylight ----

        public const string Vanish = "You slowly vanish into thin air.";
        public const string Return = "You slowly fade back into existence.";
        public const string VanishToRoom = "{0} slowly fades into thin air.";
        public const string ReturnToRoom = "{0} slowly fades into existence.";
        /// <summary>The lowest level an explicit invis level may take.</summary>
        public const int LowestInvisLevel = 2;
        /// <summary>
        /// Interpolating an int constant is not a constant expression, so this is static readonly
        /// rather than const.
        /// </summary>
        public static readonly string BadInvisLevel =
            $"Invis level must be between {LowestInvisLevel} and your level.";

        public const string HolyLightOn = "Holy light mode on.";
        public const string HolyLightOff = "Holy light mode off.";

        /// <summary>Shared target hunt + the two gates general admin verbs share.</summary>
        private static StaffResult FindVictim(Character actor, string argument,
            IEnumerable<Character> world, string prompt, bool npcsAllowed,
            bool trustTested = true)
        {
            // Refusal checks run in this order: empty name, no match, NPC when NPCs are not
            // allowed, then trust.
            var said = new List<string>();
            string needle = (argument ?? "").Trim();
            if (needle.Length == 0)
            {
                said.Add(prompt);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            var victim = WorldLocator.Find(needle, world);
            if (victim == null)
            {
                said.Add("No target found by that name.");
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            if (!npcsAllowed && victim.IsNpc)
            {
                said.Add(NotOnNpcs);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            // The trust test: "You failed." and nothing else.
            if (trustTested && Interpreter.TrustOf(victim) >= Interpreter.TrustOf(actor))
            {
                said.Add(Failed);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            // On success, Outcome is Done with an empty Said, which callers treat only as the
            // signal to continue.
            return new StaffResult { Outcome = StaffOutcome.Done, Target = victim, Said = said };
        }

        /// <summary>`invis` toggles between your trust and 0; `invis N` sets the
        /// invis level to N, floor <see cref="LowestInvisLevel"/>, ceiling your trust.</summary>
        public static StaffResult Invis(Character actor, string argument)
        {
            var said = new List<string>();
            string arg = (argument ?? "").Trim();
            // Trust is read once and serves both as the level for the bare command and as the
            // ceiling for an explicit one.
            int trust = Interpreter.TrustOf(actor);

            if (arg.Length == 0)
            {
                // With trust 60, a bare invis at level 0 sets 60 and a second bare invis sets 0
                // again; any level above 0, however it was set, counts as invisible here.
                bool returning = actor.InvisLevel > 0;
                actor.InvisLevel = returning ? 0 : trust;
                said.Add(returning ? Return : Vanish);
                return new StaffResult { Outcome = StaffOutcome.Done, Said = said };
            }
            // Explicit levels run from 2 to trust, both ends included: with trust 60, "invis 1"
            // and "invis 61" are refused and "invis 30" sets 30; below trust 2, every explicit
            // level is refused.
            if (!int.TryParse(arg, out int level) || level < LowestInvisLevel || level > trust)
            {
                said.Add(BadInvisLevel);
                return new StaffResult { Outcome = StaffOutcome.Refused, Said = said };
            }
            actor.InvisLevel = level;
            // The vanish line is sent even if the actor was already invisible at another level.
            said.Add(Vanish);
            return new StaffResult { Outcome = StaffOutcome.Done, Said = said };
        }

        public static StaffResult HolyLight(Character actor)
        {
            var said = new List<string>();
            // The flag is read before it is flipped so the message matches: if it was on, it is
            // turned off and the off line is sent.
            bool on = (actor.PlayerFlags & PlrFlags.HolyLight) != 0;
            if (on)
                actor.PlayerFlags &= ~PlrFlags.HolyLight;
            else
                actor.PlayerFlags |= PlrFlags.HolyLight;
            said.Add(on ? HolyLightOff : HolyLightOn);
            return new StaffResult { Outcome = StaffOutcome.Done, Said = said };
        }
    }
}
