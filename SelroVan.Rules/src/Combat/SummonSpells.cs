/*
 * Conjures creatures for a caster. Each spell builds a mob from a template through Build, adjusts
 * it, binds it to the caster through Charming, and reports it in outcome.Summoned with Succeeded
 * set. Servant and guardian share Conjure and its follower-cap check, and the mount picks its
 * template by caster level. The decoy is renamed and dressed to look like the caster. Animate dead
 * needs a reachable NPC corpse, rebuilds template 5's stats from both levels in Reanimate, then
 * detaches the corpse. A missing template ends any of them with "Nothing happens..." and no
 * creature.
 */
using SelroVan.Rules.Flags;
using SelroVan.Rules.Groups;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// The summon/creation spells: conjure servant, conjure guardian, a
    /// mount, a decoy, and the one good reason a mage keeps a corpse.
    /// </summary>
    public static class SummonSpells
    {
        public const string NothingHappens       = "Nothing happens...";
        public const string CannotHaveThatMany   = "You can't have that many.";
        public const string OnePer20Levels       = "You can only have one charmed follower per 20 levels.";
        public const string ConjuredServant      = "You conjure up a hard working servant.";
        public const string ConjuredGuardian     = "You conjure up a guardian.";
        public const string ConjuredMount        = "You conjure up something to ride.";
        public const string ConjuredDecoy        = "You conjure up a decoy of yourself.";
        public const string AnimateWhat          = "Animate what?";
        public const string NotPlayers           = "You can't animate players.";
        public const string NoPurpose            = "It would serve no purpose...";
        public const string TooPowerful          = "You could not reach a soul of its power.";
        public const string RisesUp              = "$p forms into a creature of the undead!";

        /// <summary>
        /// Passes template 20180 and a per-level count of 10 to Conjure's cap check; charmed: true
        /// makes the servant a permanent follower.
        /// </summary>
        public static SkillEffectEntry ServantEntry => new SkillEffectEntry
        {
            Name = "servant",
            Effect = attempt => Conjure(attempt, 20180, 10, ConjuredServant, charmed: true),
        };

        /// <summary>
        /// Same path as the servant, with template 20181 and a per-level count of 25.
        /// </summary>
        public static SkillEffectEntry GuardianEntry => new SkillEffectEntry
        {
            Name = "guardian",
            Effect = attempt => Conjure(attempt, 20181, 25, ConjuredGuardian, charmed: true),
        };

        /// <summary>The mount template for a caster's level; 0 when there is none.</summary>
        public static int MountVnumFor(int level)
        {
            // Example: levels up to 20 get the first template, 21 to 45 the second, and 46 to 120
            // the third. Above 120 the result is 0, which Build treats as no template.
            if (level <= 20)  return 20185;
            if (level <= 45)  return 20183;
            if (level <= 120) return 20186;
            return 0;
        }

        public static SkillEffectEntry MountEntry => new SkillEffectEntry
        {
            Name = "mount",
            Effect = Mount,
        };

        private static SkillOutcome Mount(SkillAttempt attempt)
        {
            var outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null || attempt.Random == null) return outcome;

            // A caster above level 120 gets 0 from MountVnumFor, so Build returns null and the
            // caster is told "Nothing happens...".
            Character mount = Build(MountVnumFor(caster.Level), attempt.Random);
            if (mount == null) { Say(outcome, caster, NothingHappens); return outcome; }

            Say(outcome, caster, ConjuredMount);
            // The mount follows without being charmed and, unlike the conjured servants, no
            // follower cap is checked first.
            Groups.Charming.BindUncharmed(mount, caster, said: null);
            outcome.Summoned = mount;
            outcome.Succeeded = true;
            return outcome;
        }

        public static SkillEffectEntry DecoyEntry => new SkillEffectEntry
        {
            Name = "decoy",
            Effect = Decoy,
        };

        /// <summary>
        /// "*" + rank title + " " + name + "*" when the caster has a rank
        /// title, otherwise "*A " + masked form + " from " + kingdom + "*".
        /// </summary>
        public static string DecoyNameFor(Character caster)
        {
            // A null caster gets an empty name, and an empty or null rank title falls through to
            // the masked-form shape.
            if (caster == null) return "";
            string titled = Identity.RankTitle(caster.Level, caster.Sex);
            if (!string.IsNullOrEmpty(titled)) return "*" + titled + " " + caster.Name + "*";
            return "*A " + Identity.MaskedFormFor(caster) + " from " + caster.Kingdom + "*";
        }

        /// <summary>
        /// Copies the caster's race, sex, size and worn appearance onto the decoy.
        /// </summary>
        public static void Impersonate(Character decoy, Character caster)
        {
            if (decoy == null || caster == null) return;
            decoy.RaceName = caster.RaceName;
            decoy.Sex = caster.Sex;
            decoy.Size = caster.Size;
            // One slot per wear location, indexed by the location's numeric value. A slot holds
            // the worn item's template number, or stays 0 when nothing is worn there or the item
            // has no template.
            int[] worn = new int[Character.WearLocationCount];
            for (int i = 0; i < worn.Length; i++)
            {
                var item = caster.WornAt((WearLocation)i);
                if (item?.Template != null) worn[i] = item.Template.Vnum;
            }
            // The whole array is replaced, so the decoy's look is a snapshot of the moment of
            // casting.
            decoy.WornAppearance = worn;
        }

        private static SkillOutcome Decoy(SkillAttempt attempt)
        {
            var outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null || attempt.Random == null) return outcome;

            // Template 20182. The decoy is neither bound to the caster nor checked against a cap;
            // it is only renamed, dressed and returned in Summoned.
            Character decoy = Build(20182, attempt.Random);
            if (decoy == null) { Say(outcome, caster, NothingHappens); return outcome; }

            decoy.Name = DecoyNameFor(caster);
            Impersonate(decoy, caster);

            Say(outcome, caster, ConjuredDecoy);
            outcome.Summoned = decoy;
            outcome.Succeeded = true;
            return outcome;
        }

        public static SkillEffectEntry AnimateDeadEntry => new SkillEffectEntry
        {
            Name = "animate dead",
            Effect = AnimateDead,
        };

        /// <summary>Half of the lower of the caster's and the corpse's levels.</summary>
        public static int ZombieLevelFor(int casterLevel, int corpseLevel)
            => (casterLevel >= corpseLevel ? corpseLevel : casterLevel) / 2;

        /// <summary>
        /// Raises an NPC corpse the caster can reach into a permanently bound
        /// undead follower, consuming the corpse. Player corpses, non-corpses
        /// and corpses more than two levels above the caster are refused.
        /// </summary>
        private static SkillOutcome AnimateDead(SkillAttempt attempt)
        {
            var outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null || attempt.Random == null) return outcome;

            // Looks up the item named by the spell's argument among what the caster can reach; if
            // nothing matches, the caster is told "Animate what?".
            Items.Item corpse = Items.ItemVerbs.FindHere(caster, attempt.Argument);
            if (corpse == null) { Say(outcome, caster, AnimateWhat); return outcome; }

            if (corpse.Type != Items.ItemType.CorpseNpc)
            {
                Say(outcome, caster, corpse.Type == Items.ItemType.CorpsePc ? NotPlayers : NoPurpose);
                return outcome;
            }

            // Example: a level 20 caster can raise corpses up to level 22, and a level 23 corpse
            // is refused.
            if (corpse.Level > caster.Level + 2) { Say(outcome, caster, TooPowerful); return outcome; }

            // The cap is checked before any mob is built, so a refused cast creates nothing and
            // leaves the corpse in place.
            if (Groups.Charming.WouldExceedCap(caster, attempt.Nearby, 20, true, 5))
            { Say(outcome, caster, CannotHaveThatMany); return outcome; }

            // Every zombie starts from template 5; Reanimate then overwrites its level, pools,
            // armour, weapon and base stats.
            Character zombie = Build(5, attempt.Random);
            if (zombie == null) { Say(outcome, caster, NothingHappens); return outcome; }

            Reanimate(zombie, caster, corpse, attempt.Random);

            // The $p in the line is filled from the corpse's short description, and this happens
            // before Consume detaches the corpse.
            Say(outcome, caster, corpse, RisesUp);
            Consume(corpse, caster);
            Groups.Charming.BindPermanently(zombie, caster, said: null);

            // This line goes only to the caster and is built from the zombie's name.
            Say(outcome, caster, zombie.Name + " says 'Death is only the beginning?'");

            outcome.Summoned = zombie;
            outcome.Succeeded = true;
            return outcome;
        }

        /// <summary>
        /// One mob's level/stat fill-in for a raised corpse: level, health,
        /// mana, armour, natural weapon, damroll/hitroll and base stats.
        /// </summary>
        public static void Reanimate(Character mob, Character caster, Items.Item corpse, IRandomSource random)
        {
            // Any null argument leaves the mob untouched.
            if (mob == null || caster == null || corpse == null || random == null) return;

            // Example: a level 40 caster and a level 30 corpse give 30 halved, so 15. Integer
            // division means a level 1 corpse gives a level 0 zombie.
            mob.Level = ZombieLevelFor(caster.Level, corpse.Level);
            int level = mob.Level;

            // Example at level 10: 160 plus a Range draw between 200 and 400, which are 2 and 4
            // times the squared level. Health and mana both start full.
            mob.MaxHealth = level * 16 + random.Range(level * level * 2, level * level * 4);
            mob.Health = mob.MaxHealth;
            // Mana is 100 plus a Dice roll made with the level and 10.
            mob.MaxMana = 100 + RandomSourceExtensions.Dice(random, level, 10);
            mob.Mana = mob.MaxMana;

            // The three physical categories share the armour class for twice the level, and only
            // the exotic category passes exotic: true.
            mob.SetArmourAt(ArmorCategory.Pierce, ToHit.ArmourClassForLevel(level * 2, exotic: false));
            mob.SetArmourAt(ArmorCategory.Bash,   ToHit.ArmourClassForLevel(level * 2, exotic: false));
            mob.SetArmourAt(ArmorCategory.Slash,  ToHit.ArmourClassForLevel(level * 2, exotic: false));
            mob.SetArmourAt(ArmorCategory.Exotic, ToHit.ArmourClassForLevel(level * 2, exotic: true));

            // The main-hand profile is edited and then written back through MainHand. Example:
            // level 10 gives 2 dice of size 2, and below level 4 both values are 0.
            WeaponProfile natural = mob.MainHand;
            natural.DiceNumber = level / 5;
            natural.DiceSize = level / 4;
            natural.Level = level;
            natural.IsNaturalAttack = true;
            mob.MainHand = natural;
            mob.DamRoll = level;
            mob.HitRoll = level;

            // The first five Stat values all get 11 plus a quarter of the level, so level 10 gives
            // 13.
            for (int s = 0; s <= 4; s++)
                mob.SetBaseStat((Stat)s, 11 + level / 4);

            // Refreshes the cached affect state after the base stats and rolls were rewritten.
            mob.RecomputeAffectCache();
        }

        private static SkillOutcome Conjure(SkillAttempt attempt, int vnum, int perLevels, string line, bool charmed)
        {
            var outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null || attempt.Random == null) return outcome;

            // Checked before building, passing zero as the last argument where animate dead passes
            // 5.
            if (Groups.Charming.WouldExceedCap(caster, attempt.Nearby, perLevels, true, 0))
            { Say(outcome, caster, CannotHaveThatMany); return outcome; }

            Character mob = Build(vnum, attempt.Random);
            if (mob == null) { Say(outcome, caster, NothingHappens); return outcome; }

            Say(outcome, caster, line);
            if (charmed)
            {
                Groups.Charming.BindPermanently(mob, caster, said: null);
            }
            else
            {
                Groups.Charming.BindUncharmed(mob, caster, said: null);
            }
            outcome.Summoned = mob;
            outcome.Succeeded = true;
            return outcome;
        }

        private static Character Build(int vnum, IRandomSource random)
        {
            // 0 is MountVnumFor's "no mount" value. An unknown template number also yields null,
            // and every caller then reports "Nothing happens...".
            if (vnum == 0) return null;
            if (!MobCatalog.TryGet(vnum, out MobTemplate template)) return null;
            return MobFactory.Create(template, random);
        }

        /// <summary>
        /// Takes the corpse off the ground, out of the holder's inventory and
        /// out of any container it sits in.
        /// </summary>
        private static void Consume(Items.Item corpse, Character holder)
        {
            if (corpse == null) return;
            Items.Ground.Take(corpse);
            if (holder != null) holder.Inventory.Remove(corpse);
            // Leaving the container also clears Inside, so the corpse keeps no link to it.
            if (corpse.Inside != null)
            {
                corpse.Inside.Contents.Remove(corpse);
                corpse.Inside = null;
            }
        }

        private static void Say(SkillOutcome outcome, Character who, string line)
        {
            // Without a message list or a recipient the line is dropped silently.
            if (outcome.Messages == null || who == null) return;
            outcome.Messages.Add(new Messaging.AddressedMessage(who, Messaging.GameMessage.System(line)));
        }

        private static void Say(SkillOutcome outcome, Character who, Items.Item item, string format)
        {
            if (outcome.Messages == null || who == null || item == null) return;
            // Every "$p" in the format is replaced with the item's short description.
            outcome.Messages.Add(new Messaging.AddressedMessage(who, Messaging.GameMessage.System(format.Replace("$p", item.ShortDescription))));
        }
    }
}
