using System;
using Mirror;
using UnityEngine;
using SelroVan.Rules.Movement;

namespace SelroVan.Game
{
    /// <summary>
    /// Server-authoritative character movement. The owning client sends its keyboard
    /// direction as intent; the server steps the body on the world grid. The server can
    /// also walk the character to a target, steering around walls with A* pathfinding
    /// (`SelroVan.Rules/Movement`).
    /// </summary>
    [AddComponentMenu("SelroVan/Character Movement")]
    [RequireComponent(typeof(CharacterView))]
    public class CharacterMovement : NetworkBehaviour
    {
        [Tooltip("How many intent updates the owning client sends per second.")]
        public float IntentSendRate = 20f;

        private CharacterView view;
        private float intentX;
        private float intentY;
        private float nextSendTime;
        private float lastSentX;
        private float lastSentY;
        private Transform approachTarget;
        private float approachRange;
        private Action approachArrived;

        private readonly PathWalker walker = new PathWalker();

        /// <summary>The room this character was last seen in, for RoomTransitions.</summary>
        private int lastRoom = RoomTransitions.Nowhere;

        private void Awake()
        {
            view = GetComponent<CharacterView>();
        }

        // -------------------------------------------------------
        // Client -> Server: send movement intent
        // -------------------------------------------------------

        private void Update()
        {
            if (!isOwned) { return; }

            ReadLocalInput(out float keyX, out float keyY);
            // The phone's pad, while it asks for a direction, stands in for the keyboard.
            Vector2 wanted = PhoneControls.Combine(new Vector2(keyX, keyY), PhoneControls.Direction);
            float x = wanted.x;
            float y = wanted.y;

            // A changed direction is sent at once; an unchanged held direction is only resent when
            // the heartbeat interval has passed.
            bool changed = !Mathf.Approximately(x, lastSentX) || !Mathf.Approximately(y, lastSentY);
            bool heartbeat = Time.time >= nextSendTime;
            if (!changed && !heartbeat) { return; }
            // An idle player sends nothing: a zero direction goes out only once, when it first
            // changes to zero.
            if (!changed && x == 0f && y == 0f) { return; }

            // The rate is floored at 1 per second, so zero or negative values cannot divide by
            // zero. For example, 20 gives one send every 0.05 s.
            nextSendTime = Time.time + 1f / Mathf.Max(1f, IntentSendRate);
            lastSentX = x;
            lastSentY = y;
            CmdSetIntent(x, y);
            // The stop is also sent on the reliable channel, so it cannot be lost.
            if (x == 0f && y == 0f) { CmdStopReliably(); }
        }

        private static void ReadLocalInput(out float x, out float y)
        {
            x = 0f;
            y = 0f;
            // While a text field has focus, keys count as no movement, so the character stops
            // instead of walking while the player types.
            if (KeyboardFocus.IsTyping) { return; }
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb == null) { return; }

