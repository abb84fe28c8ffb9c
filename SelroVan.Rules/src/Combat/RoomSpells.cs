/*
 * Each effect creates an outcome, sets Succeeded once its inputs are present, places a blast of
 * radius 6.0 at the caster, and then walks the characters AreaEffect returns. Earthquake uses
 * HarmedBy; the others use ReachedBy and filter further by group, kingdom, hostility, flags or
 * saves. Holy word and mass healing reuse other registered spells through CastOn and keep only
 * their messages. Affects are added or stripped directly on each character, followed by
 * RecomputeAffectCache.
 */
using System.Collections.Generic;
using SelroVan.Rules.Flags;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Tables;

namespace SelroVan.Rules.Combat
{
    // Room-scale magic-user spells.
    //
    // Each of these resolves against the caster's neighbours rather than a
    // named target, so the blast is built here and `AreaEffect` decides
    // who is inside it.
    public static class RoomSpells
    {
        // The game and the resolver both look a spell up by name.
        public const string EarthquakeSkill = "earthquake";
        public const string FaerieFogSkill = "faerie fog";
        public const string CalmSkill = "calm";
        public const string HolyWordSkill = "holy word";
        public const string MassHealingSkill = "mass healing";
        public const string MassInvisSkill = "mass invisibility";

        public const string EarthTrembles = "The earth trembles beneath your feet!";
        public const string PurpleSmoke = "You conjure a cloud of purple smoke.";
        public const string YouAreRevealed = "You are revealed!";
        public const string WaveOfCalm = "A wave of calm passes over you.";
        public const string DivinePower = "You utter a word of divine power.";
        public const string MorePowerful = "You feel full more powerful.";
        public const string StruckDown = "You are struck down!";
        public const string FeelDrained = "You feel drained.";

        public const string FadeOut = "You slowly fade out of existence.";
        public const string Ok = "Ok.";

        /// <summary>
        /// Calm lowers both hit and damage rolls by this much for a player; NPCs use
        /// CalmMonsterPenalty.
        /// </summary>
        public const int CalmPlayerPenalty = -5;
        public const int CalmMonsterPenalty = -2;

        /// <summary>
        /// Counted in ticks and converted to seconds by Affects.DurationToSeconds when the affect
        /// is built.
        /// </summary>
        public const int MassInvisTicks = 24;

        public static SkillEffectEntry EarthquakeEntry => new SkillEffectEntry
        {
            Name = EarthquakeSkill,
            Effect = Earthquake
        };

        public static SkillEffectEntry FaerieFogEntry => new SkillEffectEntry
        {
            Name = FaerieFogSkill,
            Effect = FaerieFog
        };

        public static SkillEffectEntry CalmEntry => new SkillEffectEntry
        {
            Name = CalmSkill,
            Effect = Calm
        };

        public static SkillEffectEntry HolyWordEntry => new SkillEffectEntry
        {
            Name = HolyWordSkill,
            Effect = HolyWord
        };

        public static SkillEffectEntry MassHealingEntry => new SkillEffectEntry
        {
            Name = MassHealingSkill,
            Effect = MassHealing
        };

        public static SkillEffectEntry MassInvisEntry => new SkillEffectEntry
        {
            Name = MassInvisSkill,
            Effect = MassInvis
        };

        private static SkillOutcome Earthquake(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null || attempt.Random == null) { return outcome; }

            // Succeeded is set before anyone is hit, so an earthquake with nobody in range still
            // succeeds.
            outcome.Succeeded = true;
            outcome.Messages.Add(To(caster, EarthTrembles));

            int damage = 0;
            bool killed = false;

            outcome.Blast = AreaEffect.BlastAt(caster, 6.0f);

            foreach (Character target in AreaEffect.HarmedBy(
                caster, caster, attempt.Nearby, 6.0f))
            {
                // Anything flying over the ground takes nothing at all.
                int amount = target.IsAffectedBy(AffFlags.Flying)
                    ? 0
                    : attempt.Level + attempt.Random.Dice(2, 8);

                // A flyer still goes through Damage with an amount of 0; everyone else takes the
                // level plus Dice(2, 8), for example level 15 with a roll of 9 gives 24.
                SkillOutcomes.Damage(
                    ref outcome, caster, target, EarthquakeSkill, amount,
                    DamageClass.Bash);

                // Totals are read after each call and written back below, so the returned Damage
                // and Killed cover every target, not just the values left by the last call.
                damage += outcome.Damage;
                killed |= outcome.Killed;
            }

