namespace SelroVan.Rules
{
    /// <summary>How one character is shown to another, and the text to show.</summary>
    public struct IdentityLabel
    {
        /// <summary>
        /// The kind decides IsAnonymous and IsForeign; Text is only what to print.
        /// </summary>
        public IdentityKind Kind;
        public string Text;

        /// <summary>True when the true name is hidden behind a mask.</summary>
        public bool IsAnonymous => Kind == IdentityKind.Masked || Kind == IdentityKind.MaskedNewbie;

        /// <summary>True for anything other than the plain true name.</summary>
        public bool IsForeign => Kind != IdentityKind.Name;
    }
}
