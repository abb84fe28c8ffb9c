using System;
using System.Net;

namespace SelroVan.Rules.Admin
{
    /// <summary>
    /// An address or network prefix (192.0.2.0/24, 2001:db8::/32) that an
    /// address ban is written against.  IPv4 and IPv6 share one type; the
    /// widest network accepted is a /8 in either family.
    /// </summary>
    public struct AddressMask
    {
        /// <summary>
        /// The widest prefix accepted, in bits.  Anything shorter is refused.
        /// </summary>
        public const int NarrowestPrefix = 8;

        /// <summary>
        /// Null only on the default value, which is what a failed TryParse leaves behind; IsValid
        /// rests on that.
        /// </summary>
        public IPAddress Network { get; private set; }
        public int PrefixBits { get; private set; }

        public bool IsValid { get { return Network != null; } }

        /// <summary>
        /// True when the mask covers more than a single address.
        /// </summary>
        public bool IsNetwork
        {
            // A /32 v4 or /128 v6 mask is a single host, so it is not a network.
            get { return IsValid && PrefixBits < Bits(Network); }
        }

        /// <summary>
        /// Parses "address" or "address/bits".  Without a prefix the mask is
        /// the family's full length.  Host bits below the prefix are zeroed.
        /// </summary>
        public static bool TryParse(string text, out AddressMask mask)
        {
            // Reset first so every false return hands back an invalid mask, never a half-filled
            // one.
            mask = new AddressMask();
            if (String.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();

            string address = text;
            int bits = -1;
            int slash = text.IndexOf('/');

            if (slash >= 0)
            {
                address = text.Substring(0, slash);
                // Int32.TryParse accepts a leading sign, so "/-3" parses; the NarrowestPrefix
                // check below refuses it.
                if (!Int32.TryParse(text.Substring(slash + 1), out bits)) return false;
            }

            IPAddress addr;
            if (!TryParseAddress(address, out addr)) return false;

            int max = Bits(addr);
            if (max == 0) return false;
            // No slash leaves bits at -1, which becomes the full length: 32 for v4, 128 for v6.
            if (bits < 0) bits = max;

            if (bits > max) return false;
            // This applies to both families, so a v6 /8 is accepted just as a v4 /8 is.
            if (bits < NarrowestPrefix) return false;

            mask = new AddressMask { Network = Truncate(addr, bits), PrefixBits = bits };
            return true;
        }

        /// <summary>
        /// Whether a word has the punctuation of an address or mask (a dot,
        /// a colon or a slash).  A word with none of them is a name.
        /// </summary>
        public static bool LooksLikeAddress(string text)
        {
            if (String.IsNullOrWhiteSpace(text)) return false;
            string t = text.Trim();
            for (int i = 0; i < t.Length; i++)
            {
                char c = t[i];
                // Only punctuation is tested, so a name such as "bob.smith" is taken for an
                // address and then refused as one.
                if (c == '.' || c == ':' || c == '/') return true;
            }
            return false;
        }

        public bool Contains(IPAddress address)
        {
            if (!IsValid || address == null) return false;

            // A dual-stack listener can hand over ::ffff:192.0.2.5 for a v4 caller,
            // and a ban on 192.0.2.0/24 has to catch that too.
            address = Unmap(address);
            // After unmapping, a v4 caller is never tested against a v6 network, or the other way
            // round.
            if (address.AddressFamily != Network.AddressFamily) return false;

            byte[] a = Network.GetAddressBytes();
            byte[] b = address.GetAddressBytes();
            if (a.Length != b.Length) return false;

            // For /20, whole is 2 and rest is 4: two bytes are compared outright and the top four
            // bits of the third.
            int whole = PrefixBits / 8;
            int rest = PrefixBits % 8;

            // Whole bytes first, then the remaining bits of the next byte.
            for (int i = 0; i < whole; i++)
                if (a[i] != b[i]) return false;

            // Stopping here also keeps a[whole] from being read past the end when PrefixBits is
            // the full length.
            if (rest == 0) return true;

            // For rest 4 this is 0xF0; the byte cast drops the bits shifted above the low eight.
            int keep = (byte)(0xFF << (8 - rest));
            return (a[whole] & keep) == (b[whole] & keep);
        }

        /// <summary>Parse-and-test in one, for callers that do not want to
        /// keep the parsed address around.</summary>
        public bool Contains(string address)
        {
            IPAddress parsed;
            return TryParseAddress(Clean(address), out parsed) && Contains(parsed);
        }

        /// <summary>
        /// An address with a colon is handed to the framework as IPv6.  A
        /// dotted address must have exactly four decimal parts of at most
        /// three digits, each no more than 255 and without leading zeros.
        /// </summary>
        public static bool TryParseAddress(string text, out IPAddress address)
        {
            address = null;
            if (String.IsNullOrWhiteSpace(text)) return false;
            text = text.Trim();

            if (text.IndexOf(':') >= 0)
                return IPAddress.TryParse(text, out address);

            string[] parts = text.Split('.');
            if (parts.Length != 4) return false;

            byte[] octets = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                string p = parts[i];
                if (p.Length == 0 || p.Length > 3) return false;

                // Digits only, and no leading zeros.
                for (int j = 0; j < p.Length; j++)
                    if (p[j] < '0' || p[j] > '9') return false;
                // Refusing "010" keeps an octal-looking part from being read as decimal ten.
                if (p.Length > 1 && p[0] == '0') return false;

                int v;
                if (!Int32.TryParse(p, out v) || v > 255) return false;
                octets[i] = (byte)v;
            }

            address = new IPAddress(octets);
            return true;
        }

        public override string ToString()
        {
            if (!IsValid) return "";
            return Network + "/" + PrefixBits;
        }

        /// <summary>
        /// The address as it would arrive, with [v6] brackets removed and a
        /// port after a single colon stripped.
        /// </summary>
        public static string Clean(string address)
        {
            if (String.IsNullOrWhiteSpace(address)) return "";
            address = address.Trim();

            if (address.Length > 0 && address[0] == '[')
            {
                int rb = address.IndexOf(']');
                // rb > 1 leaves "[]" as it stands, since it has nothing between the brackets to
                // return.
                if (rb > 1) return address.Substring(1, rb - 1);
            }

            int colon = address.IndexOf(':');
            // Exactly one colon means host:port; two or more mean a bare IPv6 address, which is
            // left whole.
            if (colon > 0 && address.IndexOf(':', colon + 1) < 0)
                return address.Substring(0, colon);

            return address;
        }

        public static IPAddress Unmap(IPAddress address)
        {
            if (address == null) return null;
            return address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
        }

        /// <summary>32 for IPv4, 128 for IPv6, 0 for anything else.</summary>
        private static int Bits(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            // The framework only gives 4 or 16 bytes, but any other length returns 0 and is
            // refused by TryParse.
            return b.Length == 4 ? 32 : b.Length == 16 ? 128 : 0;
        }

        /// <summary>The address with everything below the prefix zeroed.</summary>
        private static IPAddress Truncate(IPAddress address, int prefix)
        {
            byte[] b = address.GetAddressBytes();
            for (int i = 0; i < b.Length; i++)
            {
                int left = i * 8;
                // A byte wholly below the prefix is cleared; a byte the prefix ends inside keeps
                // its top bits. For /20, byte 2 keeps its top 4 bits.
                if (left >= prefix)
                    b[i] = 0;
                else if (prefix - left < 8)
                    b[i] &= (byte)(0xFF << (8 - (prefix - left)));
            }
            return new IPAddress(b);
        }
    }
}
