using System.Collections.Generic;

namespace SelroVan.Rules.Items
{
    /// <summary>
    /// What eating or drinking came to, for the caller to deliver and apply.
    /// </summary>
    public struct ConsumeResult
    {
        /// <summary>The lines for the eater or drinker, in order.</summary>
        public List<string> Said;

        /// <summary>The line for the room, or null when the room sees nothing.</summary>
        public string Room;

        /// <summary>The food eaten or the source drunk from.</summary>
        public Item Item;

        /// <summary>Whether the item is used up and must be removed.</summary>
        public bool Consumed;

        /// <summary>Whether anything was eaten or drunk at all.</summary>
        public bool Succeeded;
    }
}
