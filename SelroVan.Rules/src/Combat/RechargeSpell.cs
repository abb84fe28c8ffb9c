using System.Collections.Generic;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    // Recharge takes a wand or staff and tops it up.
    //
    // You can only ever do it once per item: recharging overwrites the
    // cap with zero, and a zero cap refuses any further recharge. On a full
    // success the charges go back up to the cap; a partial success restores
    // a share of the charges used. If the roll misses by enough, the item
    // is destroyed.
    public static class RechargeSpell
    {
        public const string NoCharges = "That item does not carry charges.";
        public const string NotGoodEnough = "Your skills are not great enough for that.";
        public const string AlreadyDone = "That item has already been recharged once.";
        public const string GlowsSoftly = "$p glows softly.";
        public const string NothingHappens = "Nothing seems to happen.";
        public const string Explodes = "$p glows brightly and explodes!";

        /// <summary>
        /// Refused covers every early exit; all the others mean the roll went ahead.
        /// </summary>
        public enum Outcome { Refused, Full, Partial, Nothing, Destroyed }

        // Higher is better; never below half the level.
        public static int ChanceFor(int level, Item item)
        {
            if (item == null) { return 0; }

            // Level 30 with spell index 10 and 3 used charges gives 40+60-10-9 = 81; the floor is
            // 15.
            int chance = 40 + 2 * level;
            chance -= SpellNumberOf(item);

            int used = item.MaxCharges - item.ChargesLeft;
            chance -= used * used;

            int floor = level / 2;
            return chance < floor ? floor : chance;
        }

        // The table index of the spell the item was wound with; a blank or
        // unknown one counts as zero.
        public static int SpellNumberOf(Item item)
        {
            if (item == null || string.IsNullOrEmpty(item.SpellName)) { return 0; }

            int index = SpellTable.IndexOf(item.SpellName);
            // A negative index from the table lookup counts as zero, so it costs no chance.
            return index < 0 ? 0 : index;
        }

        public static SkillEffectEntry Entry => new SkillEffectEntry
        {
            Name = "recharge",
            Effect = Cast
        };

        private static SkillOutcome Cast(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            Item item = attempt.TargetItem;
            if (caster == null || item == null || attempt.Random == null) { return outcome; }

            Apply(
                caster, item, attempt.Level, attempt.Random, outcome.Messages,
                out Outcome result);

            // Nothing, Partial and Destroyed all count as a success here; only a refusal does not.
            outcome.Succeeded = result != Outcome.Refused;
            return outcome;
        }

        // Reports through `into` and `result` how the recharge went.
        public static void Apply(
            Character caster,
            Item item,
            int level,
            IRandomSource random,
            List<AddressedMessage> into,
            out Outcome result)
        {
            result = Outcome.Refused;
            if (caster == null || item == null || random == null) { return; }

            if (item.Type != ItemType.Wand && item.Type != ItemType.Staff)
            {
                Say(into, caster, NoCharges);
                return;
            }

            // The spell index has to be below 1.5 times the level; level 10 lets in indexes up to
            // 14.
            if (SpellNumberOf(item) >= 3 * level / 2)
            {
                Say(into, caster, NotGoodEnough);
                return;
            }

            // A zero cap marks an item already recharged, and also any wand or staff built with no
            // cap.
            if (item.MaxCharges == 0)
            {
                Say(into, caster, AlreadyDone);
                return;
            }

            int chance = ChanceFor(level, item);
            int percent = random.Percent();

            // A full restore.
            if (percent < chance / 2)
            {
                Say(into, caster, item, GlowsSoftly);
                // Charges are never lowered, even when they already sit above the cap.
                item.ChargesLeft = item.MaxCharges > item.ChargesLeft
                    ? item.MaxCharges
                    : item.ChargesLeft;
                item.MaxCharges = 0;
                result = Outcome.Full;
                return;
            }

            if (percent <= chance)
            {
                int used = item.MaxCharges - item.ChargesLeft;
                int restored = 0;

                if (used > 0)
                {
                    // The share matches the roll's percentage of used charges, with at least one;
                    // 6 used at a roll of 40 gives 2.
                    restored = used * percent / 100;
                    if (restored < 1) { restored = 1; }
                }

                Say(into, caster, item, GlowsSoftly);
                item.ChargesLeft += restored;
                item.MaxCharges = 0;
                result = Outcome.Partial;
                return;
            }

            // The band above chance runs up to 1.5 times chance, no higher than 95; rolls past it
            // destroy the item.
            int fumble = 3 * chance / 2;
            if (fumble > 95) { fumble = 95; }

            // Nothing happens, but the cap still drops by one.
            if (percent <= fumble)
            {
                Say(into, caster, NothingHappens);
                // The cap never drops under 1 this way, so a missed roll cannot make the item look
                // recharged.
                if (item.MaxCharges > 1) { item.MaxCharges -= 1; }
                result = Outcome.Nothing;
                return;
            }

            Say(into, caster, item, Explodes);
            Destroy(caster, item);
            result = Outcome.Destroyed;
        }

        // Out of whoever holds it, off the body if it was worn, out of
        // anything it was inside.
        private static void Destroy(Character holder, Item item)
        {
            // The item is removed from every owner without ever being marked as destroyed, so the
            // caller keeps its reference.
            if (holder == null || item == null) { return; }

            holder.Inventory.Remove(item);

            if (item.IsWorn)
            {
                holder.SetWornAt(item.WornAt, null);
                item.WornAt = WearLocation.None;
                Equipment.Recompute(holder);
            }

            if (item.Inside != null)
            {
                item.Inside.Contents.Remove(item);
                item.Inside = null;
            }
        }

        private static void Say(List<AddressedMessage> into, Character who, string line)
        {
            if (into == null || who == null) { return; }

            into.Add(new AddressedMessage(who, GameMessage.System(line)));
        }

        private static void Say(
            List<AddressedMessage> into, Character who, Item item, string format)
        {
            if (into == null || who == null) { return; }

            into.Add(new AddressedMessage(
                who, GameMessage.System(format.Replace("$p", item.ShortDescription))));
        }
    }
}
