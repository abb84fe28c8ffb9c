using System;
using System.Collections.Generic;
using SelroVan.Rules.Commands;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Progression;
using SelroVan.Rules.Tables;
using SelroVan.Rules.World;

namespace SelroVan.Rules.Combat
{
    /// <summary>
    /// Using a skill or casting a spell, from the name typed to the outcome: the refusals (no
    /// such skill, not learned, not able, not ready, no target, out of reach, no mana), the
    /// wind-up of a spell, the concentration roll, the effect itself, and what follows.
    /// </summary>
    public static class SkillExecution
    {
        /// <summary>No skill or spell goes by the name given.</summary>
        public const string NoSuchSkill = "You don't know any skills or spells of that name.";

        /// <summary>The skill or spell is in the table but has no effect yet.</summary>
        public const string NoEffect = "Nothing comes of that yet.";

        /// <summary>The user has not learned the spell.</summary>
        public const string NotLearnedSpell = "You don't know any spells of that name.";

        /// <summary>The user has not learned the skill.</summary>
        public const string NotLearnedSkill = "You don't know how to do that.";

        /// <summary>The user is winding up another cast.</summary>
        public const string AlreadyCasting = "You are already casting.";

        /// <summary>The user is asleep.</summary>
        public const string InYourDreams = "In your dreams, or what?";

        /// <summary>The user is not up to it.</summary>
        public const string CannotConcentrate = "You can't concentrate enough.";

        /// <summary>The skill, or every skill, is still cooling down.</summary>
        public const string NotReady = "You are not ready yet.";

        /// <summary>An attack spell with nobody to aim at.</summary>
        public const string CastOnWhom = "Cast the spell on whom?";

        /// <summary>An item spell with no item named.</summary>
        public const string CastUponWhat = "What should the spell be cast upon?";

        /// <summary>An attack spell at someone it may not touch.</summary>
        public const string NotOnThem = "Something isn't right...";

        /// <summary>The target is beyond the skill's reach.</summary>
        public const string TooFar = "They are too far away.";

        /// <summary>The user has too little mana.</summary>
        public const string NotEnoughMana = "You don't have enough mana.";

        /// <summary>A spell fumbled; its mana is spent all the same.</summary>
        public const string LostConcentration = "You lost your concentration.";

        /// <summary>
        /// <paramref name="user"/> uses <paramref name="skillName"/> (a prefix will do) on
        /// <paramref name="target"/> or <paramref name="targetItem"/>. A spell with a wind-up is
        /// paid for and begun (see <see cref="Casting.Tick"/> and <see cref="CompleteCast"/>);
        /// anything else goes off at once. <paramref name="distance"/> measures how far anyone
        /// is from the user.
        /// </summary>
        public static SkillResult Use(Character user, string skillName, Character target,
            Func<Character, float> distance, float roundSeconds, float now, IRandomSource random,
            Item targetItem = null, string argument = null)
        {
            SkillResult result = NewResult();
            if (user == null) return result;

            SpellInfo? spell = SpellTable.Find(skillName);
            SkillEffectEntry? entry = SkillEffects.Find(skillName);
            if (spell == null || spell.Value.name == null) return Refuse(result, SkillRefusal.NoSuchSkill, NoSuchSkill);

            SpellInfo info = spell.Value;
            result.Skill = info.name;
            if (entry == null) return Refuse(result, SkillRefusal.NoSuchSkill, NoEffect);

            if (user.Casting != null) return Refuse(result, SkillRefusal.Busy, AlreadyCasting);
            if (!AbleToAct(user)) return Refuse(result, SkillRefusal.Position, user.Position == Position.Sleeping ? InYourDreams : CannotConcentrate);

            int chance = SkillLookup.Of(user, info.name);
            if (chance <= 0)
                return Refuse(result, SkillRefusal.NotLearned, entry.Value.NotLearnedMessage ?? (info.isSpell ? NotLearnedSpell : NotLearnedSkill));

            if (user.Cooldowns.GlobalRemaining(now) > 0f || user.Cooldowns.RemainingOn(info.name, now) > 0f)
                return Refuse(result, SkillRefusal.Cooldown, NotReady);

            if (!ResolveTarget(user, info.target, ref target, ref targetItem, ref result)) return result;

            if (entry.Value.Gate != null)
            {
                SkillVeto veto = entry.Value.Gate(user, target);
                if (!veto.IsAllowed) return Refuse(result, veto.Refusal, veto.Message);
            }

            if (!InReach(user, info, target, distance)) return Refuse(result, SkillRefusal.OutOfRange, TooFar);

            int cost = SkillUse.ManaCost(user, info.name);
            if (user.Mana < cost) return Refuse(result, SkillRefusal.NotEnoughMana, NotEnoughMana);

            result.Allowed = true;
            result.Target = target;
            user.Mana -= cost;

            float windUp = info.isSpell ? SecondsFor(info, roundSeconds) : 0f;
            if (windUp > 0f)
            {
                user.Casting = new SkillCast
                {
                    Skill = info.name,
                    Argument = argument,
                    Target = target,
                    TargetItem = targetItem,
                    StartedAt = now,
                    Duration = windUp,
                    StartX = user.X,
                    StartY = user.Y,
                };
                result.Started = true;
                return result;
            }

            return Fire(user, info, entry.Value, target, targetItem, chance, distance, roundSeconds, now, random, argument, result);
        }

