using SelroVan.Rules.Flags;

namespace SelroVan.Rules
{
    /// <summary>
    /// A timed effect on a character, with its remaining duration in wall-clock
    /// seconds (see <see cref="Rules.Affects.PulseTickSeconds"/>).
    /// </summary>
    public class CharacterAffect
    {
        public int Where;

        public int Type;

        public int Level;

        /// <summary>
        /// Seconds left to run, counting down by <see cref="SelroVan.Rules.Affects.Tick"/>.
        /// A negative value is permanent and is never decremented or retired.
        /// </summary>
        public float TimeRemaining;

        /// <summary>
        /// Any negative value counts as permanent, not only this one.
        /// </summary>
        public const float Permanent = -1f;

        /// <summary>
        /// What this affect changes, and by how much.
        /// </summary>
        public ApplyLocation Location;

        public int Modifier;

        /// <summary>
        /// The state this affect puts the affected in, an AffFlags bit.
        /// Folded into the cached AffectedBy set on every recompute.
        /// </summary>
        public int Bitvector;

        public bool IsPermanent
        {
            // Zero is not permanent; Tick retires it on the next pass.
            get { return TimeRemaining < 0f; }
        }
    }
}