            outcome.Damage = damage;
            outcome.Killed = killed;
            return outcome;
        }

        private static SkillOutcome FaerieFog(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null || attempt.Random == null) { return outcome; }

            outcome.Succeeded = true;
            outcome.Messages.Add(To(caster, PurpleSmoke));
            outcome.Blast = AreaEffect.BlastAt(caster, 6.0f);

            // Skips the caster and anyone with an invisibility level set.
            foreach (Character target in AreaEffect.ReachedBy(
                caster, attempt.Nearby, 6.0f))
            {
                // Allies are not spared; apart from the caster, only a raised InvisLevel or a
                // successful save keeps a target hidden.
                if (ReferenceEquals(target, caster)) { continue; }
                if (target.InvisLevel > 0) { continue; }
                if (SavingThrows.Saves(
                        attempt.Level, target, DamageClass.None, attempt.Random))
                {
                    continue;
                }

                // Every affect carrying these bits is removed whole, along with any other
                // modifiers on it, and the bits go from the race's and the character's own sets.
                StripFlag(target, AffFlags.Invisible);
                StripFlag(target, AffFlags.Hide);
                StripFlag(target, AffFlags.Sneak);
                // One recompute after all three strips refreshes the cached flags.
                target.RecomputeAffectCache();

                outcome.Messages.Add(To(target, YouAreRevealed));
            }

