/*
 * Plays a looping clip on one SpriteRenderer. Play sets the renderer, clip and rate and shows the
 * cursor's current frame, Update passes the rate and elapsed time to a LoopingFrames cursor each
 * frame, and Stop empties the clip. The component stays enabled only while there is a renderer and
 * more than one frame.
 */
using System;
using SelroVan.Rules.Movement;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>Animates one SpriteRenderer as a fixed-rate loop of sprites.</summary>
    [AddComponentMenu("SelroVan/Animated Sprite")]
    public class AnimatedSprite : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer target;
        [SerializeField] private float frameRate = 8f;
        [SerializeField] private Sprite[] frames = Array.Empty<Sprite>();

        private readonly LoopingFrames cursor = new LoopingFrames();

        /// <summary>
        /// A single-frame clip counts as not playing: Play still shows that frame, but Update has
        /// nothing to cycle.
        /// </summary>
        public bool IsPlaying => frames is { Length: > 1 } && target != null;

        /// <summary>Swaps the renderer and clip being animated and shows the frame the cursor is on.</summary>
        public void Play(SpriteRenderer renderer, Sprite[] clip, float fps)
        {
            target = renderer;
            frames = clip ?? Array.Empty<Sprite>();
            if (fps > 0f) frameRate = fps;

            if (target != null && frames.Length > 0)
            {
                // The cursor is not reset between clips, so its frame is clamped into the new
                // clip's range; a cursor on frame 5 with a 3-frame clip shows frame 2.
                target.sprite = frames[Mathf.Clamp(cursor.Frame, 0, frames.Length - 1)];
            }

            enabled = IsPlaying;
        }

        public void Stop()
        {
            frames = Array.Empty<Sprite>();
            enabled = false;
        }

        private void Update()
        {
            if (!IsPlaying) return;
            // The rate is pushed every Update, so a new fps given to Play applies from the next
            // frame.
            cursor.FrameRate = frameRate;
            target.sprite = frames[cursor.Advance(Time.deltaTime, frames.Length)];
        }
    }
}
