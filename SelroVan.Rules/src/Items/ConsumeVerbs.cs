/*
 * Resolves the eat and drink commands. Each finds the named item among what is carried or on the
 * ground, checks whether the character may consume it, and applies the condition gains through
 * Conditions. A consumer is poisoned when the item is marked poisoned. Both verbs build one
 * ConsumeResult, with the actor's lines in Said and the onlookers' line in Room, which a choke
 * overwrites. Eat does not remove the food; it reports it through Item and Consumed, and Drink
 * only lowers the source's LiquidAmount.
 */
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Progression;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// The verb layer of do_eat and do_drink: find what is being eaten or
    /// drunk, work out what it gives, and say what happens. The condition
    /// keys and the doses they carry are over in Conditions.
    /// </summary>
    public static class ConsumeVerbs
    {
        public const string EatWhat = "Eat what?";
        public const string DoNotHave = "You do not have that item.";
        public const string NotEdible = "That's not edible.";
        public const string TooFullToEat = "You are too full to eat more.";
        public const string EatSelf = "You eat {0}.";
        public const string EatRoom = "{0} eats {1}.";
        public const string NoLongerHungry = "You are no longer hungry.";

        public const string DrinkWhat = "Drink what?";
        public const string CannotFind = "You can't find it.";
        public const string Hiccup = "You fail to reach your mouth.  *Hic*";
        public const string CannotDrinkThat = "You can't drink from that.";
        public const string AlreadyEmpty = "It is already empty.";
        public const string TooFullToDrink = "You're too full to drink more.";
        public const string DrinkSelf = "You drink {0} from {1}.";
        public const string DrinkRoom = "{0} drinks {1} from {2}.";
        public const string FeelDrunk = "You feel drunk.";
        public const string ThirstQuenched = "Your thirst is quenched.";
        public const string Full = "You are full.";
        public const string ChokeSelf = "You choke and gag.";
        public const string ChokeRoom = "{0} chokes and gags.";

        /// <summary>Fullness above which a mortal can drink no more: 45 is drinkable and 46 is not.</summary>
        public const int TooFullToDrinkAt = 45;
        /// <summary>Poison duration per point of strength of spoiled food.</summary>
        public const int FoodPoisonTicks = 2;
        /// <summary>Poison duration per point of strength of a poisoned drink.</summary>
        public const int DrinkPoisonTicks = 3;

        /// <summary>do_eat: the food is named by keyword among what is carried.</summary>
        public static ConsumeResult Eat(Character eater, string argument, IEnumerable<Item> carried, IRandomSource random)
        {
            var result = new ConsumeResult { Said = new List<string>() };
            if (eater == null)
            {
                return result;
            }
            if (string.IsNullOrWhiteSpace(argument))
            {
                result.Said.Add(EatWhat);
                return result;
            }

            Item food = FindCarried(carried, argument);
            if (food == null)
            {
                result.Said.Add(DoNotHave);
                return result;
            }
            // Level 71 and above skips both checks, so such an eater may eat any carried item. It
            // then gets the messages but no fullness or hunger, since those apply only to food.
            if (eater.Level < 71)
            {
                if (food.Template.Type != ItemType.Food)
                {
                    result.Said.Add(NotEdible);
                    return result;
                }
                // NPCs are never too full to eat. A player is refused above fullness 40, the same
                // threshold that later prints Full.
                if (!eater.IsNpc && Conditions.Of(eater, Condition.Full) > 40)
                {
                    result.Said.Add(TooFullToEat);
                    return result;
                }
            }

            result.Room = string.Format(EatRoom, eater.Name, food.ShortDescription);
            result.Said.Add(string.Format(EatSelf, food.ShortDescription));

            if (food.Template.Type == ItemType.Food && !eater.IsNpc)
            {
                // Reading hunger before the gains lets an eater starting at hunger 0 be told
                // NoLongerHungry instead of Full.
                int hungerBefore = Conditions.Of(eater, Condition.Hunger);
                // Gain returns its own messages, appended in order: fullness first, then hunger.
                result.Said.AddRange(Conditions.Gain(eater, Condition.Full, food.FullHours));
                result.Said.AddRange(Conditions.Gain(eater, Condition.Hunger, food.NourishHours));
                if (hungerBefore == 0 && Conditions.Of(eater, Condition.Hunger) > 0)
                {
                    result.Said.Add(NoLongerHungry);
                }
                else if (Conditions.Of(eater, Condition.Full) > 40)
                {
                    result.Said.Add(Full);
                }
            }

            // Poisoned food chokes NPCs too. The dose is the food's FullHours, so food worth 8
            // hours poisons for 8 × 2 = 16 ticks.
            if (food.Template.Type == ItemType.Food && food.Poisoned)
            {
                Choke(eater, food.FullHours, FoodPoisonTicks, random, ref result);
            }

            // Only Eat sets Consumed; Drink leaves it false.
            result.Item = food;
            result.Consumed = true;
            result.Succeeded = true;
            return result;
        }

        /// <summary>do_drink: argument may be empty, meaning the first fountain on the ground.</summary>
        public static ConsumeResult Drink(Character drinker, string argument,
            IEnumerable<Item> carried, IEnumerable<Item> onGround, IRandomSource random)
        {
            var result = new ConsumeResult { Said = new List<string>() };
            if (drinker == null)
            {
                return result;
            }

            // An empty argument looks only for fountains on the ground. A named source is searched
            // among carried items first, then on the ground, skipping worn items in both places.
            Item source = string.IsNullOrWhiteSpace(argument)
                ? FirstFountain(onGround)
                : FindCarried(carried, argument) ?? FindCarried(onGround, argument);
            if (source == null)
            {
                result.Said.Add(string.IsNullOrWhiteSpace(argument) ? DrinkWhat : CannotFind);
                return result;
            }

            // A drunk player fails before the source's type is even checked. NPCs are never
            // stopped by drunkenness.
            if (!drinker.IsNpc && Conditions.IsDrunk(drinker))
            {
                result.Said.Add(Hiccup);
                return result;
            }

            ItemType type = source.Template.Type;
            if (type != ItemType.Fountain && type != ItemType.DrinkContainer)
            {
                result.Said.Add(CannotDrinkThat);
                return result;
            }
            Liquid liquid = Liquids.Find(source.Template.LiquidName);

            // A fountain pours ServingSize times FountainServings with no empty check. A drink
            // container pours one serving, cut down to what is left: a serving of 4 with 3 left
            // pours 3.
            int amount;
            if (type == ItemType.Fountain)
            {
                amount = liquid.ServingSize * Liquids.FountainServings;
            }
            else
            {
                if (source.LiquidAmount <= 0)
                {
                    result.Said.Add(AlreadyEmpty);
                    return result;
                }
                amount = liquid.ServingSize;
                if (amount > source.LiquidAmount)
                {
                    amount = source.LiquidAmount;
                }
            }

            bool freePass = drinker.Level >= 71;
            // Fullness is checked after the amount is worked out, so an empty container reports
            // AlreadyEmpty even to a player who is too full to drink.
            if (!drinker.IsNpc && !freePass && Conditions.Of(drinker, Condition.Full) > TooFullToDrinkAt)
            {
                result.Said.Add(TooFullToDrink);
                return result;
            }

            result.Room = string.Format(DrinkRoom, drinker.Name, liquid.Name, source.ShortDescription);
            result.Said.Add(string.Format(DrinkSelf, liquid.Name, source.ShortDescription));

            // Each gain is the amount poured times the liquid's rating, divided by that
            // condition's divisor with integer division. Small amounts of a weak liquid can
            // therefore round down to no gain.
            result.Said.AddRange(Conditions.Gain(drinker, Condition.Drunk, amount * liquid.Proof / Liquids.DrunkDivisor));
            result.Said.AddRange(Conditions.Gain(drinker, Condition.Full, amount * liquid.Full / Liquids.FullDivisor));
            result.Said.AddRange(Conditions.Gain(drinker, Condition.Thirst, amount * liquid.Thirst / Liquids.ThirstDivisor));
            result.Said.AddRange(Conditions.Gain(drinker, Condition.Hunger, amount * liquid.Food / Liquids.FoodDivisor));

            // Status lines go to players only. Each check is independent, so one drink can print
            // several of them.
            if (!drinker.IsNpc)
            {
                if (Conditions.IsDrunk(drinker))
                {
                    result.Said.Add(FeelDrunk);
                }
                if (Conditions.Of(drinker, Condition.Full) > 40)
                {
                    result.Said.Add(Full);
                }
                if (Conditions.Of(drinker, Condition.Thirst) > 40)
                {
                    result.Said.Add(ThirstQuenched);
                }
            }

            // The poison dose is the amount poured, at 3 ticks per point. A poisoned fountain
            // therefore gives a larger dose than a single container serving whenever
            // FountainServings is above 1.
            if (source.Poisoned)
            {
                Choke(drinker, amount, DrinkPoisonTicks, random, ref result);
            }

            // Only sources with a LiquidCapacity above zero run down, losing the amount poured.
            if (source.Template.LiquidCapacity > 0)
            {
                source.LiquidAmount -= amount;
            }
            result.Item = source;
            result.Succeeded = true;
            return result;
        }

        /// <summary>
        /// The victim chokes and gags, and when the dose has any strength it
        /// is poisoned for ticksPerStrength times that strength.
        /// </summary>
        /// <param name="random">
        /// How the affect's level is dealt: fuzzy about the strength. Null
        /// deals the strength itself.
        /// </param>
        static void Choke(Character victim, int strength, int ticksPerStrength, IRandomSource random, ref ConsumeResult result)
        {
            result.Said.Add(ChokeSelf);
            // Replaces the eat or drink room line, so onlookers see only the choking.
            result.Room = string.Format(ChokeRoom, victim.Name);
            // A dose of zero or less chokes without poisoning.
            if (strength <= 0)
            {
                return;
            }

            int spell = SpellTable.IndexOf("poison");
            int level = random != null ? random.Fuzzy(strength) : strength;
            // The affect carries the poison flag with no stat modifier. Its duration is
            // ticksPerStrength × strength ticks, converted by Affects.DurationToSeconds.
            Affects.Join(victim, new CharacterAffect
            {
                Type = spell,
                Level = level,
                TimeRemaining = Affects.DurationToSeconds(ticksPerStrength * strength),
                Location = ApplyLocation.None,
                Modifier = 0,
                Bitvector = (int)AffFlags.Poison,
            });
        }

        static Item FindCarried(IEnumerable<Item> items, string argument)
        {
            if (items == null)
            {
                return null;
            }
            foreach (Item item in items)
            {
                // Null entries and worn items are skipped, and the first match in enumeration
                // order wins.
                if (item != null && !item.IsWorn && ItemVerbs.Matches(item, argument))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>Get_obj_list(..., ITEM_FOUNTAIN): only fountains on the floor.</summary>
        static Item FirstFountain(IEnumerable<Item> items)
        {
            if (items == null)
            {
                return null;
            }
            foreach (Item item in items)
            {
                if (item != null && item.Template.Type == ItemType.Fountain)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
