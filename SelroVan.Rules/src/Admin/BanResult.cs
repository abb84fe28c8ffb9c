using System.Collections.Generic;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// What a ban or allow came to: the lines for the operator and, when a ban was set or
    /// lifted, what the caller must put into or take out of force.
    /// </summary>
    public struct BanResult
    {
        public BanOutcome Outcome;
        public List<string> Said;

        /// <summary>The ban set; null unless one was.</summary>
        public BanEntry Entry;

        /// <summary>What kind of subject, and which, was banned or allowed.</summary>
        public BanSubject Kind;
        public string Subject;
    }
}
