using System;

namespace SelroVan.Rules.Admin
{
    public class BanEntry
    {
        /// <summary>Account or Address - an entry is one or the other, never
        /// None.</summary>
        public BanSubject Kind;

        /// <summary>Account name or AddressMask.ToString().</summary>
        public string Subject;
        public string Reason;
        public string SetBy;
        public int Authority;
        public DateTime SetAt;

        /// <summary>null = permanent</summary>
        public DateTime? ExpiresAt;

        private AddressMask mask;
        private bool masked;

        public AddressMask Mask
        {
            get
            {
                if (!masked)
                {
                    masked = true;
                    // The Subject is parsed on first use and kept, even when the parse fails;
                    // changing Subject afterwards does not refresh the mask.
                    AddressMask.TryParse(Subject, out mask);
                }
                return mask;
            }
        }

        public bool IsPermanent
        {
            get { return ExpiresAt == null; }
        }

        public bool IsLive(DateTime now)
        {
            // ExpiresAt is strictly after now, so a ban ends at the exact instant it expires.
            return IsPermanent || ExpiresAt.Value > now;
        }

        // Account names are compared ignoring case, so "Bob" cannot slip
        // past a ban on "bob".

        public bool CatchesAccount(string account)
        {
            return Kind == BanSubject.Account && !String.IsNullOrEmpty(account)
                && String.Equals(Subject, account, StringComparison.OrdinalIgnoreCase);
        }

        public bool CatchesAddress(string address)
        {
            // An invalid Mask never matches, so an address entry whose Subject does not parse
            // catches nobody.
            return Kind == BanSubject.Address && Mask.IsValid && Mask.Contains(address);
        }
    }
}
