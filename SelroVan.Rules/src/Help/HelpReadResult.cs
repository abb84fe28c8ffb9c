/*
 * The count of help entries loaded, with a list of problems met while reading them.
 */
using System.Collections.Generic;

namespace SelroVan.Rules.Help
{
    public struct HelpReadResult
    {
        public int Loaded;
        public List<string> Problems;
    }
}
