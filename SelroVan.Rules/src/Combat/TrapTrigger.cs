/*
 * Resolves a walker stepping onto a trap that was already found. Walk first rolls a disarm from
 * the walker's detect-trap skill and the level gap; otherwise it springs the trap's effect by
 * type. Damage, affects and position changes are applied to the walker directly. The walker's
 * lines and the room line come back in a TrapOutcome, and stamina comes back as a value rather
 * than being set. Either way the trap is removed from Traps, so it fires or is disarmed at most
 * once.
 */
using System.Collections.Generic;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// What happens when a walker steps onto a trap. The result is plain
    /// data - what happened, to whom, and what the room as a whole is told -
    /// so a test can read it back directly and the server can deliver the
    /// room half of it itself.
    /// </summary>
    public static class TrapTrigger
    {
        public const string Disarmed = "You have disarmed a trap!";
        public const string Explosion = "You have been caught in a massive explosion!";
        public const string StickyNet = "A sticky net covers your body!!";
        public const string KnockedOut = "An insidious trap knocks you out!";
        public const string Blinded = "You have been blinded by a trap!";
        public const string Fallen = "You've fallen, and you can't get up! A trap snags your leg.";

        /// <summary>
        /// Room lines use $n, which Walk fills with the walker through Messaging.Act.Render.
        /// </summary>
        public const string DisarmedNearby = "$n disarmed a trap.";
        public const string ExplosionNearby = "{rBOOM!!{x $n sets off a trap.";
        public const string NetNearby = "$n gets trapped in a NET!";
        public const string KnockedOutNearby = "$n springs a trap and gets knocked out.";
        public const string BlindedNearby = "$n is blinded by a trap.";
        public const string FallenNearby = "$n is knocked down by a trap.";

        /// <summary>
        /// The blindness trap's hitroll modifier.
        /// </summary>
        public const int BlindHitrollPenalty = -4;

        /// <summary>
        /// How many ticks the net and stun traps hold their victim.
        /// </summary>
        public const int HoldTicks = 2;

        /// <summary>
        /// The room-look line for a placed trap.
        /// </summary>
        public static string Describe(PlacedTrap trap)
        {
            // A null trap yields null rather than a line.
            if (trap == null) return null;
            return "{cThere is a " + Name(trap.Type) + " trap here, placed by " + trap.Kingdom + ".{x";
        }

        /// <summary>The lower-case name of a trap type.</summary>
        public static string Name(TrapType type)
        {
            switch (type)
            {
                case TrapType.Fire: return "fire";
                case TrapType.Net: return "net";
                case TrapType.Stun: return "stun";
                case TrapType.Blind: return "blind";
                // Trip and any type not listed above share the "trip" name, which TrapSkill also
                // reuses for its labels and commands.
                default: return "trip";
            }
        }

        /// <summary>
        /// Triggers a trap against whoever just walked onto `trap` (the trap
        /// `Triggering` already found - This method does not
        /// re-resolve position). `random` is the same injected source
        /// every other chance check here already uses.
        /// </summary>
        public static TrapOutcome Walk(Character walker, PlacedTrap trap, IRandomSource random)
        {
            // StaminaAfter holds the stamina read here. Only the trip trap replaces it, and the
            // caller decides what to do with it.
            var result = new TrapOutcome
            {
                Messages = new List<Messaging.AddressedMessage>(),
                StaminaAfter = walker != null ? walker.Stamina : 0,
            };
            // An outcome with neither Disarmed nor Sprung set means nothing happened, and the trap
            // stays armed.
            if (walker == null || trap == null || random == null) return result;

            // Example: detect skill 80 gives 60, and a level 30 walker on a level 20 trap adds 5,
            // so a roll below 65 disarms. A trap above the walker's level lowers the chance, and a
            // total of zero or less can never disarm.
            int skill = SkillLookup.Of(walker, TrapSkill.DetectSkillName) * 3 / 4 + (walker.Level - trap.Level) / 2;
            if (random.Percent() < skill)
            {
                result.Disarmed = true;
                result.Messages.Add(To(walker, Disarmed));
                result.ToRoom = Messaging.Act.Render(DisarmedNearby, walker, null, null);
                // A disarm removes the trap with no effect on the walker and without
                // CombatLock.Hold.
                Traps.Remove(trap);
                return result;
            }

            result.Sprung = true;
            switch (trap.Type)
            {
                case TrapType.Fire:
                {
                    result.Messages.Add(To(walker, Explosion));
                    result.ToRoom = Messaging.Act.Render(ExplosionNearby, walker, null, null);
                    // Fire damage is a Range draw from the trap's level to three times it, for
                    // example 20 to 60 at level 20, resolved as fire and applied at once.
                    DamageResult hit = DamageResolver.Resolve(
                        walker,
                        random.Range(trap.Level, trap.Level * 3),
                        DamageClass.Fire);
                    DamageResolver.Apply(walker, hit);
                    break;
                }
                case TrapType.Net:
                {
                    Hold(walker, trap, AffFlags.Web);
                    result.Messages.Add(To(walker, StickyNet));
                    result.ToRoom = Messaging.Act.Render(NetNearby, walker, null, null);
                    break;
                }
                case TrapType.Stun:
                {
                    // The sleep hold is added first, and the position is only ever lowered to
                    // sleeping, never raised.
                    Hold(walker, trap, AffFlags.Sleep);
                    if (walker.Position > Position.Sleeping) walker.Position = Position.Sleeping;
                    result.Messages.Add(To(walker, KnockedOut));
                    result.ToRoom = Messaging.Act.Render(KnockedOutNearby, walker, null, null);
                    break;
                }
                case TrapType.Blind:
                {
                    // Lasts the trap level divided by ten in ticks, converted to seconds, so a
                    // trap under level 10 gets zero; the affect lowers hitroll by 4.
                    Affects.Add(walker, new CharacterAffect
                    {
                        Type = SpellTable.IndexOf("blindness"),
                        Level = trap.Level,
                        TimeRemaining = Affects.DurationToSeconds(trap.Level / 10),
                        Location = ApplyLocation.HitRoll,
                        Modifier = BlindHitrollPenalty,
                        Bitvector = 1,
                    });
                    walker.RecomputeAffectCache();
                    result.Messages.Add(To(walker, Blinded));
                    result.ToRoom = Messaging.Act.Render(BlindedNearby, walker, null, null);
                    break;
                }
                default:
                {
                    // Halves stamina in the returned value, so 150 becomes 75 and 5 becomes 2, and
                    // sets the walker resting whatever position they were in.
                    result.StaminaAfter = walker.Stamina / 2;
                    walker.Position = Position.Resting;
                    result.Messages.Add(To(walker, Fallen));
                    result.ToRoom = Messaging.Act.Render(FallenNearby, walker, null, null);
                    break;
                }
            }

            // Every sprung trap, whatever its type, ends with CombatLock.Hold on the walker and
            // removal of the trap.
            CombatLock.Hold(walker);
            Traps.Remove(trap);
            return result;
        }

        private static void Hold(Character walker, PlacedTrap trap, AffFlags flag)
        {
            // Both holds use the "trap" spell index and HoldTicks converted to seconds; only the
            // flag differs, stored as its integer value in Bitvector.
            Affects.Add(walker, new CharacterAffect
            {
                Type = SpellTable.IndexOf("trap"),
                Level = trap.Level,
                TimeRemaining = Affects.DurationToSeconds(HoldTicks),
                Location = ApplyLocation.None,
                Modifier = 0,
                Bitvector = (int)flag,
            });
            // Refreshes the walker's cached affect state right after the hold is added.
            walker.RecomputeAffectCache();
        }

        private static Messaging.AddressedMessage To(Character who, string line)
            => new Messaging.AddressedMessage(who, Messaging.GameMessage.System(line));
    }
}
