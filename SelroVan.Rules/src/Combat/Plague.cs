/*
 * Runs one tick of plague for a carrier and returns the results as a PlagueTick instead of
 * applying them. The carrier's plague affect supplies the level. Each nearby character who passes
 * the filters, fails a disease save and loses a random draw catches a plague one level weaker and
 * is listed in Infected. The tick also holds the messages for everyone, a Lapsed mark when the
 * flag has no affect behind it, and a damage figure for the carrier.
 */
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    // A carrier that has caught plague: the affect carries its own level and
    // infects people standing next to the sick.
    public static class Plague
    {
        public const string WritheSelf = "You writhe in agony from the plague.";
        public const string WritheRoom = "$n writhes in agony as plague sores erupt from $s skin.";
        public const string HotAndFeverish = "You feel hot and feverish.";
        public const string ShiversRoom = "$n shivers and looks very ill.";

        public const int SpreadOneIn = 16;

        public const int StrengthPenalty = -5;

        /// <summary>
        /// Targets above this level are never infected.
        /// </summary>
        private const int LevelImmortal = 70;

        public static PlagueTick Tick(
            Character carrier,
            IReadOnlyList<Character> nearby,
            IRandomSource random)
        {
            var tick = new PlagueTick
            {
                Infected = new List<Character>(),
                Messages = new List<AddressedMessage>()
            };

            // Without a carrier or random source the tick stays empty: no messages, no damage, not
            // lapsed.
            if (carrier == null || random == null) { return tick; }
            if (!carrier.IsAffectedBy(AffFlags.Plague)) { return tick; }

            CharacterAffect affect = Carried(carrier);
            if (affect == null)
            {
                // A plague with no affect behind it has burned out.
                tick.Lapsed = true;
                return tick;
            }

            Say(tick, carrier, WritheSelf);
            Room(tick, nearby, carrier, WritheRoom);

            // At level 1 the writhing lines are still sent, but nothing spreads and no Damage is
            // set, since the spread power would be 0.
            if (affect.Level <= 1) { return tick; }

            // Each new infection is one level below its source, so a chain of spreads dies out
            // once it reaches level 1.
            int power = affect.Level - 1;

            foreach (Character target in nearby ?? System.Array.Empty<Character>())
            {
                if (target == null
                    || ReferenceEquals(target, carrier)
                    || target.IsDead)
                {
                    continue;
                }

                if (target.Level > LevelImmortal) { continue; }
                if (target.IsAffectedBy(AffFlags.Plague)) { continue; }
                if (SavingThrows.Saves(power - 2, target, DamageClass.Disease, random)) { continue; }
                // Even after a failed save, infection happens only when random.Bits(4) returns
                // zero.
                if (random.Bits(4) != 0) { continue; }

                // The new affect has power as its level, a -5 strength modifier and a duration
                // from Range(1, 2 * power) ticks; at power 4 that is Range(1, 8).
                Affects.Join(target, new CharacterAffect
                {
                    Type = SpellTable.IndexOf("plague"),
                    Level = power,
                    TimeRemaining = Affects.DurationToSeconds(random.Range(1, 2 * power)),
                    Location = ApplyLocation.Strength,
                    Modifier = StrengthPenalty,
                    Bitvector = (int)AffFlags.Plague
                });

                target.RecomputeAffectCache();

                Say(tick, target, HotAndFeverish);
                Room(tick, nearby, target, ShiversRoom);
                tick.Infected.Add(target);
            }

            // level/5 + 1, capped at the carrier's own level.
            int damage = affect.Level / 5 + 1;
            // For example, an affect at level 12 gives 12 / 5 + 1 = 3, and a carrier of level 2
            // would get at most 2.
            tick.Damage = damage < carrier.Level ? damage : carrier.Level;

            return tick;
        }

        /// <summary>
        /// Returns the first of the carrier's affects whose type matches the plague spell index, or
        /// null.
        /// </summary>
        private static CharacterAffect Carried(Character carrier)
        {
            int index = SpellTable.IndexOf("plague");
            foreach (CharacterAffect affect in carrier.Affects)
            {
                if (affect != null && affect.Type == index) { return affect; }
            }

            return null;
        }

        private static void Say(PlagueTick tick, Character who, string line)
        {
            tick.Messages.Add(new AddressedMessage(who, GameMessage.System(line)));
        }

        private static void Room(
            PlagueTick tick, IReadOnlyList<Character> nearby, Character about, string line)
        {
            foreach (Character bystander in nearby ?? Nobody)
            {
                if (bystander == null || ReferenceEquals(bystander, about)) { continue; }

                tick.Messages.Add(new AddressedMessage(
                    bystander,
                    GameMessage.System(Act.Render(line, about, null, bystander))));
            }
        }

        private static readonly Character[] Nobody = System.Array.Empty<Character>();
    }
}
