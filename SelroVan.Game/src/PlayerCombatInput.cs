using System.Linq;
using SelroVan.Rules;
using SelroVan.Rules.Combat;
using SelroVan.Rules.Commands;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SelroVan.Game
{
    /// <summary>
    /// Turns player input into combat intent.
    ///
    /// This is the only component that reads input. It never mutates a character:
    /// every attack and every skill is sent to the server as a command,
    /// and the server resolves it with the same rule as for NPCs — an SSF attack,
    /// and the skill's own cast time. A modified client can press `space` a hundred
    /// times a second; the server decides what actually happens.
    /// </summary>
    [AddComponentMenu("SelroVan/Player Combat Input")]
    [RequireComponent(typeof(CharacterView))]
    public class PlayerCombatInput : NetworkBehaviour
    {
        /// <summary>
        /// Cached once in Awake; RequireComponent guarantees the component exists, but its
        /// Character can still be null, which every command checks.
        /// </summary>
        private CharacterView view;

        /// <summary>
        /// How far the server will look for a target when the player attacks.
        /// </summary>
        [Tooltip("How far the server will look for a target when the player attacks.")]
        public float TargetSearchRange = 3f;

        private void Awake()
        {
            view = GetComponent<CharacterView>();
        }

        private void Update()
        {
            // Every client runs Update on every player object; only the owner's copy may turn keys
            // into commands, or one keypress would be sent once per visible player.
            if (!isOwned) return;

            // Typing into chat must not fire attacks and skills. The console is open while
            // this runs, so its field holds keyboard focus — test it before reading keys.
            if (KeyboardFocus.IsTyping) return;

            var keyboard = Keyboard.current;
            // Keyboard.current is null when no keyboard is attached, as on a headless server.
            if (keyboard == null) return;

            // wasPressedThisFrame fires once per press, so holding space sends a single command,
            // not one per frame.
            if (keyboard.spaceKey.wasPressedThisFrame)
                CmdAttackTarget();

            // A stand-in until skill slots exist. One key per skill is what
            // the design wants anyway: "no middle-of-the-screen ability bar".
            if (keyboard.qKey.wasPressedThisFrame)
                CmdDisengage();
        }

        /// <summary>
        /// Attack what the player has selected.
        ///
        /// The target came from CmdSelectTarget. This re-checks at the moment of the
        /// attack rather than trusting a selection made seconds ago: it may have fled,
        /// or died.
        /// </summary>
        [Command]
        public void CmdAttackTarget()
        {
            if (view == null || view.Character == null) return;
            // No active combat service means no rules to resolve with; the command is dropped
            // silently rather than queued.
            if (CombatService.Active == null) return;

            Character attacker = view.Character;
            if (!attacker.IsAlive) return;

            // Targeting is resolved again here on the server rather than taken from the client.
            CharacterView target = Targeting.Resolve(view);

            // Nothing valid selected → attack the nearest enemy within reach, so the key
            // still does something for a player who never selected (and select it, the way
            // a click would have).
            if (target == null || !Hostility.CanAttack(attacker, target.Character))
            {
                target = NearestEnemy(attacker);
                if (target == null) return;
                // The fallback target becomes the selection, so the next press attacks the same
                // enemy without searching again.
                Targeting.Select(view, target);
            }

            // Reach is taken from the combat service so player and NPC attacks share one range.
            float reach = CombatService.Active.MeleeRange;
            Vector3 offset = target.transform.position - transform.position;

            // Distance is compared squared in x and y only; z is ignored. With reach 1.5, an
            // offset of (1, 1) gives 2 <= 2.25, so it is in reach.
            if (offset.x * offset.x + offset.y * offset.y <= reach * reach)
            {
                CombatService.Active.TryEngage(view, target);
                return;
            }

            // Out of reach: travel to it, and strike on arrival — "follow the
            // click, then begin combat". This is server-side, so NPCs walk to you the
            // same way you walk to them. The goal is the target's transform, so the
            // chase is live: a target that keeps moving is followed, not walked to the
            // silhouette where it last stood.
            CharacterMovement movement = GetComponent<CharacterMovement>();
            // Without a movement component an out-of-reach attack does nothing; the selection made
            // above still stands.
            if (movement == null) return;

            // Captured so the callback checks the target chosen now, even if the selection changes
            // during the walk.
            CharacterView walking = target;
            // The callback runs later, on arrival, so every condition is checked again inside it
            // rather than trusted from this moment.
            movement.Approach(target.transform, reach, () =>
            {
                if (CombatService.Active == null) return;
                // The attacker may have died or lost its character on the way.
                if (view.Character == null || !view.Character.IsAlive) return;

                // It may have been defeated or moved on while you walked to it.
                if (walking == null || walking.Character == null || walking.Character.IsDead)
                    return;
                if (!Hostility.CanAttack(view.Character, walking.Character))
                    return;

                CombatService.Active.TryEngage(view, walking);
            });
        }

        private CharacterView NearestEnemy(Character self)
        {
            // Excludes this player's own view, so a character that could pass the hostility test
            // against itself is never picked.
            return CharacterRegistry.NearestTo(transform.position, TargetSearchRange,
                candidate => candidate != view
                          && candidate.Character != null
                          && Hostility.CanAttack(self, candidate.Character));
        }

        /// <summary>
        /// A skill on your bar. The server resolves it, so a modified client cannot
        /// decide what the skill does.
        /// </summary>
        [Command]
        public void CmdUseSkill(string skillName)
        {
            if (view == null || view.Character == null) return;
            if (CombatService.Active == null) return;

            // The skill name is client-supplied text; deciding what it means and whether it is
            // allowed is left to UseSkill.
            CombatService.Active.UseSkill(view, skillName);
        }

        public override void OnStartAuthority()
        {
            // Ask for the bar now that the server is listening for this command. Asking in
            // OnStartServer instead would lose the race: that reaches the server first and
            // finds no handler yet, which is why the bar arrived empty.
            CmdRequestToolbar();
        }

        public override void OnStopClient()
        {
            // Only the owning client fills the skill state, so only it clears it; other players'
            // objects stopping must not wipe this player's bar.
            if (isOwned) ClientSkillState.Clear();
        }

        /// <summary>
        /// The client asks for its bar. Asking, not being handed it: a modified client
        /// can send any command, but the reply below carries a list only this server
        /// computed.
        /// </summary>
        [Command]
        private void CmdRequestToolbar()
        {
            SendToolbar();
        }

        /// <summary>Server → this player's client: the bar.</summary>
        [Server]
        public void SendToolbar()
        {
            if (view == null || view.Character == null) return;
            // The object may have no client connection, and then there is nobody to reply to.
            if (connectionToClient == null) return;

            var slots = ToolbarLayout.For(view.Character);
            var ids = new string[slots.Count];
            var kinds = new int[slots.Count];
            var labels = new string[slots.Count];
            for (int i = 0; i < slots.Count; i++)
            {
                // Null ids and labels are sent as empty strings so each array entry holds a
                // string.
                ids[i] = slots[i].Id ?? string.Empty;
                // The kind is sent as an int and cast back to ToolbarActionKind on the client, so
                // both ends must keep the same enum values.
                kinds[i] = (int)slots[i].Kind;
                labels[i] = slots[i].ShortLabel ?? string.Empty;
            }
            TargetToolbar(ids, kinds, labels);
        }

        /// <summary>The bar, as the server worked it out.</summary>
        [TargetRpc]
        private void TargetToolbar(string[] ids, int[] kinds, string[] labels)
        {
            // The three arrays are parallel and indexed by ids.Length, so SendToolbar must keep
            // them the same length.
            var actions = new System.Collections.Generic.List<ToolbarAction>(ids.Length);
            for (int i = 0; i < ids.Length; i++)
                actions.Add(new ToolbarAction { Id = ids[i], Kind = (ToolbarActionKind)kinds[i], ShortLabel = labels[i] });
            ClientSkillState.SetSlots(actions);
        }

        [TargetRpc]
        public void TargetCooldown(string skillName, float seconds, float globalSeconds)
        {
            // Cooldowns are stamped with this client's Time.time, for the same clock-skew reason
            // as the cast below.
            ClientSkillState.Spend(skillName, seconds, globalSeconds, Time.time);
        }

        [TargetRpc]
        public void TargetCastStarted(string skillName, float duration)
        {
            // The server's clock and ours are skewed by network round-trips, so the
            // cast is drawn on OUR clock: start now and run for the declared duration.
            ClientSkillState.BeginCast(skillName, Time.time, Time.time + duration);
        }

        [TargetRpc]
        public void TargetCastEnded()
        {
            ClientSkillState.EndCast();
        }

        /// <summary>
        /// Select a target. Only the state is set here, no attack: select,
        /// then SPACE attacks that selection. One key per verb, per the design.
        ///
        /// The step runs on the server, which knows who has what and where. Asking for
        /// "the nearest enemy" here would be the client deciding combat state (which only
        /// the server does) — it can only say what it pointed at. `candidate` is the
        /// NetworkIdentity of a CharacterView, or null for "no target".
        /// </summary>
        [Command]
        public void CmdSelectTarget(NetworkIdentity candidate)
        {
            // The candidate comes from the client and may name any networked object; one with no
            // CharacterView becomes a null selection.
            if (view == null) return;

            // Can be null: the player pointed at nothing.
            Targeting.Select(view, candidate == null ? null : candidate.GetComponent<CharacterView>());
        }

        /// <summary>Clears the selection. The subject is the sender — there is no
        /// target argument a modified client could forge.</summary>
        [Command]
        public void CmdClearTarget()
        {
            // Clears only the sender's own view.
            Targeting.Clear(view);
        }

        [Command]
        private void CmdDisengage()
        {
            // A stand-in for the disengage skill until the toolbar exists.
            // Fighting → slip away. Not fighting → the short safety shuffle, as before.
            if (view == null || view.Character == null) return;
            var character = view.Character;
            // Being in a fight decides the branch: flee and push the new state out, otherwise just
            // set the disengage timer.
            if (character.Fighting != null)
            {
                // 3s, not the design's 5 — walking away from a fight is not the
                // same as a rogue's dedicated disengage skill, and 5s felt like half
                // the fight.
                SelroVan.Rules.Combat.CombatState.Flee(character, 3f);
                // Fleeing changes combat state on the server, so the projection is pushed at once
                // rather than waiting for the next update.
                view.PushProjection();
                return;
            }
            // Outside a fight only the timer is set and no projection is pushed.
            character.DisengageSeconds = 3f;
        }
    }
}
