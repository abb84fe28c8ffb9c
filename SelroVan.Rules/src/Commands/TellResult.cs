using SelroVan.Rules.Flags;

namespace SelroVan.Rules.Commands
{
    // The outcome of a tell: the line back to the speaker and, when it
    // arrives, the line to the target.
    public struct TellResult
    {
        public string ToSpeaker;
        /// <summary>null when nothing is delivered to the target.</summary>
        public string ToTarget;
        public Character Target;
        public bool Silenced;
        /// <summary>
        /// Delivered is derived from ToTarget alone, so a silenced tell must leave it null.
        /// </summary>
        public bool Delivered => ToTarget != null;
    }
}
