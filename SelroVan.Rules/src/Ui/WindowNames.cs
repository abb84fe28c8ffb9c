using System;
using System.Collections.Generic;

namespace SelroVan.Rules.Ui
{
    /// <summary>The windows whose places are kept for an account, by the name each is dragged under.</summary>
    public static class WindowNames
    {
        public const string Feedback = "feedback";
        public const string Inventory = "inventory";
        public const string Score = "score";
        public const string Skillbook = "skillbook";
        public const string War = "war";
        public const string WorldEditor = "worldeditor";

        private static readonly HashSet<string> known = new HashSet<string>(StringComparer.Ordinal)
        {
            Feedback, Inventory, Score, Skillbook, War, WorldEditor,
        };

        /// <summary>Whether a name is one of the windows; names are compared exactly.</summary>
        public static bool Known(string window)
        {
            return window != null && known.Contains(window);
        }
    }
}
