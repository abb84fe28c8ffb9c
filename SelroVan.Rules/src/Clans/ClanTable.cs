using System;

using SelroVan.Rules.World;

namespace SelroVan.Rules.Clans
{
    /// <summary>
    /// The clans, by number.
    /// </summary>
    public static class ClanTable
    {
        /// <summary>
        /// No clan at all.
        /// </summary>
        public const int None = 0;

        /// <summary>
        /// How many there are.
        /// </summary>
        public static int Count => All.Length;

        /// <summary>
        /// Whether a number names one of them.
        /// </summary>
        public static bool IsValid(int clan) => clan > 0 && clan < All.Length;

        /// <summary>
        /// The name of one.
        /// </summary>
        public static string NameOf(int clan) => IsValid(clan) ? All[clan].Name : "";

        /// <summary>
        /// The tag it bears.
        /// </summary>
        public static string WhoNameOf(int clan) => IsValid(clan) ? All[clan].WhoName : "";

        /// <summary>
        /// Whether it is independent; an unknown number counts as such.
        /// </summary>
        public static bool IsIndependent(int clan) => !IsValid(clan) || All[clan].Independent;

        /// <summary>
        /// The side it fights for.
        /// </summary>
        public static Kingdom SideOf(int clan) => IsValid(clan) ? All[clan].Side : Kingdom.None;

        /// <summary>
        /// This builds one row of All; a row's position in that array is its clan number.
        /// </summary>
        private static ClanInfo Row(string name, string whoName, bool independent, Kingdom side)
        {
            return new ClanInfo { Name = name, WhoName = whoName, Independent = independent, Side = side };
        }

        /// <summary>
        /// Which one a name refers to; zero for none.
        /// </summary>
        public static int Lookup(string name)
        {
            // A blank name matches nothing, so no prefix lookup can land on row 0.
            if (string.IsNullOrWhiteSpace(name)) return None;
            name = name.Trim();

            // Matching is by case-insensitive prefix, and the first row in table order wins. "r"
            // finds "rom" before "Rage", so reordering rows changes what abbreviations mean.
            for (int i = 0; i < All.Length; i++)
            {
                string candidate = All[i].Name;
                // Row 0 has an empty name and is skipped, so None can only come back as "not
                // found".
                if (candidate.Length > 0 && candidate.StartsWith(name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return None;
        }

        /// <summary>
        /// Every clan, indexed by its number.
        /// </summary>
        public static readonly ClanInfo[] All = new[]
        {
            Row("", "", true, Kingdom.None),
            Row("loner", "[ Loner ] ", true, Kingdom.None),
            Row("rom", "[  ROM  ] ", false, Kingdom.None),
            Row("Pestilence", "[{GP{Be{Gs{Bt{Gi{Bl{Ge{Bn{Gc{Be{r] ", false, Kingdom.Tier),
            Row("Chaos", "[Chaos] ", false, Kingdom.Undermountain),
            Row("Wulfpack", "[Wulfpack] ", false, Kingdom.Kael),
            Row("Rage", "[{RR{Ya{Rg{Ye{r] ", false, Kingdom.Undermountain),
            Row("Order", "[Order] ", false, Kingdom.Undermountain),
            Row("Outcast", "{b* {rOutcast {b* ", false, Kingdom.Tier),
            Row("Legion", "[Legion] ", false, Kingdom.Tier),
            Row("MunkyPack", "[{GM{Bunky{GP{Back{r] ", false, Kingdom.Tier),
            Row("Ironshield", "[{rIron{DS{Wh{wi{De{Wl{wd{r] ", false, Kingdom.Kael),
            Row("Ice", "[{BIce{r] ", false, Kingdom.Undermountain),
            Row("Pantheon", "[{YP{Wa{Yn{Wt{Yh{We{Yo{Wn{r] ", false, Kingdom.Tier),
            Row("Seeker", "[{DSeeker{r] ", false, Kingdom.Kael),
            Row("Themis", "[{bT{wH{bE{wM{bI{wS{r] ", false, Kingdom.Tier),
            Row("Undead", "[{wU{Dn{wd{De{wa{Dd{r] ", false, Kingdom.Tier),
            Row("Laerkai", "{B<{D?{B>{DLaerkai{B<{D?{B> ", false, Kingdom.Tier),
            Row("Anarchy", "{W[{bAnarchy{W] ", false, Kingdom.Tier),
            Row("Fallen", "{b[{DFallen{b] ", false, Kingdom.Tier),
            Row("OST", "{YOST ", false, Kingdom.Kael),
            Row("Mutiny", "{r[{cMutiny{r] ", false, Kingdom.Kael),
            Row("Free Corps", "{w[{gFree Corps{w] ", false, Kingdom.Kael),
            Row("Militia", "[{CM{Bi{Cl{Bi{Ct{Bi{Ca{r] ", false, Kingdom.Undermountain),
        };
    }
}
