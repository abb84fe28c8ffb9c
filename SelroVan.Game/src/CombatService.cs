using System;
using System.Collections.Generic;
using SelroVan.Rules;
using SelroVan.Rules.Areas;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Groups;
using SelroVan.Rules.Items;
using SelroVan.Rules.Messaging;
using SelroVan.Rules.Npc;
using SelroVan.Rules.Progression;
using Mirror;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Turns combat from a command into something that plays out in real time.
    ///
    /// <para>A fight goes on until someone stops it: a round every
    /// <see cref="RoundSeconds"/> seconds, between two players, or between a
    /// player and a monster.</para>
    ///
    /// <para>Monsters are simulated here as well as players.</para>
    ///
    /// <para>Server only. Clients are told the result of a round through the
    /// characters' projections and by the messages a round produces.</para>
    /// </summary>
    [AddComponentMenu("SelroVan/Combat Service")]
    public class CombatService : MonoBehaviour
    {
        /// <summary>Seconds between combat rounds. ROM's PULSE_VIOLENCE is 3; this port runs faster.</summary>
        [Tooltip("Seconds between combat rounds. " +
                 "ROM's PULSE_VIOLENCE is 3; this port runs faster.")]
        public float RoundSeconds = 1.5f;

        /// <summary>How close two characters must be to trade blows. Also
        /// <see cref="SelroVan.Rules.Combat.SkillRange.Engaged"/>.</summary>
        [Tooltip("How close two characters must be to trade blows. " +
                 "Also SkillRange.Engaged.")]
        public float MeleeRange = 1.5f;

        /// <summary>Beyond this the fight breaks off on its own.</summary>
        [Tooltip("Beyond this the fight breaks off on its own.")]
        public float DisengageRange = 4f;

        /// <summary>
        /// SkillRange.Close -- support casters and the touch spells.
        /// </summary>
        [Tooltip("SkillRange.Close -- support casters and the touch spells.")]
        public float RangeClose = 6f;

        /// <summary>
        /// SkillRange.Long -- a bolt or a blast. Inside sight, deliberately.
        /// </summary>
        [Tooltip("SkillRange.Long -- a bolt or a blast. Inside sight, deliberately.")]
        public float RangeLong = 12f;

        /// <summary>Seconds between regeneration ticks. ROM's PULSE_TICK is 60; this port runs faster.</summary>
        [Tooltip("Seconds between regeneration ticks. ROM's PULSE_TICK is 60; this port runs faster.")]
        public float RegenSeconds = 8f;

        /// <summary>Seconds in one object decay timer unit.</summary>
        [Tooltip("Seconds in one obj->timer unit. Derived from SelroVan's PULSE_TICK -- see Decay.")]
        public float DecaySeconds = 35f;

        /// <summary>
        /// Seconds between hunger/thirst ticks -- deliberately NOT
        /// <see cref="RegenSeconds"/>.
        /// </summary>
        [Tooltip("Seconds between hunger/thirst ticks. ROM's PULSE_TICK -- deliberately NOT the regeneration interval.")]
        public float ConditionSeconds = 35f;

        /// <summary>
        /// The world units for one skill range band, handed to the rules
        /// while this is alive (see <see cref="SkillRanges.UnitsFor"/>).
        /// </summary>
        public float RangeFor(SkillRange band)
        {
            // Any band not named here, including Engaged, falls back to melee range, so a new band
            // silently measures as melee until it gets its own case.
            switch (band)
            {
                case SkillRange.Close: return RangeClose;
                case SkillRange.Long:  return RangeLong;
                default:               return MeleeRange;
            }
        }

        /// <summary>
        /// The running instance, or null when none is alive.
        /// </summary>
        public static CombatService Active { get; private set; }

        private void Awake()
        {
            // A later instance replaces an earlier one here; OnDestroy clears this only when it
            // still names this instance.
            Active = this;
            // Without this unsubscribe-paired hook, a character that leaves would keep its timer
            // entries and, as a dictionary key, stay reachable after it is gone.
            CharacterRegistry.Leaving += Forget;
            // Hands the rules this instance's band widths; OnDestroy takes them back only if they
            // still point here, so a newer instance's registration survives an older one's
            // teardown.
            SkillRanges.UnitsFor = RangeFor;
            // The calendar is brought up to the wallclock and the weather started for its month.
            WorldCalendar.Sync(DateTime.UtcNow);
            Weather.Boot(WorldCalendar.Month, Random);
        }

        private void OnDestroy()
        {
            CharacterRegistry.Leaving -= Forget;
            if (logOpened) EventLog.Close();
            // Another instance may have taken over since Awake; clearing unconditionally would
            // orphan it.
            if (Active == this) Active = null;
            // Hand the rules back rather than leave them holding a method on
            // a destroyed object.
            if (SkillRanges.UnitsFor == (System.Func<SkillRange, float>)RangeFor)
                SkillRanges.UnitsFor = null;
        }

        /// <summary>
        /// Drops a character's timers when it leaves the registry.
        /// </summary>
        private void Forget(Character character)
        {
            if (character == null) return;
            nextRoundAt.Remove(character);
            nextRegenAt.Remove(character);
            nextConditionAt.Remove(character);
        }

        private void Update()
        {
            // Everything below mutates authoritative state, so a client or a stopped server never
            // runs it.
            if (!NetworkServer.active) return;

            // The structured log is opened on the server's first frame, in its working directory.
            if (!logOpened)
            {
                EventLog.Open(Environment.CurrentDirectory);
                logOpened = true;
            }

            // The roster changes inside TickCharacter (a monster's corpse is
            // destroyed, and with it goes a registration), so work from a copy.
            ticking.Clear();
            ticking.AddRange(CharacterRegistry.All);
            foreach (CharacterView view in ticking)
            {
                TickCharacter(view);
            }

            // Decay and sight run after every character has ticked, so they see this frame's
            // deaths, corpses and moves.
            TickDecay();
            TickSight();
        }

        private float nextDecayAt;
        private float nextSightAt;
        private bool logOpened;

        /// <summary>
        /// How often sight is recomputed and pushed to players.
        /// </summary>
        [Tooltip("Seconds between sight recalculations. Not ROM's -- see TickSight.")]
        public float SightSeconds = 0.5f;

        private readonly List<Character> seeing = new List<Character>();
        private readonly Dictionary<Character, Sightline> sightlines =
            new Dictionary<Character, Sightline>();

        /// <summary>
        /// Measures every character's sight and tells each connected player
        /// theirs. Only players are told.
        /// </summary>
        private void TickSight()
        {
            // Throttled: with SightSeconds 0.5 and 60 frames a second, sight is measured about
            // once every 30 frames rather than every frame.
            if (Time.time < nextSightAt) return;
            nextSightAt = Time.time + SightSeconds;

            seeing.Clear();
            foreach (CharacterView view in CharacterRegistry.All)
            {
                if (view != null && view.Character != null) seeing.Add(view.Character);
            }
            // All characters are measured together, monsters included, because one character's
            // light can change another's sight; only the telling below is limited to players.
            Sightlines.Measure(seeing, sightlines);

            foreach (CharacterView view in CharacterRegistry.All)
            {
                if (view == null || view.Character == null) continue;
                // A monster or a player without a connection has no one to tell.
                if (view.connectionToClient == null) continue;
                // A character Measure left out of the results is skipped rather than told a
                // default.
                if (!sightlines.TryGetValue(view.Character, out Sightline sight)) continue;
                view.TellSight(sight.Radius, sight.InDarkness);
                // What the sky, the calendar and the traps within sight look like from here,
                // sent on the same beat and only when changed.
                view.TellWeather(WorldClock.Hour, WorldCalendar.Month, Weather.Sky, Weather.SnowCover,
                                 IsOutdoors(view.Character));
                view.TellTraps(Traps.VisibleTo(view.Character, sight.Radius));
            }
        }

        /// <summary>
        /// A player's step: staff coming beside a trap are shown it once, and anyone else it
        /// catches springs it (or disarms it), with the room told and a death from it handled
        /// as a death with no attacker.
        /// </summary>
        public void StepNearTraps(CharacterView view)
        {
            Character walker = view.Character;
            PlacedTrap watched = Traps.Watching(walker);
            if (watched != null) Messenger.Send(walker, GameMessage.System(TrapTrigger.Describe(watched)));

            PlacedTrap trap = Traps.Triggering(walker);
            if (trap == null) return;
            TrapOutcome sprung = TrapTrigger.Walk(walker, trap, Random);
            walker.Stamina = sprung.StaminaAfter;
            Messenger.Send(sprung.Messages);
            CommandDispatcher.Announce(CommandDispatcher.Near(walker), walker, sprung.ToRoom);
            view.PushProjection();
            if (!walker.IsDead) return;
            LeaveCorpse(null, walker, view);
            Extract(walker, view);
        }

        /// <summary>
        /// Advances the world clock and object decay every
        /// <see cref="DecaySeconds"/>, telling each carrier what decayed.
        /// </summary>
        private void TickDecay()
        {
            if (Time.time < nextDecayAt) return;
            // The next deadline is set from now, not from the missed one, so a long frame delays
            // later ticks instead of firing several at once.
            nextDecayAt = Time.time + DecaySeconds;
            // The clock advances on the decay beat, so one clock cycle lasts DecaySeconds.
            TickClock();

            decaying.Clear();
            foreach (CharacterView view in CharacterRegistry.All)
            {
                if (view != null && view.Character != null) decaying.Add(view.Character);
            }

            foreach (DecayEvent decay in Decay.Tick(decaying))
            {
                // Only carried items have someone to tell; decay of something lying on the ground
                // goes unannounced.
                if (decay.Carrier != null)
                    Messenger.Send(decay.Carrier, GameMessage.System(decay.Message));
            }
        }

        /// <summary>
        /// One frame of a character: timed state, affects, casting,
        /// regeneration, conditions, and their fight's next round when due.
        /// </summary>
        private void TickCharacter(CharacterView view)
        {
            if (view == null || view.Character == null) return;

            Character character = view.Character;
            // Timed state and affects advance by the frame's own length, every frame, independent
            // of the round and regeneration intervals.
            CombatState.Tick(character, Time.deltaTime);
            // Affect state is broadcast only on a frame where at least one affect changed, so a
            // frame at rest sends nothing.
            if (Affects.Tick(character, Time.deltaTime).Count > 0)
                view.BroadcastAffects(false);

            // Casting, regeneration and conditions run before the fight check, so a character out
            // of combat still casts, heals and hungers.
            TickCasting(view);
            TickRegeneration(character);
            TickConditions(character);

            if (character.Fighting == null)
            {
                // A character out of combat has no pending round; clearing it here means a new
                // fight always waits a full interval before its first blow.
                nextRoundAt.Remove(character);
                return;
            }

            // Ending the fight here also happens when the target has no view, has died, or has
            // moved past DisengageRange.
            if (!ShouldStayEngaged(view, out CharacterView targetView))
            {
                CombatState.StopFighting(character, character.Fighting);
                nextRoundAt.Remove(character);
                view.PushProjection();
                return;
            }

            // The first round waits a full interval after the fight begins.
            if (!nextRoundAt.TryGetValue(character, out float due))
            {
                // With RoundSeconds 1.5, a fight joined at time 10 lands its first round at 11.5,
                // not on the frame it starts.
                nextRoundAt[character] = Time.time + RoundSeconds;
                return;
            }
            if (Time.time < due) return;

            // Rescheduled before resolving, so a round that kills and removes the entry through
            // OnKilled is not overwritten afterwards.
            nextRoundAt[character] = Time.time + RoundSeconds;
            ResolveRound(view, targetView);
        }

        /// <summary>Hunger and thirst, every <see cref="ConditionSeconds"/>.</summary>
        private void TickConditions(Character character)
        {
            // The dead neither hunger nor thirst; their timer is left as it stands and resumes
            // when they are alive again.
            if (character.IsDead) return;

            if (!nextConditionAt.TryGetValue(character, out float due))
            {
                // The first sighting only schedules; hunger first bites one full ConditionSeconds
                // after a character is seen.
                nextConditionAt[character] = Time.time + ConditionSeconds;
                return;
            }
            if (Time.time < due) return;

            nextConditionAt[character] = Time.time + ConditionSeconds;
            foreach (string message in Conditions.Tick(character))
            {
                Messenger.Send(character, GameMessage.System(message));
            }
        }

        /// <summary>Health and mana regeneration, every <see cref="RegenSeconds"/>.</summary>
        private void TickRegeneration(Character character)
        {
            // The dead do not regenerate, and Extract drops this timer when they are removed or
            // revived.
            if (character.IsDead) return;

            if (!nextRegenAt.TryGetValue(character, out float due))
            {
                nextRegenAt[character] = Time.time + RegenSeconds;
                return;
            }
            if (Time.time < due) return;

            nextRegenAt[character] = Time.time + RegenSeconds;
            RegenTick tick = Regeneration.Tick(character, Random);
            // Regeneration can improve skills, and its learning is narrated like a round's.
            Messenger.Send(CombatNarrator.NarrateLearning(tick.Learned));

            Position before = character.Position;
            // Regaining health can lift a character out of a lower position, so position is
            // recomputed and the projection pushed only when it or the pools changed.
            CombatState.UpdatePosition(character);
            if (tick.Restored || character.Position != before)
            {
                CharacterView view = CharacterRegistry.ViewFor(character);
                if (view != null) view.PushProjection();
            }
        }

        /// <summary>
        /// Whether the fight goes on: both alive, the attacker up and about,
        /// and the two within <see cref="DisengageRange"/>.
        /// </summary>
        private bool ShouldStayEngaged(CharacterView view, out CharacterView targetView)
        {
            Character character = view.Character;
            Character target = character.Fighting;
            targetView = CharacterRegistry.ViewFor(target);
            // A target without a view has left the registry, so the fight cannot go on.
            if (targetView == null) return false;
            if (!target.IsAlive || !character.IsAlive) return false;
            // Standing is allowed even though it ranks below Fighting, so a character who has just
            // stood still keeps the fight; anything lower, such as sleeping or resting, breaks it.
            if (character.Position < Position.Fighting && character.Position != Position.Standing)
                return false;

            // DisengageRange is wider than MeleeRange: between the two, the fight holds but
            // ResolveRound lands no blows.
            return Vector3.Distance(view.transform.position,
                                    targetView.transform.position) <= DisengageRange;
        }

        /// <summary>
        /// One cycle of <see cref="SelroVan.Rules.WorldClock"/>, run regardless of
        /// who is connected.
        ///
        /// <para>A dawn or a dusk reaches exactly the players standing where
        /// the sun actually moved: underground has no sky to see it from.
        /// It is the <em>transition</em> that is announced, not the phase
        /// every cycle it holds steady for.</para>
        /// </summary>
        private void TickClock()
        {
            // Advance reports whether the sun changed phase this cycle; only that turn is
            // announced.
            bool turned = WorldClock.Advance();
            Sunlight sun = WorldClock.Sun;
            // The calendar follows the wallclock, and the weather takes one step on the same beat;
            // a change of weather is told to the same players who see the sun turn.
            WorldCalendar.Sync(DateTime.UtcNow);
            string weather = Weather.Update(WorldCalendar.Month, Random);

            foreach (CharacterView view in CharacterRegistry.All)
            {
                if (view == null || view.Character == null) continue;

                Character character = view.Character;
                // Monsters are never told of the sun and never take sun weakness here.
                if (character.IsNpc) continue;

                bool outdoors = IsOutdoors(character);

                // Only players awake and outdoors see the sun turn; a sleeper or someone
                // underground hears nothing.
                if (turned && outdoors
                           && character.Position > Position.Sleeping)
                {
                    Messenger.Send(character,
                                   GameMessage.System(WorldClock.AnnouncementFor(sun)));
                }
                if (weather != null && outdoors && character.Position > Position.Sleeping)
                    Messenger.Send(character, GameMessage.System(weather));

                // Sun weakness is updated every cycle, not just on a turn, so moving indoors or
                // out is picked up on the next cycle.
                string note = Sunweak.Update(character, outdoors, sun);
                if (note != null)
                    Messenger.Send(character, GameMessage.System(note));
            }
        }

        /// <summary>
        /// True unless the character stands in a known room that is not
        /// outside.
        /// </summary>
        private static bool IsOutdoors(Character character)
        {
            // A position outside any known room counts as outdoors.
            if (!SelroVan.Rules.Areas.WorldRooms.TryRoomAt(character.X, character.Y, out int room))
                return true;   // an area with no such room: nothing to cover it

            return Darkness.IsOutside(room);
        }

        /// <summary>The dice every roll here is made with.</summary>
        public IRandomSource Random { get; set; } = new SystemRandomSource();

        /// <summary>
        /// Fired once per kill, server-side, after the corpse is left and
        /// before the victim is removed or sent home.
        /// </summary>
        public event System.Action<CharacterView, CharacterView> Killed;

        /// <summary>
        /// Starts <paramref name="attackerView"/>'s fight with
        /// <paramref name="targetView"/>, or turns an existing one on them.
        /// Returns whether the fight was joined.
        /// </summary>
        public bool TryEngage(CharacterView attackerView, CharacterView targetView)
        {
            if (attackerView == null || targetView == null) return false;
            // A character cannot fight themself.
            if (attackerView == targetView) return false;
            Character attacker = attackerView.Character;
            Character target = targetView.Character;
            if (attacker == null || target == null) return false;
            if (!attacker.IsAlive || !target.IsAlive) return false;

            // A character who may not engage of their own accord cannot start
            // a fight (see CombatState.MayAutoEngage).
            if (!CombatState.MayAutoEngage(attacker)) return false;

            if (attacker.Fighting != null)
            {
                // Already fighting: switching targets keeps the current round timer, so the next
                // blow lands on the new target when it was due.
                CombatState.Retarget(attacker, target);
                attackerView.PushProjection();
                return true;
            }

            // SetFighting may refuse, in which case no fight is joined and nothing is pushed.
            if (!CombatState.SetFighting(attacker, target, -1)) return false;

            // A player starting a fight with a mobile sets off its kill program.
            if (!attacker.IsNpc) MobProgService.Fire(target, MobTrigger.Kill, attacker);

            // No message of its own: the next round opens the exchange, and a
            // line here would be a duplicate before it.
            attackerView.PushProjection();
            return true;
        }

        /// <summary>
        /// Uses the named skill against the user's resolved target and
        /// applies the result. <paramref name="argument"/> is what was typed after the name.
        /// </summary>
        public SkillResult UseSkill(CharacterView userView, string skillName, Item targetItem = null, string argument = null)
        {
            // A missing user yields the default result, which reports nothing started, allowed or
            // fired.
            if (userView == null || userView.Character == null) return default;

            Character user = userView.Character;
            // The target comes from the user's current selection, not from the skill name.
            CharacterView targetView = Targeting.Resolve(userView);
            Character target = targetView != null ? targetView.Character : null;

            SkillResult result = SkillExecution.Use(user,
                                                    skillName,
                                                    target,
                                                    DistanceFrom(userView),
                                                    RoundSeconds,
                                                    Time.time,
                                                    Random,
                                                    targetItem,
                                                    argument);
            Apply(userView, result);
            return result;
        }

        /// <summary>
        /// A mob program's cast: the spell goes off at once at the user's level, with nothing
        /// learned, paid or wound up, on <paramref name="victim"/> or on whoever the spell's own
        /// target rules pick, and is applied as any fired skill is. <paramref name="targetName"/>
        /// is the name the program gave, named in the warning when the cast finds no one.
        /// </summary>
        public void ForceSkill(CharacterView userView, string spellName, Character victim, string targetName)
        {
            if (userView == null || userView.Character == null) return;

            Character user = userView.Character;
            ItemCastResult cast = ItemCasting.Cast(user, spellName, user.Level, victim, null, Random,
                                                   CommandDispatcher.Near(user), Time.time, RoundSeconds);
            if (!cast.Cast)
            {
                Debug.LogWarning($"[SelroVan][mprog] {user.Name} could not cast '{spellName}' " +
                                 $"at '{targetName}': {cast.Message ?? cast.Refusal.ToString()}");
                return;
            }

            Apply(userView, new SkillResult
            {
                Skill = spellName,
                Fired = true,
                Target = cast.Victim,
                Outcome = cast.Outcome,
                Messages = cast.Outcome.Messages ?? new List<AddressedMessage>(),
                Learned = cast.Outcome.Learned ?? new List<SkillLearned>(),
                ShouldEngage = cast.ShouldEngage,
            });
        }

        /// <summary>
        /// Any character's distance from <paramref name="userView"/>, in world
        /// units; infinite for one with no view.
        /// </summary>
        private Func<Character, float> DistanceFrom(CharacterView userView)
        {
            return delegate (Character other)
            {
                if (other == null) return float.PositiveInfinity;
                CharacterView otherView = CharacterRegistry.ViewFor(other);
                if (otherView == null) return float.PositiveInfinity;
                return Vector3.Distance(userView.transform.position,
                                        otherView.transform.position);
            };
        }

        /// <summary>
        /// What a finished skill still has to put on the server's character and
        /// the messages that announce it -- everywhere a skill resolves, whether
        /// it began there (when it has a cast line) or finished (see
        /// <see cref="TickCasting"/>).
        /// </summary>
        private void Apply(CharacterView userView, SkillResult result)
        {
            Character user = userView.Character;

            // An empty message is skipped so the user is not sent a blank line.
            if (!string.IsNullOrEmpty(result.Message))
            {
                Messenger.Send(user, GameMessage.System(result.Message));
            }

            Messenger.Send(result.Messages);
            Messenger.Send(CombatNarrator.NarrateLearning(result.Learned));

            // A cast that has only begun is not yet resolved; cooldown, projectile, kill and
            // engage all wait for TickCasting to call Apply again with the finished result.
            if (result.Started && user.Casting != null)
            {
                // The cast bar and its wind-up are fixed the instant the cast
                // begins, from the same character's casting so the HUD and the
                // server resolution reading it cannot disagree.
                Tell(userView, input => input.TargetCastStarted(user.Casting.Skill, user.Casting.Duration));
                userView.PushProjection();
                return;
            }

            // Cooldowns are shown only for a skill that was allowed; a refused use leaves the HUD
            // as it was.
            if (result.Allowed)
            {
                Tell(userView, input => input.TargetCooldown(result.Skill,
                                                             user.Cooldowns.RemainingOn(result.Skill, Time.time),
                                                             user.Cooldowns.GlobalRemaining(Time.time)));
            }

            // Allowed but not fired still changed the user's state, so it is pushed; a refused use
            // is not.
            if (!result.Fired)
            {
                if (result.Allowed) userView.PushProjection();
                return;
            }

            CharacterView targetView = result.Target != null
                ? CharacterRegistry.ViewFor(result.Target)
                : null;

            ShowProjectile(userView, targetView, result);
            // What the rules leave to the game: the traveller of a gate, teleport or recall is
            // moved, and a conjured creature is given a body beside its caster.
            if (result.Outcome.Relocation.HasValue)
            {
                (Character Traveller, float X, float Y) move = result.Outcome.Relocation.Value;
                CharacterView travellerView = CharacterRegistry.ViewFor(move.Traveller);
                if (CommandDispatcher.CanRelocate(travellerView))
                    CommandDispatcher.Relocate(travellerView, move.X, move.Y, false);
            }
            if (result.Outcome.Summoned != null && SelroVan.Rules.Commands.LoadVerb.SpawnIntoWorld != null)
                SelroVan.Rules.Commands.LoadVerb.SpawnIntoWorld(result.Outcome.Summoned, user);
            userView.PushProjection();
            if (targetView != null) targetView.PushProjection();

            // A spell that kills is a death, not an opening strike: award it
            // the way a physical kill is awarded.
            if (result.Outcome.Killed && targetView != null)
            {
                OnKilled(userView, targetView);
                return;
            }

            // A hostile spell begins a fight like anything else hostile.
            if (result.ShouldEngage && targetView != null)
            {
                // The target turns on the caster, not the other way round; TryEngage still applies
                // MayAutoEngage to the target.
                TryEngage(targetView, userView);
            }
        }

        /// <summary>
        /// Advances a character's in-flight cast, and completes it once it has
        /// had its wind-up time. An interrupted cast is reported and dropped.
        /// </summary>
        private void TickCasting(CharacterView view)
        {
            Character character = view.Character;
            SkillCast cast = character.Casting;
            // No cast in progress means nothing to advance.
            if (cast == null) return;

            // The cast is given the round length and the current time; a null ending means it is
            // neither done nor broken.
            CastEnding? ending = Casting.Tick(character, RoundSeconds, Time.time);
            if (ending == null) return;   // still mid-air, and nothing moved

            if (ending.Value != CastEnding.Completed)
            {
                Messenger.Send(character, GameMessage.System(CastEndingMessage(ending.Value)));
                Tell(view, input => input.TargetCastEnded());
                view.PushProjection();
                return;
            }

            // The wind-up closed: the cast line is finished at once (so the cast
            // bar reads empty), and the spell resolves against whoever the caster
            // is locked on to -- or is still in reach with -- at this moment.
            Tell(view, input => input.TargetCastEnded());

            SkillResult result = SkillExecution.CompleteCast(character, cast,
                                                             DistanceFrom(view),
                                                             RoundSeconds, Time.time, Random);
            Apply(view, result);
        }

        /// <summary>A spell's projectile, played from the caster to the target.</summary>
        private void ShowProjectile(CharacterView userView,
                                    CharacterView targetView,
                                    SkillResult result)
        {
            // A self-cast or targetless skill shows no projectile.
            if (targetView == null || targetView == userView) return;
            // Only a spell has a travelling shot.
            if (!SkillLookup.IsSpell(result.Skill)) return;
            userView.ShowProjectile(result.Skill, targetView);
        }

        /// <summary>Runs <paramref name="what"/> on a connected player's combat input, if any.</summary>
        private static void Tell(CharacterView view, Action<PlayerCombatInput> what)
        {
            // Monsters and players with no connection have no client to drive.
            if (view == null || view.connectionToClient == null) return;
            PlayerCombatInput input = view.GetComponent<PlayerCombatInput>();
            if (input == null) return;
            what(input);
        }

        /// <summary>What the caster is told when a cast ends without completing.</summary>
        private static string CastEndingMessage(CastEnding ending)
        {
            switch (ending)
            {
                case CastEnding.Moved:
                    return "You move, and your concentration goes with you.";
                case CastEnding.Interrupted:
                    return "Your concentration is broken.";
                default:
                    return "You stop concentrating.";
            }
        }

        /// <summary>How close a group-mate must be to share in a war kill.</summary>
        [Tooltip("How close a group-mate must be to share in a war kill.")]
        public float WarShareRange = 6f;

        /// <summary>
        /// Awards a player kill's war trophies to the killer's group members
        /// near the victim, and the final-blow bonus to the killer.
        /// </summary>
        private void AwardWarPoints(CharacterView killerView, CharacterView victimView)
        {
            Character killer = killerView.Character;
            Character victim = victimView.Character;
            if (killer == null || victim == null) return;
            // Only player kills of players count as war kills.
            if (killer.IsNpc || victim.IsNpc) return;

            var sharers = new List<Character>();
            foreach (Character member in Grouping.MembersWith(killer))
            {
                if (member == null) continue;
                CharacterView memberView = CharacterRegistry.ViewFor(member);
                if (memberView == null) continue;
                // Distance is measured to where the victim fell, not to the killer, so a
                // group-mate near the killer but far from the body gets nothing.
                if (Vector3.Distance(memberView.transform.position,
                                     victimView.transform.position) > WarShareRange)
                    continue;

                sharers.Add(member);
            }

            foreach (SelroVan.Rules.War.WarAward award in SelroVan.Rules.War.WarKill.Resolve(killer, victim, sharers))
            {
                // A first kill adds the victim to the trophy; any other count reports the running
                // tally.
                string message = award.TrophyCount == 1
                    ? $"Adding {victim.Name} to your trophy."
                    : $"You have killed {victim.Name} {award.TrophyCount} times.";
                Messenger.Send(award.Beneficiary, GameMessage.System(message));
            }

            if (SelroVan.Rules.War.WarKill.RecordFinalBlow(killer, victim))
                Messenger.Send(killer,
                               GameMessage.System("FINAL BLOW bonus awarded to you!"));
        }

        /// <summary>
        /// Kills <paramref name="victimView"/> outright, without a fight's
        /// rewards: the corpse is left and the victim removed or sent home.
        /// </summary>
        public void Slay(CharacterView killerView, CharacterView victimView)
        {
            if (killerView == null || victimView == null) return;
            if (killerView.Character == null || victimView.Character == null) return;

            Character victim = victimView.Character;
            // Slay pays no experience or war trophies and announces no death, unlike OnKilled.
            CombatState.StopFighting(victim, killerView.Character);
            // The victim's round timer is cleared at once so no further round is resolved for them
            // before Extract.
            nextRoundAt.Remove(victim);
            victimView.PushProjection();

            LeaveCorpse(killerView.Character, victim, victimView);
            // Killed is raised after the corpse is on the ground and before Extract, so a handler
            // still sees the victim where they fell.
            Killed?.Invoke(killerView, victimView);
            Extract(victim, victimView);
        }

        /// <summary>
        /// Takes <paramref name="victimView"/> out of the world with no corpse and no rewards:
        /// any fight ends and the victim is removed or sent home, as after a death.
        /// </summary>
        public void Purge(CharacterView victimView)
        {
            if (victimView == null || victimView.Character == null) return;

            Character victim = victimView.Character;
            if (victim.Fighting != null) CombatState.StopFighting(victim, victim.Fighting);
            Extract(victim, victimView);
        }

        /// <summary>
        /// A kill in a fight: ends it, announces the death, pays the killer's
        /// group, leaves the corpse and removes or sends home the victim.
        /// </summary>
        private void OnKilled(CharacterView killerView, CharacterView victimView)
        {
            Character victim = victimView.Character;
            CombatState.StopFighting(victim, killerView.Character);
            nextRoundAt.Remove(victim);
            // Both timers are dropped: the killer's fight has ended, so a new one starts with a
            // full wait.
            nextRoundAt.Remove(killerView.Character);

            Messenger.Send(CombatNarrator.NarrateDeath(killerView.Character, victim));
            // Experience is awarded before the corpse is made or the victim extracted, while the
            // victim's stats and position are intact.
            AwardExperience(killerView, victimView);
            AwardWarPoints(killerView, victimView);

            killerView.PushProjection();
            victimView.PushProjection();

            LeaveCorpse(killerView.Character, victim, victimView);
            Killed?.Invoke(killerView, victimView);
            Extract(victim, victimView);
        }

        /// <summary>
        /// A dead monster is destroyed; a dead player is revived and moved to
        /// their kingdom's death room, if the map has one.
        /// </summary>
        private void Extract(Character victim, CharacterView victimView)
        {
            if (victim == null) return;

            // Whoever dies or is purged stops following, and whoever followed them stops too.
            Following.Died(victim, CharacterRegistry.Living);

            // Removed again here because Extract is the common end of both Slay and OnKilled.
            nextRoundAt.Remove(victim);
            nextRegenAt.Remove(victim);
            nextConditionAt.Remove(victim);

            if (victim.IsNpc)
            {
                // Destroying a monster's object also removes its registration, which is why Update
                // ticks from a copy of the roster.
                if (victimView != null && victimView.gameObject != null)
                    NetworkServer.Destroy(victimView.gameObject);
                return;
            }

            // A player is revived before being moved, whether or not a death room exists.
            Death.Revive(victim);
            (float, float)? home = Death.HomeFor(victim.Kingdom);
            if (home.HasValue)
            {
                victim.X = home.Value.Item1;
                victim.Y = home.Value.Item2;
                if (victimView != null)
                {
                    // The rules' position is set first and then copied to the transform, so sight
                    // and distance checks see the new place.
                    victimView.ApplyPositionToTransform();
                    victimView.PushProjection();
                }
            }
            else
            {
                Debug.LogWarning($"[SelroVan] No death room for {victim.Kingdom} in the loaded map, so " +
                                 "'" + victim.Name + "' woke where they fell.");
                if (victimView != null) victimView.PushProjection();
            }
        }

        /// <summary>
        /// A dying mobile's death program runs, the death cry sounds, and the victim's corpse
        /// is put on the ground where they fell.
        /// </summary>
        private void LeaveCorpse(Character killer, Character victim, CharacterView victimView)
        {
            if (victim == null) return;

            // Without a view the corpse falls at the world origin.
            Vector3 where = victimView != null ? victimView.transform.position : Vector3.zero;
            MobProgService.Fire(victim, MobTrigger.Death, killer);
            SoundDeathCry(killer, victim, where);

            Item corpse = Corpse.Make(victim, killer, Random);
            if (corpse == null) return;
            Ground.Put(corpse, where.x, where.y);
        }

        /// <summary>
        /// The victim's death cry: those near hear its line, those in the rooms its exits lead to
        /// hear the far-off one, and a body part it leaves falls where the victim fell.
        /// </summary>
        private void SoundDeathCry(Character killer, Character victim, Vector3 where)
        {
            DeathCry.Result cry = DeathCry.Cry(victim, killer, Random);
            CommandDispatcher.Announce(CommandDispatcher.Near(victim), victim, cry.ToRoom);
            if (cry.Part != null) Ground.Put(cry.Part, where.x, where.y);

            if (!WorldRooms.TryRoomAt(where.x, where.y, out int here)
                || !WorldRooms.TryDescribe(here, out RoomData room)) return;
            var beside = new HashSet<int>();
            foreach (ExitData exit in room.Exits)
                if (exit != null && exit.ToVnum != here) beside.Add(exit.ToVnum);
            var farOff = new List<Character>();
            foreach (Character listener in CharacterRegistry.Living)
                if (WorldRooms.TryRoomAt(listener.X, listener.Y, out int there) && beside.Contains(there))
                    farOff.Add(listener);
            CommandDispatcher.Announce(farOff, victim, cry.FarOff);
        }

        /// <summary>
        /// Shares the kill's experience across the killer's group, announcing
        /// each level gained and re-sending a levelled player's toolbar.
        /// </summary>
        private void AwardExperience(CharacterView killerView, CharacterView victimView)
        {
            foreach (GroupShare share in GroupExperience.SharesFor(killerView.Character,
                                                                   victimView.Character,
                                                                   Random))
            {
                // A zero or negative share is neither announced nor applied.
                if (share.Experience <= 0L) continue;

                Messenger.Send(share.Member, CombatNarrator.Experience(share.Experience));

                IReadOnlyList<LevelGain> gains = Levelling.GainExperience(share.Member,
                                                                          share.Experience,
                                                                          Random);
                foreach (LevelGain gain in gains)
                {
                    Messenger.Send(share.Member, CombatNarrator.LevelUp(gain));
                    Debug.Log($"[SelroVan] '{share.Member.Name}' reached level {gain.Level} " +
                              $"(+{gain.Health} hp, +{gain.Mana} mana).");
                }

                // Only a member who levelled gets a pushed projection and a re-sent toolbar,
                // because levels can unlock new skills.
                if (gains.Count > 0)
                {
                    CharacterView memberView = CharacterRegistry.ViewFor(share.Member);
                    if (memberView != null)
                    {
                        memberView.PushProjection();
                        PlayerCombatInput input = memberView.GetComponent<PlayerCombatInput>();
                        if (input != null) input.SendToolbar();
                    }
                }
            }
        }

        /// <summary>
        /// Resolves one round between two engaged characters if they are
        /// within melee range: damage, the death consequences if it kills,
        /// then the victim's response.
        /// </summary>
        private void ResolveRound(CharacterView attackerView, CharacterView targetView)
        {
            Character attacker = attackerView.Character;
            Character target = targetView.Character;

            float away = Vector3.Distance(attackerView.transform.position,
                                          targetView.transform.position);
            // Out of melee reach but inside DisengageRange, the round is spent without a blow and
            // the timer still advances.
            if (away > MeleeRange) return;

            RoundResult round = MultiHit.ResolveRound(attacker, target, Random);

            Messenger.Send(CombatNarrator.Narrate(attacker, target, round));
            Messenger.Send(CombatNarrator.NarrateLearning(round.Learned));

            attackerView.PushProjection();
            targetView.PushProjection();

            // A killing round goes straight to OnKilled; a dead target neither retaliates, flees
            // nor calls for help.
            if (round.Killed)
            {
                OnKilled(attackerView, targetView);
                return;
            }

            // Retaliation comes first, so a victim who then flees has already chosen whom to
            // fight.
            Retaliate(victimView: targetView, attackerView: attackerView);
            CheckFlee(targetView, round.TotalDamage);
            CallForHelp(attackerView, targetView);

            // A fighting mobile runs its fight program each round, and its hit-point program
            // when that did not run.
            if (!MobProgService.Fire(attacker, MobTrigger.Fight, target))
                MobProgService.Fire(attacker, MobTrigger.HitPointCount, target);
        }

        /// <summary>
        /// Lets nearby would-be assistants join the fight, on both sides:
        /// the attacker's helpers first, then the defender's. See
        /// <see cref="SelroVan.Rules.Npc.Assist.Responders"/> for who actually
        /// answers.
        /// </summary>
        private void CallForHelp(CharacterView attackerView, CharacterView targetView)
        {
            // The attacker's side recruits first, so their helpers can be drawn from candidates
            // the defender's side would also want.
            RecruitFor(allyView: attackerView, enemyView: targetView);
            RecruitFor(allyView: targetView, enemyView: attackerView);
        }

        /// <summary>
        /// One direction of <see cref="CallForHelp"/>: finds whoever is close
        /// enough to <paramref name="allyView"/> to hear the fight and lets
        /// <see cref="SelroVan.Rules.Npc.Assist.Responders"/> decide which of them
        /// joins in.
        /// </summary>
        private void RecruitFor(CharacterView allyView, CharacterView enemyView)
        {
            Character ally = allyView.Character;
            Character enemy = enemyView.Character;
            if (ally == null || enemy == null) return;
            // No one is recruited against an enemy already dead.
            if (!enemy.IsAlive) return;

            helpers.Clear();
            foreach (CharacterView candidate in CharacterRegistry.All)
            {
                if (candidate == null || candidate.Character == null) continue;
                // Each candidate is checked against the ally's position, not the enemy's.
                if (!SelroVan.Rules.Npc.Assist.CanAssist(candidate.Character)) continue;
                if (Vector3.Distance(allyView.transform.position,
                                     candidate.transform.position) > AssistRange)
                    continue;
                helpers.Add(candidate.Character);
            }
            if (helpers.Count == 0) return;

            // No message of its own: the responder's next round against this
            // enemy carries the blow, the same as Retaliate below.
            foreach (Character responder in SelroVan.Rules.Npc.Assist.Responders(ally,
                                                                            enemy,
                                                                            helpers,
                                                                            Random))
            {
                // Responders join without waiting for their own attack; their first blow comes
                // after a full round interval.
                CombatState.SetFighting(responder, enemy, -1);
                CharacterView responderView = CharacterRegistry.ViewFor(responder);
                if (responderView != null) responderView.PushProjection();
            }
        }

        // Scratch list for RecruitFor.
        private readonly List<Character> helpers = new List<Character>();

        /// <summary>
        /// How close a would-be assistant must be to the ally for
        /// <see cref="CallForHelp"/> to count them as having heard the fight.
        /// </summary>
        [Tooltip("How far away a monster can notice a fight and join it.")]
        public float AssistRange = 6f;

        /// <summary>
        /// A victim with nobody to fight turns on the attacker, if they may
        /// engage of their own accord (see
        /// <see cref="SelroVan.Rules.Combat.CombatState.MayAutoEngage"/>).
        /// </summary>
        private void Retaliate(CharacterView victimView, CharacterView attackerView)
        {
            Character victim = victimView.Character;
            // A victim already fighting someone else keeps that fight rather than switching.
            if (victim.Fighting != null) return;

            if (!CombatState.MayAutoEngage(victim)) return;

            CombatState.SetFighting(victim, attackerView.Character, -1);

            // No message of its own: the victim's next round in the fight
            // carries the counter-blow, so one line here would only pair up
            // with it as a duplicate.
            victimView.PushProjection();
        }

        /// <summary>
        /// After taking damage a fighting character may flee; if so their
        /// round timer is dropped.
        /// </summary>
        private void CheckFlee(CharacterView view, int damageTaken)
        {
            Character character = view.Character;
            if (character.Fighting == null) return;

            // Fleeing is decided on the damage just taken this round.
            if (CombatState.ShouldFleeAfterDamage(character, damageTaken, Random) ==
                CombatState.FleeReason.None)
            {
                return;
            }

            // Fleeing ends the fight, and its round timer goes with it so a later fight starts
            // with a full wait.
            CombatState.Flee(character, 3f);
            nextRoundAt.Remove(character);
            view.PushProjection();
        }

        /// <summary>
        /// When each fighting character's next round is due.
        /// </summary>
        private readonly Dictionary<Character, float> nextRoundAt = new Dictionary<Character, float>();

        // Scratch lists, so a frame does not allocate while everyone is at rest.
        private readonly List<CharacterView> ticking = new List<CharacterView>();
        private readonly List<Character> decaying = new List<Character>();
        private readonly Dictionary<Character, float> nextRegenAt = new Dictionary<Character, float>();
        private readonly Dictionary<Character, float> nextConditionAt = new Dictionary<Character, float>();
    }
}