        /// <summary>
        /// Finishes a wind-up that has run its course: the target is looked at again (an
        /// offensive spell falls back on whoever the caster is fighting, a helpful one on the
        /// caster), and the spell goes off. The mana was paid when it began.
        /// </summary>
        public static SkillResult CompleteCast(Character character, SkillCast cast, Func<Character, float> distance,
            float roundSeconds, float now, IRandomSource random)
        {
            SkillResult result = NewResult();
            if (character == null || cast == null) return result;
            if (ReferenceEquals(character.Casting, cast)) character.Casting = null;

            SpellInfo? spell = SpellTable.Find(cast.Skill);
            SkillEffectEntry? entry = SkillEffects.Find(cast.Skill);
            if (spell == null || spell.Value.name == null || entry == null) return Refuse(result, SkillRefusal.NoSuchSkill, NoSuchSkill);

            SpellInfo info = spell.Value;
            result.Skill = info.name;
            if (!AbleToAct(character)) return Refuse(result, SkillRefusal.Position, CannotConcentrate);

            Character target = cast.Target;
            Item targetItem = cast.TargetItem;
            bool offensive = info.target == TargetType.CharOffensive || (info.target == TargetType.ObjCharOff && targetItem == null);
            // The one aimed at is gone or out of reach: an attack turns on the current opponent.
            if (offensive && (target == null || target.IsDead || !InReach(character, info, target, distance)))
                target = character.Fighting;
            if (target != null && target.IsDead && info.target != TargetType.Ignore) target = null;

            if (!ResolveTarget(character, info, ref target, ref targetItem, ref result)) return result;
            if (!InReach(character, info, target, distance)) return Refuse(result, SkillRefusal.OutOfRange, TooFar);

            result.Allowed = true;
            result.Target = target;
            int chance = SkillLookup.Of(character, info.name);
            return Fire(character, info, entry.Value, target, targetItem, chance, distance, roundSeconds, now, random, cast.Argument, result);
        }

        /// <summary>How long a spell winds up: its beats as a share of a round.</summary>
        public static float SecondsFor(SpellInfo info, float roundSeconds)
        {
            return info.beats * roundSeconds / SpellTable.BeatsPerRound;
        }

        private static SkillResult Fire(Character user, SpellInfo info, SkillEffectEntry entry, Character target,
            Item targetItem, int chance, Func<Character, float> distance, float roundSeconds, float now,
            IRandomSource random, string argument, SkillResult result)
        {
            if (random == null) return result;

            // A spell can be fumbled; the mana is gone all the same.
            if (info.isSpell && random.Percent() > chance)
            {
                result.Message = LostConcentration;
                SkillOutcomes.Learn(result.Learned, user, info.name, false, random);
                return result;
            }

            var attempt = new SkillAttempt
            {
                User = user,
                Target = target,
                TargetItem = targetItem,
                Level = user.Level,
                Chance = chance,
                Random = random,
                Nearby = NearbyOf(user, target, distance),
                Now = now,
                RoundSeconds = roundSeconds,
                SkillName = info.name,
                Argument = argument,
            };

            SkillOutcome outcome = entry.Effect(attempt);
            if (outcome.Messages == null) outcome.Messages = new List<AddressedMessage>();
            if (outcome.Learned == null) outcome.Learned = new List<SkillLearned>();

            result.Fired = true;
            result.Outcome = outcome;
            result.Messages = outcome.Messages;
            result.Learned.AddRange(outcome.Learned);

            // A skill's effect learns for itself; a spell learns from having been cast.
            if (info.isSpell) SkillOutcomes.Learn(result.Learned, user, info.name, true, random);
            else user.Cooldowns.BeginGlobal(SecondsFor(info, roundSeconds), now);

            bool offensive = info.target == TargetType.CharOffensive || (info.target == TargetType.ObjCharOff && targetItem == null);
            result.ShouldEngage = offensive && target != null && !ReferenceEquals(target, user)
                && !ReferenceEquals(target.Master, user) && !outcome.Killed && target.IsAlive;
            return result;
        }