            return outcome;
        }

        private static SkillOutcome Calm(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            // Calm draws no random numbers, so only a missing caster stops it.
            if (caster == null) { return outcome; }

            outcome.Succeeded = true;
            int sn = SpellTable.IndexOf(CalmSkill);

            outcome.Blast = AreaEffect.BlastAt(caster, 6.0f);

            // A single undead NPC stops the whole casting.
            foreach (Character target in AreaEffect.ReachedBy(
                caster, attempt.Nearby, 6.0f))
            {
                if (target.IsNpc && (target.ActFlags & ActFlags.Undead) != 0)
                {
                    // Returning mid-loop leaves any targets already handled calmed, and Succeeded
                    // stays true.
                    return outcome;
                }

                // A target that is already calm or berserk ends the casting the same way an undead
                // NPC does.
                if (target.IsAffectedBy(AffFlags.Calm)
                    || target.IsAffectedBy(AffFlags.Berserk))
                {
                    return outcome;
                }

                outcome.Messages.Add(To(target, WaveOfCalm));

                if (target.Fighting != null || target.Position == Position.Fighting)
                {
                    // Anyone engaged in a fight is stopped before the penalties are added.
                    CombatState.StopFighting(target, null);
                }

                int modifier = target.IsNpc ? CalmMonsterPenalty : CalmPlayerPenalty;
                // The level divided by 4, in ticks: a level 20 caster gives 5 ticks, and below
                // level 4 the duration is 0 ticks.
                float duration = Affects.DurationToSeconds(attempt.Level / 4);

                // Two affects are added, one per roll, each with the calm bit and the same
                // modifier and duration.
                foreach (ApplyLocation location in new[]
                {
                    ApplyLocation.HitRoll, ApplyLocation.DamRoll
                })
                {
                    Affects.Add(target, new CharacterAffect
                    {
                        Type = sn,
                        Level = attempt.Level,
                        TimeRemaining = duration,
                        Location = location,
                        Modifier = modifier,
                        Bitvector = (int)AffFlags.Calm
                    });
                }

                target.RecomputeAffectCache();
            }

            return outcome;
        }

        private static SkillOutcome HolyWord(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null || attempt.Random == null) { return outcome; }

            outcome.Succeeded = true;
            outcome.Messages.Add(To(caster, DivinePower));

            int damage = 0;
            bool killed = false;

            outcome.Blast = AreaEffect.BlastAt(caster, 6.0f);

            foreach (Character target in AreaEffect.ReachedBy(
                caster, attempt.Nearby, 6.0f))
            {
                // The caster's own kingdom is blessed instead of struck.
                if (target.Kingdom == caster.Kingdom)
                {
                    outcome.Messages.Add(To(target, MorePowerful));
                    // Kingdom-mates get frenzy and then bless through their registered entries,
                    // and are never tested for hostility or damaged.
                    CastOn(outcome, "frenzy", caster, target, attempt);
                    CastOn(outcome, "bless", caster, target, attempt);
                    continue;
                }

                // Characters of other kingdoms are cursed and struck only when Hostility.CanSpell
                // allows it; the rest are left alone.
                if (!Hostility.CanSpell(caster, target)) { continue; }

                CastOn(outcome, "curse", caster, target, attempt);
                outcome.Messages.Add(To(target, StruckDown));

                // Dice(level, 6) energy damage, with totals summed as in Earthquake.
                SkillOutcomes.Damage(
                    ref outcome, caster, target, HolyWordSkill,
                    attempt.Random.Dice(attempt.Level, 6), DamageClass.Energy);

                damage += outcome.Damage;
                killed |= outcome.Killed;
            }

            outcome.Damage = damage;
            outcome.Killed = killed;

            // Comes after the loop, so the caster gets this line even when nobody was reached.
            outcome.Messages.Add(To(caster, FeelDrained));
            return outcome;
        }

        private static SkillOutcome MassHealing(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null || attempt.Random == null) { return outcome; }

            outcome.Succeeded = true;

            outcome.Blast = AreaEffect.BlastAt(caster, 6.0f);

            foreach (Character target in AreaEffect.ReachedBy(
                caster, attempt.Nearby, 6.0f))
            {
                // Only your own group, and only your own PC/NPC nature, so
                // neither side heals the other.
                if (!Grouping.IsSameGroup(target, caster)) { continue; }
                // Both tests must pass, so a grouped NPC follower of a player caster is skipped.
                if (target.IsNpc != caster.IsNpc) { continue; }

                // Heal and refresh run at this caster's level; here their outcomes add only
                // messages.
                CastOn(outcome, "heal", caster, target, attempt);
                CastOn(outcome, "refresh", caster, target, attempt);
            }

            return outcome;
        }

        private static SkillOutcome MassInvis(SkillAttempt attempt)
        {
            SkillOutcome outcome = SkillOutcomes.New();
            Character caster = attempt.User;
            if (caster == null) { return outcome; }

            outcome.Succeeded = true;
            int sn = SpellTable.IndexOf(MassInvisSkill);

            outcome.Blast = AreaEffect.BlastAt(caster, 6.0f);

            // Half the level; an already-invisible target is passed over,
            // with no fade-out line and no re-join.
            foreach (Character target in AreaEffect.ReachedBy(
                caster, attempt.Nearby, 6.0f))
            {
                if (!Grouping.IsSameGroup(target, caster)) { continue; }
                if (target.IsAffectedBy(AffFlags.Invisible)) { continue; }

                // Half the level, so a level 30 caster gives affects of level 15, lasting
                // MassInvisTicks.
                Affects.Add(target, new CharacterAffect
                {
                    Type = sn,
                    Level = attempt.Level / 2,
                    TimeRemaining = Affects.DurationToSeconds(MassInvisTicks),
                    Location = ApplyLocation.None,
                    Modifier = 0,
                    Bitvector = (int)AffFlags.Invisible
                });

                target.RecomputeAffectCache();
                outcome.Messages.Add(To(target, FadeOut));
            }

            // Sent even when nobody in range qualified.
            outcome.Messages.Add(To(caster, Ok));
            return outcome;
        }

        // A room-scale casting drives another spell through its registered
        // entry; an unregistered name does nothing.
        private static void CastOn(
            SkillOutcome outcome, string spell, Character caster,
            Character target, SkillAttempt attempt)
        {
            // A null result means the name is not registered.
            SkillEffectEntry? entry = SkillEffects.Find(spell);
            if (entry == null) { return; }

            // The inner attempt copies the level, chance, random source and timing, but leaves
            // Nearby and TargetItem unset, so the inner spell gets no neighbour list or item.
            SkillOutcome inner = entry.Value.Effect(new SkillAttempt
            {
                User = caster,
                Target = target,
                Level = attempt.Level,
                Chance = attempt.Chance,
                Random = attempt.Random,
                Now = attempt.Now,
                RoundSeconds = attempt.RoundSeconds
            });

            // Only messages flow back; the inner outcome's success, damage and other data are
            // dropped.
            if (inner.Messages != null)
            {
                outcome.Messages.AddRange(inner.Messages);
            }
        }

        private static void StripFlag(Character who, AffFlags flag)
        {
            // Walking backwards lets RemoveAt drop entries without skipping the one that slides
            // into the freed slot.
            for (int i = who.Affects.Count - 1; i >= 0; i--)
            {
                if ((who.Affects[i].Bitvector & (long)flag) != 0)
                {
                    who.Affects.RemoveAt(i);
                }
            }
            who.SelfAffects &= ~flag;
            who.RaceAffects &= ~flag;
        }

        private static AddressedMessage To(Character who, string line)
        {
            return new AddressedMessage(who, GameMessage.System(line));
        }
    }
}
