namespace SelroVan.Rules.Groups
{
    /// <summary>
    /// One group member's part of a kill: the experience she is owed, or why she is owed
    /// nothing.
    /// </summary>
    public class GroupShare
    {
        public Character Member;
        public long Experience;

        /// <summary>Why the member gets nothing; the default when she gets her share.</summary>
        public GroupShareRefusal Refusal;
    }
}