            // Opposite keys cancel out to 0; a diagonal gives (±1, ±1), and the input is not
            // normalised here.
            if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) { x -= 1f; }
            if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) { x += 1f; }
            if (kb.sKey.isPressed || kb.downArrowKey.isPressed) { y -= 1f; }
            if (kb.wKey.isPressed || kb.upArrowKey.isPressed) { y += 1f; }
        }

        [Command(channel = Channels.Unreliable)]
        private void CmdSetIntent(float x, float y)
        {
            // Typing a direction takes the character off a walk to a target:
            // holding WASD must not be fighting the target.
            CancelApproach();
            // The client's values are not trusted as sent: NaN or infinity becomes 0, and the rest
            // is clamped to [-1, 1].
            intentX = float.IsNaN(x) || float.IsInfinity(x) ? 0f : Mathf.Clamp(x, -1f, 1f);
            intentY = float.IsNaN(y) || float.IsInfinity(y) ? 0f : Mathf.Clamp(y, -1f, 1f);
            // This runs on the server, so it only sets the intent directly; a zero from any
            // channel ends movement.
        }

        /// <summary>
        /// The same stop, sent once on the reliable channel. `CmdSetIntent` rides the
        /// unreliable channel, which suits the steady stream of key-held updates but may
        /// lose the single "stop" that ends one.
        /// </summary>
        [Command]
        private void CmdStopReliably()
        {
            intentX = 0f;
            intentY = 0f;
        }

        // -------------------------------------------------------
        // Walking to a target
        // -------------------------------------------------------

        /// <summary>True while a walk to a target has the character's steering. Any typed
        /// direction takes steering back (`CmdSetIntent`).</summary>
        public bool IsApproaching { get { return approachTarget != null; } }

        /// <summary>
        /// Walk to a target until within <paramref name="range"/> of it, then call
        /// <paramref name="onArrival"/>. Steering follows the path walker's route rather
        /// than heading straight for the goal, so a target behind a wall is walked around.
        /// A null target ends any walk.
        /// </summary>
        [Server]
        public void Approach(Transform target, float range, Action onArrival)
        {
            approachTarget = target;
            // Range is floored at 0.1 so that arrival remains reachable. The range is compared
            // squared in StepApproach.
            approachRange = Mathf.Max(0.1f, range);
            approachArrived = onArrival;
            // Assigning first and then cancelling leaves no stale callback or route behind a null
            // target.
            if (target == null) { CancelApproach(); }
        }

        /// <summary>Drop a walk to a target — a typed direction or a death ends one.</summary>
        [Server]
        public void CancelApproach()
        {
            approachTarget = null;
            approachArrived = null;
            walker.Reset();
            intentX = 0f;
            intentY = 0f;
        }

        /// <summary>
        /// One steering step toward the approach target. True when this component HAS an
        /// answer for the body this fixed step (walking, blocked, or just arrived); false when
        /// it has none (no target, or there is no world to steer in).
        /// </summary>
        private bool StepApproach()
        {
            if (approachTarget == null) { return false; }
            Vector3 now = transform.position;
            Vector3 goalPos = approachTarget.position;
            float dx = goalPos.x - now.x;
            float dy = goalPos.y - now.y;
            // Arrival only checks x/y distance; z is ignored.
            if (dx * dx + dy * dy <= approachRange * approachRange)
            {
                // The callback is copied before CancelApproach clears it, so that a callback which
                // starts a new walk is not wiped out.
                Action arrived = approachArrived;
                CancelApproach();             // may issue the next walk
                arrived?.Invoke();
                return true;
            }
            WorldGrid grid = WorldGrid.Active;
            if (grid == null) { return false; }
            // Time.time is passed to the walker, which decides on re-routing itself; a false
            // return here means the character stands still this step.
            if (!walker.Steer(grid.Grid, now.x, now.y, goalPos.x, goalPos.y, Time.time,
                out float ax, out float ay))
            {
                intentX = 0f;                 // no route yet, or cornered: stand
                intentY = 0f;
                return true;
            }
            intentX = ax;
            intentY = ay;
            return true;
        }

        // -------------------------------------------------------
        // Server: authoritative simulation
        // -------------------------------------------------------

        private void FixedUpdate()
        {
            if (!isServer) { return; }

            var character = view != null ? view.Character : null;
            if (character == null) { return; }

            // A character whose position does not allow moving does not walk;
            // that also ends a walk in progress.
            if (!SelroVan.Rules.Movement.MovementRules.CanMove(character.Position))
            {
                intentX = 0f;
                intentY = 0f;
                CancelApproach();
                return;
            }

            // The approach, when active, overwrites the intent before stepping; otherwise the
            // intent sent by the client stands.
            StepApproach();
            if (intentX == 0f && intentY == 0f) { return; }

            WorldGrid grid = WorldGrid.Active;
            if (grid == null) { return; }

            // No step possible means the way is shut (the walker may need to
            // re-route), not that the body is done travelling.
            if (!SelroVan.Rules.Movement.MovementRules.TryStep(
                grid.Grid, character.X, character.Y, intentX, intentY,
                Time.fixedDeltaTime, character.AffectedBy,
                out float nx, out float ny))
            {
                // Only walks to a target report blockage; a keyboard push into a wall just does
                // nothing.
                if (approachTarget != null) { walker.Blocked(); }
                return;
            }

            walker.Moved();
            // The character model's coordinates and the transform are both updated so that the two
            // stay in step.
            character.X = nx;
            character.Y = ny;
            transform.position = new Vector3(nx, ny, transform.position.z);
            RoomTransitions.Notice(character, nx, ny, ref lastRoom);
            // Each step may bring the walker within reach of a trap.
            if (CombatService.Active != null) CombatService.Active.StepNearTraps(view);
        }

        [Server]
        public void Teleport(float x, float y)
        {
            var character = view != null ? view.Character : null;
            if (character != null)
            {
                character.X = x;
                character.Y = y;
            }
            transform.position = new Vector3(x, y, transform.position.z);
            // Told after the body stands there, so whoever greets the arrival finds it present.
            if (character != null) RoomTransitions.Notice(character, x, y, ref lastRoom);
            // The intent is cleared so a held direction does not carry on from the new spot,
            // though an active approach is left running.
            intentX = 0f;
            intentY = 0f;
        }
    }
}
