using System;
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Social;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// The lesser item and trick spells: identify, detect poison,
    /// fireproof, create rose, change sex, ventriloquate and heat metal.
    /// Each one reads the object or victim from the attempt, says its
    /// piece, and either marks it or leaves it where it lies.
    /// </summary>
    /// <remarks>
    /// A SkillAttempt already carries the object the command resolved,
    /// so the item spells work on that directly. The roller gate has
    /// checked the caster's level before an Effect runs, so the effects
    /// don't repeat it.
    /// </remarks>
    public static class LesserItemSpells
    {
        /// <summary>Canonical skill names; the full names stand for the short
        /// prefixes in the dispatch tables.</summary>
        public const string IdentifySkill = "identify";
        public const string DetectPoisonSkill = "detect poison";
        public const string FireproofSkill = "fireproof";
        public const string CreateRoseSkill = "create rose";
        public const string ChangeSexSkill = "change sex";
        public const string VentriloquateSkill = "ventriloquate";
        public const string HeatMetalSkill = "heat metal";

        /// <summary>Detect poison's three answers.</summary>
        public const string PoisonousFumes = "You smell poisonous fumes.";
        public const string LooksDelicious = "It looks delicious.";
        public const string NotPoisoned = "It doesn't look poisoned.";

        /// <summary>Fireproof's messages.</summary>
        public const string AlreadyProtected = "{0} is already protected from burning.";
        public const string YouProtect = "You protect {0} from fire.";
        public const string ProtectiveAura = "{0} is surrounded by a protective aura.";

        /// <summary>Create rose: the vnum of the rose and both lines.</summary>
        public const int RoseVnum = 1001;
        public const string YouCreateRose = "You create a beautiful red rose.";
        public const string RoseCreated = "$n has created a beautiful red rose.";

        /// <summary>Change sex's messages.</summary>
        public const string AlreadyChanged = "You've already been changed.";
        public const string AlreadyChangedOther = "{0} has already had their(?) sex changed.";
        public const string FeelDifferent = "You feel different.";
        public const string LooksDifferent = "$n doesn't look like $mself anymore...";

        /// <summary>Ventriloquate's believed and seen-through lines.</summary>
        public const string Believed = "{0} says '{1}'.";
        public const string SeenThrough = "Someone makes {0} say '{1}'.";

        /// <summary>Heat metal's messages: the unharmed outcome's two lines and
        /// the per-item drop lines.</summary>
        public const string NoEffect = "Your spell had no effect.";
        public const string MomentarilyWarmer = "You feel momentarily warmer.";
        public const string ThrowsToGround = "You remove and drop {0} before it burns you.";
        public const string SkinSeared = "Your skin is seared by {0}!";
        public const string DropBeforeBurn = "You drop {0} before it burns you.";

        /// <summary>The usage when ventriloquate has neither a
        /// speaker nor anything to say.</summary>
        public const string SayWhatAndWho = "Make whom say what?";

        /// <summary>Identify wearing the skill name the columns file spells.</summary>
        public static SkillEffectEntry IdentifyEntry =>
            new SkillEffectEntry { Name = IdentifySkill, Effect = Identify };

        /// <summary>DetectPoisonEntry wearing the skill name the columns file
        /// spells.</summary>
        public static SkillEffectEntry DetectPoisonEntry =>
            new SkillEffectEntry { Name = DetectPoisonSkill, Effect = DetectPoison };

        /// <summary>FireproofEntry wearing the skill name the columns file
        /// spells.</summary>
        public static SkillEffectEntry FireproofEntry =>
            new SkillEffectEntry { Name = FireproofSkill, Effect = Fireproof };

        /// <summary>CreateRoseEntry wearing the skill name the columns file
        /// spells.</summary>
        public static SkillEffectEntry CreateRoseEntry =>
            new SkillEffectEntry { Name = CreateRoseSkill, Effect = CreateRose };

        /// <summary>ChangeSexEntry wearing the skill name the columns file
        /// spells.</summary>
        public static SkillEffectEntry ChangeSexEntry =>
            new SkillEffectEntry { Name = ChangeSexSkill, Effect = ChangeSex };

        /// <summary>HeatMetalEntry wearing the skill name the columns file
        /// spells.</summary>
        public static SkillEffectEntry HeatMetalEntry =>
            new SkillEffectEntry { Name = HeatMetalSkill, Effect = HeatMetal };

        /// <summary>VentriloquateEntry wearing the skill name the columns file
        /// spells. The speaker and the words ride the attempt's argument: the
        /// first word names the speaker, the rest is what they say.</summary>
        public static SkillEffectEntry VentriloquateEntry =>
            new SkillEffectEntry { Name = VentriloquateSkill, Effect = VentriloquateCast };

        private static SkillOutcome VentriloquateCast(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            // Random is required here because the bystanders' saving throws draw from it.
            if (caster == null || attempt.Random == null) return outcome;
            // Example: "bob hello there" gives speaker "bob" and words "hello there". A single
            // word leaves the words empty and gets the usage line.
            string argument = (attempt.Argument ?? "").Trim();
            int space = argument.IndexOf(' ');
            string speaker = space < 0 ? argument : argument.Substring(0, space);
            string words = space < 0 ? "" : argument.Substring(space + 1).Trim();
            if (speaker.Length == 0 || words.Length == 0)
            {
                outcome.Messages.Add(To(caster, SayWhatAndWho));
                return outcome;
            }
            outcome.Messages.AddRange(Ventriloquate(
                caster, speaker, words, attempt.Nearby, attempt.Level, attempt.Random));
            // Success does not depend on anyone hearing; an empty broadcast still counts.
            outcome.Succeeded = true;
            return outcome;
        }

        private static SkillOutcome Identify(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            // With no item resolved, nothing is said and the cast fails.
            if (attempt.User == null || attempt.TargetItem == null) return outcome;
            foreach (string line in IdentifyListing.Describe(attempt.TargetItem))
                outcome.Messages.Add(To(attempt.User, line));
            outcome.Succeeded = true;
            return outcome;
        }

        private static SkillOutcome DetectPoison(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            Item item = attempt.TargetItem;
            if (caster == null || item == null) return outcome;
            // Food and drink containers tell whether they are poisoned;
            // everything else is told it doesn't look poisoned.
            bool edible = item.Type == ItemType.Food
                       || item.Type == ItemType.DrinkContainer;
            // Non-edible items always get the plain answer, whatever their Poisoned flag.
            outcome.Messages.Add(To(caster,
                !edible ? NotPoisoned : item.Poisoned ? PoisonousFumes : LooksDelicious));
            outcome.Succeeded = true;
            return outcome;
        }

        private static SkillOutcome Fireproof(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            Item item = attempt.TargetItem;
            if (caster == null || item == null) return outcome;
            // The test reads EffectiveExtraFlags, while the mark below goes onto OwnExtraFlags
            // after MakeOwnCopy. Keep that order so the write lands on the item's own copy.
            if ((item.EffectiveExtraFlags & ItemExtraFlags.BurnProof) != 0)
            {
                outcome.Messages.Add(To(caster,
                    string.Format(AlreadyProtected, item.ShortDescription)));
                return outcome;
            }
            item.MakeOwnCopy();
            item.OwnExtraFlags |= ItemExtraFlags.BurnProof;
            outcome.Messages.Add(To(caster, string.Format(YouProtect, item.ShortDescription)));
            outcome.Succeeded = true;
            return outcome;
        }

        private static SkillOutcome CreateRose(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null) return outcome;
            Item rose = ItemCatalog.Create(RoseVnum);
            // If the catalog yields no rose, the cast fails silently with nothing added.
            if (rose == null) return outcome;
            caster.Inventory.Add(rose);
            outcome.Messages.Add(To(caster, YouCreateRose));
            outcome.Succeeded = true;
            return outcome;
        }

        private static SkillOutcome ChangeSex(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            // With no target the caster changes themselves.
            Character victim = attempt.Target ?? attempt.User;
            if (caster == null || victim == null || attempt.Random == null) return outcome;
            // The affect type is looked up by name, so ChangeSexSkill must match the spell table's
            // entry.
            int changeSexType = SpellTable.IndexOf(ChangeSexSkill);
            // Any existing change-sex affect blocks a second one; the changes never stack.
            foreach (CharacterAffect existing in victim.Affects)
            {
                if (existing.Type == changeSexType)
                {
                    outcome.Messages.Add(To(caster,
                        victim == caster ? AlreadyChanged : string.Format(AlreadyChangedOther, victim.Name)));
                    return outcome;
                }
            }
            // The victim gets the default saving throw.
            if (SavingThrows.Saves(attempt.Level, victim, DamageClass.None, attempt.Random))
                return outcome;
            Affects.Add(victim, new CharacterAffect
            {
                Type = changeSexType,
                Level = attempt.Level,
                TimeRemaining = Affects.DurationToSeconds(2 * attempt.Level),
                Location = ApplyLocation.Sex,
                Modifier = NewSexModifier(victim, attempt.Random),
                Bitvector = 0
            });
            // The cache is rebuilt after the affect is added so the new sex modifier shows at
            // once.
            victim.RecomputeAffectCache();
            outcome.Messages.Add(To(victim, FeelDifferent));
            outcome.Succeeded = true;
            return outcome;
        }

        /// <summary>
        /// A bounded flip: a two-sided die until it lands off the victim's
        /// own sex, at most eight rolls; were it never to, the answer is the
        /// negation of the sex, or 1 for a neutral victim.
        /// </summary>
        public static int NewSexModifier(Character victim, IRandomSource random)
        {
            int sex = (int)victim.Sex;
            for (int i = 0; i < 8; i++)
            {
                // Each roll minus the victim's sex is the modifier; a roll equal to the sex gives
                // 0 and rolls again. Example: for sex 1, a roll of 0 gives -1.
                int modifier = random.Range(0, 2) - sex;
                if (modifier != 0) return modifier;
            }
            // After eight zeros, sex 2 gives -2 and sex 0 gives 1, so the result is never 0.
            return sex != 0 ? -sex : 1;
        }

        /// <summary>
        /// Ventriloquate's broadcast: every other awake character nearby
        /// hears "&lt;speaker&gt; says '&lt;words&gt;'." unless its saving
        /// throw sees through the trick. The named speaker, anyone asleep,
        /// anyone not hearing the caster and anyone ignoring the named
        /// speaker are skipped. Each line passes through the hearer's
        /// profanity filter.
        /// </summary>
        public static List<AddressedMessage> Ventriloquate(Character caster,
            string speaker, string words, IReadOnlyList<Character> nearby,
            int level, IRandomSource random)
        {
            List<AddressedMessage> messages = new List<AddressedMessage>();
            if (caster == null || random == null) return messages;
            if (string.IsNullOrWhiteSpace(speaker) || string.IsNullOrWhiteSpace(words))
                return messages;
            // A null list is treated as no one nearby.
            IReadOnlyList<Character> bystanders = nearby ?? Nobody;
            foreach (Character bystander in bystanders)
            {
                if (bystander == null) continue;
                // The name match ignores case, so "Bob" and "bob" name the same speaker.
                if (string.Equals(bystander.Name, speaker,
                        StringComparison.OrdinalIgnoreCase)) continue; // the speaker named doesn't hear themselves told
                // Sleeping and every position ordered below it hear nothing.
                if (bystander.Position <= Position.Sleeping) continue;
                // A hearer must hear the caster and must not ignore the speaker by name. Both
                // tests run before the save, so skipped hearers draw no roll.
                if (!Ignoring.Hears(bystander, caster)
                    || Ignoring.Ignores(bystander, speaker)) continue;
                // Each bystander saves on their own; one may believe while another sees through.
                bool seen = SavingThrows.Saves(
                    level, bystander, DamageClass.None, random);
                // The filter runs on the finished line, per hearer, so each one's own setting
                // applies.
                messages.Add(To(bystander, ProfanityFilter.For(bystander,
                    string.Format(seen ? SeenThrough : Believed, speaker, words))));
            }
            return messages;
        }

        private static SkillOutcome HeatMetal(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            Character victim = attempt.Target;
            if (caster == null || victim == null || attempt.Random == null) return outcome;
            // A victim who saves outright, or is immune to fire, is left
            // unharmed.
            outcome.Succeeded = true;
            bool savedAll = SavingThrows.Saves(
                attempt.Level + 2, victim, DamageClass.Fire, attempt.Random);
            if (savedAll || (victim.Immune & Flags.DamageFlags.Fire) != 0)
                return Unharmed(outcome, caster, victim);
            int damage = 0;
            bool hit = false;
            // Removing from the inventory inside the loop needs this snapshot; changing a List
            // while a foreach walks it throws.
            foreach (Item item in new List<Item>(victim.Inventory))
            {
                // Vulnerable draws random numbers before the type test below, so non-armor,
                // non-weapon items still use up rolls and saves; reordering these tests changes
                // every later draw.
                if (!Vulnerable(item, victim, attempt)) continue;
                if (item.Type != ItemType.Armor && item.Type != ItemType.Weapon) continue;
                // Carried items add a roll divided by 6 with integer truncation, so any roll under
                // 6 adds nothing. Math.Max keeps the range's upper bound at least 1 for level-0
                // items.
                damage += attempt.Random.Range(1, Math.Max(1, item.Level)) / 6;
                victim.Inventory.Remove(item);
                Ground.Put(item, victim.X, victim.Y);
                outcome.Messages.Add(To(victim,
                    string.Format(DropBeforeBurn, item.ShortDescription)));
                hit = true;
            }
            for (int slot = 0; slot < Character.WearLocationCount; slot++)
            {
                Item item = victim.WornAt((WearLocation)slot);
                if (item == null || !Vulnerable(item, victim, attempt)) continue;
                if (item.Type != ItemType.Armor && item.Type != ItemType.Weapon) continue;
                // Only worn flaming weapons are spared; the carried-item loop has no such test.
                if (item.Type == ItemType.Weapon
                    && (item.Template.WeaponFlags & WeaponType.Flaming) != 0) continue;
                // Worn items divide by 3, so they hurt about twice as much as carried ones.
                // Example: a roll of 8 adds 2 here but 1 from the pack.
                damage += attempt.Random.Range(1, Math.Max(1, item.Level)) / 3;
                // The character's slot and the item's own WornAt are both cleared so the two never
                // disagree.
                victim.SetWornAt((WearLocation)slot, null);
                item.WornAt = WearLocation.None;
                Ground.Put(item, victim.X, victim.Y);
                outcome.Messages.Add(To(victim,
                    string.Format(ThrowsToGround, item.ShortDescription)));
                hit = true;
            }
            if (!hit) return Unharmed(outcome, caster, victim);
            // Stats are recomputed only when something was actually stripped.
            Equipment.Recompute(victim);
            // A successful fire save cuts the strike to two thirds.
            if (SavingThrows.Saves(attempt.Level, victim, DamageClass.Fire, attempt.Random))
                damage = 2 * damage / 3;
            SkillOutcomes.Damage(ref outcome, caster, victim, HeatMetalSkill,
                damage, DamageClass.Fire);
            return outcome;
        }

        /// <summary>
        /// Heat metal's item screen: items with a template that are not
        /// marked nonmetal or burnproof, whose level loses to a roll against
        /// twice the caster's level, and whose wearer then fails a fire
        /// saving throw.
        /// </summary>
        private static bool Vulnerable(Item item, Character victim, SkillAttempt attempt)
        {
            if (item?.Template == null) return false;
            if ((item.EffectiveExtraFlags & ItemExtraFlags.NonMetal) != 0) return false;
            if ((item.EffectiveExtraFlags & ItemExtraFlags.BurnProof) != 0) return false;
            // A roll at or below the item's level spares it. Example: caster level 10 rolls within
            // 1..20, so an item of level 15 survives any roll of 15 or less.
            if (attempt.Random.Range(1, Math.Max(1, 2 * attempt.Level)) <= item.Level)
                return false;
            return !SavingThrows.Saves(
                attempt.Level, victim, DamageClass.Fire, attempt.Random);
        }

        /// <summary>The unharmed outcome: a line to the caster and one to the
        /// victim.</summary>
        private static SkillOutcome Unharmed(
            SkillOutcome outcome, Character caster, Character victim)
        {
            outcome.Messages.Add(To(caster, NoEffect));
            outcome.Messages.Add(To(victim, MomentarilyWarmer));
            return outcome;
        }

        /// <summary>
        /// Every line here goes out as a system message to one character.
        /// </summary>
        private static AddressedMessage To(Character who, string line) =>
            new AddressedMessage(who, GameMessage.System(line));

        /// <summary>The empty stand-in for a missing bystander
        /// list.</summary>
        private static readonly Character[] Nobody = new Character[0];
    }
}