        /// <summary>
        /// The target a use lands on by the table's target column; a refusal fills in the
        /// result and returns false.
        /// </summary>
        private static bool ResolveTarget(Character user, TargetType column, ref Character target, ref Item item,
            ref SkillResult result)
        {
            switch (column)
            {
                case TargetType.CharOffensive:
                    target = target ?? user.Fighting;
                    item = null;
                    if (target == null) { result = Refuse(result, SkillRefusal.NoTarget, CastOnWhom); return false; }
                    if (!ReferenceEquals(target, user) && !Hostility.CanSpell(user, target))
                    {
                        result = Refuse(result, SkillRefusal.BadTarget, NotOnThem);
                        return false;
                    }
                    return true;

                case TargetType.CharDefensive:
                    target = target ?? user;
                    item = null;
                    return true;

                case TargetType.CharSelf:
                    target = user;
                    item = null;
                    return true;

                case TargetType.ObjInv:
                    target = null;
                    if (item == null) { result = Refuse(result, SkillRefusal.NoTarget, CastUponWhat); return false; }
                    return true;

                case TargetType.ObjCharOff:
                    if (item != null && target == null) return true;
                    item = null;
                    goto case TargetType.CharOffensive;

                case TargetType.ObjCharDef:
                    if (item != null && target == null) return true;
                    item = null;
                    target = target ?? user;
                    return true;

                default:
                    // Aimed at nothing in particular: whoever is selected is passed on as it is.
                    return true;
            }
        }

        private static bool ResolveTarget(Character user, SpellInfo info, ref Character target, ref Item item, ref SkillResult result)
        {
            return ResolveTarget(user, info.target, ref target, ref item, ref result);
        }

        /// <summary>Whether the target is inside the band the skill reaches; aimless skills reach anywhere.</summary>
        private static bool InReach(Character user, SpellInfo info, Character target, Func<Character, float> distance)
        {
            if (target == null || ReferenceEquals(target, user) || distance == null) return true;
            if (info.target == TargetType.Ignore) return true;
            return SkillRanges.Within(SkillRangeVerb.BandOf(info), distance(target));
        }

        /// <summary>
        /// Everyone close enough to be touched by the use: the world's population within long
        /// reach of the user, with the user and the target always among them.
        /// </summary>
        private static IReadOnlyList<Character> NearbyOf(Character user, Character target, Func<Character, float> distance)
        {
            var nearby = new List<Character> { user };
            if (target != null && !ReferenceEquals(target, user)) nearby.Add(target);
            if (distance == null) return nearby;

            Func<SkillRange, float> units = SkillRanges.UnitsFor;
            float reach = units != null ? Math.Max(units(SkillRange.Long), AreaEffect.Radius) : 2f * AreaEffect.Radius;
            foreach (Character other in Population.EveryoneOrEmpty())
            {
                if (other == null || nearby.Contains(other)) continue;
                if (distance(other) <= reach) nearby.Add(other);
            }
            return nearby;
        }

        /// <summary>Whether the user is awake and up enough to use a skill.</summary>
        private static bool AbleToAct(Character user)
        {
            if (user.IsDead || !user.IsAlive) return false;
            return user.Position >= Position.Fighting;
        }

        private static SkillResult NewResult()
        {
            return new SkillResult
            {
                Messages = new List<AddressedMessage>(),
                Learned = new List<SkillLearned>(),
                Outcome = SkillOutcomes.New(),
            };
        }

        private static SkillResult Refuse(SkillResult result, SkillRefusal refusal, string message)
        {
            result.Allowed = false;
            result.Refusal = refusal;
            result.Message = message;
            return result;
        }
    }
}
