using SelroVan.Rules.Movement;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Animates a character through the two grids the imported sheets use: rows by facing,
    /// columns by frame.
    ///
    /// <para>
    /// It walks while the object is moving on its own and stands still otherwise, so any mover
    /// that works by writing a position (the wildlife, the vehicles) is already animated.
    /// </para>
    /// </summary>
    [AddComponentMenu("SelroVan/Character Sprite")]
    [RequireComponent(typeof(SpriteRenderer))]
    public class CharacterSprite : MonoBehaviour
    {
        /// <summary>One cast member: their walk cycle, and their stance.</summary>
        [System.Serializable]
        public class Clip
        {
            public Sprite[] Frames;
            public bool IsPresent
            {
                // A clip with zero or negative columns counts as absent, which also keeps the
                // facing * columns arithmetic in Apply from using a zero row width.
                get { return Frames != null && Frames.Length > 0 && Columns > 0; }
            }

            /// <summary>Frames per row - the <c>-Columns=</c> the sheet was sliced with.</summary>
            public int Columns = 8;
        }

        /// <summary>Which cast member this is, and the art for each of them.</summary>
        [System.Serializable]
        public class Body
        {
            public string Key;
            public Clip Walk = new Clip();
            public Clip Idle = new Clip();
        }

        public Body[] Bodies;
        private Body body;

        /// <summary>The frame a stationary character wears.</summary>
        /// <remarks>
        /// Leave it at 0 for the cast - every one of them puts their feet together on their
        /// own. Any other frame reads as having moved a leg apart for no reason, which, on an
        /// object that moves by being set down, is what it was.
        /// </remarks>
        public int IdleFrame;

        public float FrameRate = 10f;
        public float CoastSeconds = 0.15f;

        /// <summary>How fast a character idles - one arm goes back and forth.</summary>
        /// <remarks>
        /// This is the whole of the animation most of them do: WASTEMAN stands there waving both
        /// his arms around, BEN works at his computer. It's the thing that keeps the game's people
        /// alive when none of them are going anywhere.
        /// </remarks>
        public float IdleFrameRate = 5f;

        private readonly WalkCycle cycle = new WalkCycle();
        private readonly LoopingFrames idle = new LoopingFrames();
        private SpriteRenderer spriteRenderer;
        private Vector3 previousPosition;
        private Facing facing;

        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            previousPosition = transform.position;

            // Falls back to the first body only if UseBody hasn't already picked one before Awake
            // ran.
            if (body == null && Bodies != null && Bodies.Length > 0)
            {
                body = Bodies[0];
            }

            Apply();
        }

        /// <summary>Switch to the named cast member, if we have art for them.</summary>
        /// <remarks>
        /// Asking for somebody with no art keeps whoever was on screen.
        /// </remarks>
        public void UseBody(string key)
        {
            if (Bodies == null || string.IsNullOrEmpty(key))
            {
                return;
            }

            foreach (Body candidate in Bodies)
            {
                // A body needs a walk clip to be chosen, while its idle clip may be missing.
                if (candidate != null && candidate.Key == key && candidate.Walk != null && candidate.Walk.IsPresent)
                {
                    body = candidate;
                    // The idle loop restarts from its first frame, so the new member doesn't pick
                    // up mid-swing where the previous one left off.
                    idle.Reset();
                    Apply();
                    return;
                }
            }

            Debug.LogWarning("[SelroVan] No body sprites for '" + key + "' on " + name + "; keeping the current ones.");
        }

        private void LateUpdate()
        {
            Vector3 position = transform.position;
            // Movement is inferred from how far the transform moved since the last frame, so
            // anything that sets the position directly gets animated without calling this
            // component.
            Vector3 delta = position - previousPosition;
            previousPosition = position;

            float dt = Time.deltaTime;
            // On a frame with zero deltaTime, such as a paused frame, velocity is taken as zero,
            // which avoids dividing by zero.
            float vx = dt > 0f ? delta.x / dt : 0f;
            float vy = dt > 0f ? delta.y / dt : 0f;

            // The current facing is passed in so the rules can keep it when there is no clear
            // direction of movement.
            facing = FacingRules.FromDelta(vx, vy, facing);
            // Below 0.1 units per second on both axes counts as standing still, so tiny drift
            // doesn't start the walk.
            bool moving = Mathf.Abs(vx) >= 0.1f || Mathf.Abs(vy) >= 0.1f;

            // Settings are copied every frame so that changes made in the inspector take effect
            // straight away.
            cycle.FrameRate = FrameRate;
            cycle.CoastSeconds = CoastSeconds;
            cycle.IdleFrame = IdleFrame;

            idle.FrameRate = IdleFrameRate;

            // Zero columns is passed when there is no walk clip, so the cycle advances without a
            // usable row width.
            cycle.Advance(moving, dt, body?.Walk != null ? body.Walk.Columns : 0);

            if (cycle.IsPlaying)
            {
                // Leaving an idle going takes over on the next one - WASTEMAN starts flailing his
                // arms in mid-swing otherwise.
                idle.Reset();
            }
            else if (HasIdle)
            {
                idle.Advance(dt, body.Idle.Columns);
            }

            Apply();
        }

        /// <summary>
        /// How far the top of the drawn sprite stands above the character's origin, in world
        /// units; 0 when nothing is drawn.
        /// </summary>
        public float Headroom
        {
            get
            {
                if (spriteRenderer == null || spriteRenderer.sprite == null)
                {
                    return 0f;
                }
                return spriteRenderer.bounds.max.y - transform.position.y;
            }
        }

        /// <summary>Whether the current member has an idle of their own, so "not walking" isn't always the feet together.</summary>
        private bool HasIdle
        {
            get { return body != null && body.Idle != null && body.Idle.IsPresent; }
        }

        /// <summary>
        /// The frame the current member stands still in - the first frame of the idle cycle when
        /// they have one, otherwise the first frame of the walk.
        /// </summary>
        /// <remarks>
        /// This is what a portrait should use rather than <c>sprite</c>: that's in whatever
        /// pose the last frame left it, which for GATECRASH II is feet apart and an arm in the air.
        /// </remarks>
        public Sprite PortraitFrame()
        {
            Clip clip = HasIdle ? body.Idle : body?.Walk;
            if (clip == null || !clip.IsPresent)
            {
                return null;
            }

            int frame = 0;

            // frame is always 0 at this point, so this clamp never changes it.
            if (frame < 0 || frame >= clip.Frames.Length)
            {
                frame = Mathf.Clamp(frame, 0, clip.Frames.Length - 1);
            }

            return clip.Frames[frame];
        }

        private void Apply()
        {
            if (spriteRenderer == null || body == null)
            {
                return;
            }

            // Stationary with an idle of their own plays it; moving (or a cast member
            // without one) keeps the step.
            bool useIdleClip = HasIdle && !cycle.IsPlaying;

            Clip clip = useIdleClip ? body.Idle : body.Walk;
            if (clip == null || !clip.IsPresent)
            {
                return;
            }

            int columns = clip.Columns;
            int frame = useIdleClip ? idle.Frame : cycle.Frame;

            // The sheet is laid out as one row per facing: with 8 columns, facing 2 and frame 3
            // give index 19.
            int index = (int)facing * columns + frame;

            if (index < 0 || index >= clip.Frames.Length)
            {
                // When the facing row runs past the sheet, this clamps the bare frame number,
                // which falls back to the first row rather than the last sprite.
                index = Mathf.Clamp(frame, 0, clip.Frames.Length - 1);
            }

            Sprite next = clip.Frames[index];
            // A null slot in the array leaves the previous sprite showing.
            if (next != null)
            {
                spriteRenderer.sprite = next;
            }
        }
    }
}
