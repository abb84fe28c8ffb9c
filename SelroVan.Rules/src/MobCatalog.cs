namespace SelroVan.Rules
{
    using System.Collections.Generic;

    /// <summary>
    /// The world's index of mobile templates by vnum. Each template is registered
    /// here once; world resets and the immortal tools then look a template up by
    /// vnum rather than carrying a second copy of it. Registering a vnum again
    /// replaces the template held for it.
    /// </summary>
    public static class MobCatalog
    {
        /// <summary>
        /// Static and shared by the whole process; Clear is the only way to empty it between tests.
        /// </summary>
        private static readonly Dictionary<int, MobTemplate> byVnum = new Dictionary<int, MobTemplate>();

        /// <summary>Registers a template by its vnum, which must be positive.</summary>
        public static void Register(MobTemplate template)
        {
            if (template == null) throw new System.ArgumentNullException(nameof(template));
            // Zero and negative vnums are refused because TryGet by vnum is the only way back to a
            // template.
            if (template.Vnum <= 0)
                throw new System.ArgumentException(
                    $"Mob '{template.ShortDescription}' has no vnum. The vnum is the identity -- "
                    + "a template without one cannot be referenced by a reset or loaded by an administrator.",
                    nameof(template));
            // The indexer assigns rather than adds, so a duplicate vnum silently replaces the
            // earlier template.
            byVnum[template.Vnum] = template;
        }

        /// <summary>The registered template, or false -- never a guess by name.</summary>
        public static bool TryGet(int vnum, out MobTemplate template) => byVnum.TryGetValue(vnum, out template);

        /// <summary>Every registered template, in no particular order.</summary>
        public static IEnumerable<MobTemplate> All => byVnum.Values;

        /// <summary>How many templates are registered, for the immortal zone listing and tests.</summary>
        public static int Count => byVnum.Count;

        /// <summary>Forgets everything, for tests that rebuild the catalog.</summary>
        public static void Clear() => byVnum.Clear();
    }
}
