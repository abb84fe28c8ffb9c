using System;
using System.Collections.Generic;
using SelroVan.Rules;
using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>The scenery art library: every dressing key a region placement can name, resolved to its sprite.</summary>
    /// <remarks>
    /// A key this library does not contain - or a library not yet assigned - resolves to nothing rather
    /// than a crash.
    /// </remarks>
    [AddComponentMenu("SelroVan/Decor Art Library")]
    public class DecorArtLibrary : MonoBehaviour
    {
        [Serializable]
        public struct Entry
        {
            /// <summary>
            /// Matched case-insensitively; with duplicate keys the first entry wins.
            /// </summary>
            public string key;          // "ruins.arch.temple" — the gallery shows it, placement files name it
            /// <summary>
            /// Tabs are deduplicated case-insensitively, so differently cased names share the first
            /// spelling.
            /// </summary>
            public string tab;          // "Temple ruins" — the gallery's tab strip, in first-appearance order
            public bool passable;       // carpet, path, a lintel
            public bool overhead;       // a lintel or canopy, drawn over the party
            public Sprite sprite;       // the single frame a static scene draws
            /// <summary>Every frame of a short looping treatment, in order. Null or a single entry both
            /// mean a still: nothing animates unless a clip says so.</summary>
            public Sprite[] frames;
            /// <summary>Per-season art, indexed by season; a missing one draws the plain sprite.</summary>
            public Sprite[] seasons;
            /// <summary>The art drawn in the iso view, when the entry has any.</summary>
            public Sprite iso;
            /// <summary>Per-season iso art, indexed by season; a missing one draws the plain iso art.</summary>
            public Sprite[] isoSeasons;
        }

        [SerializeField] private Entry[] entries = Array.Empty<Entry>();

        /// <summary>
        /// Starts at the default season, so the first Update only raises SeasonChanged if the
        /// calendar is elsewhere.
        /// </summary>
        private Season drawn;

        public System.Collections.Generic.IReadOnlyList<DecorArtLibrary.Entry> All => entries;

        /// <summary>Replaces the catalogue; null leaves it empty.</summary>
        public void SetArt(DecorArtLibrary.Entry[] art) => entries = art ?? System.Array.Empty<DecorArtLibrary.Entry>();

        /// <summary>The library in use: the most recently awakened one, cleared when it is destroyed.</summary>
        public static DecorArtLibrary Active { get; private set; }

        /// <summary>Raised when the world calendar's season differs from the one last seen, so drawn art
        /// can be refreshed.</summary>
        public static event System.Action SeasonChanged;

        /// <summary>
        /// A second library awakened later replaces the first; destroying the older one then leaves
        /// Active intact.
        /// </summary>
        void Awake() => Active = this;
        void OnDestroy() { if (Active == this) Active = null; }

        private void Update()
        {
            var season = WorldCalendar.Season;
            // Polled each frame; subscribers hear only of changes, not the steady state.
            if (season == drawn) return;
            drawn = season;
            // A static event: subscribers must unsubscribe themselves, as it outlives any library.
            SeasonChanged?.Invoke();
        }

        /// <summary>The sprite a region placement's key names, in the current season and view, or null when
        /// no library is assigned or the key is one this library does not know.</summary>
        public static UnityEngine.Sprite SpriteFor(string key)
        {
            if (Active == null) return null;
            if (!Active.Lookup(key, out var entry)) return null;
            return Seasonal(entry);
        }

        /// <summary>The entry's art for the current season: in the iso view its iso art, when it has any;
        /// a season without art of its own draws the entry's plain art.</summary>
        public static UnityEngine.Sprite Seasonal(Entry entry)
        {
            var season = (int)WorldCalendar.Season;

            // A key with no iso art draws its plain self in the iso view, so this falls through.
            if (IsoView.Enabled && entry.iso != null)
            {
                // The season index is bounds-checked, so a short or null array falls back to the
                // plain iso art rather than throwing.
                if (entry.isoSeasons != null && season < entry.isoSeasons.Length && entry.isoSeasons[season] != null)
                    return entry.isoSeasons[season];
                return entry.iso;
            }

            // Reached outside iso view, or in iso view for an entry with no iso art, which uses
            // the flat seasonal art.
            if (entry.seasons != null && season < entry.seasons.Length && entry.seasons[season] != null)
                return entry.seasons[season];
            return entry.sprite;
        }

        /// <summary>The tab names, in catalogue order so the tabs read the way an author laid them out.
        /// Empty when no library is assigned, which keeps the gallery from drawing tabs around nothing.</summary>
        public static System.Collections.Generic.IEnumerable<string> Tabs()
        {
            if (Active == null) yield break;
            // A null or empty tab is never listed, though InTab(null) still returns entries with a
            // null tab.
            var seen = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (var entry in Active.entries)
                if (!string.IsNullOrEmpty(entry.tab) && seen.Add(entry.tab))
                    yield return entry.tab;
        }

        /// <summary>Every entry filed under a tab, compared without regard to case.</summary>
        public static System.Collections.Generic.IEnumerable<Entry> InTab(string tab)
        {
            if (Active == null) yield break;
            foreach (var entry in Active.entries)
                if (string.Equals(entry.tab, tab, System.StringComparison.OrdinalIgnoreCase))
                    yield return entry;
        }

        /// <summary>Whether the unit may step onto that placement. A key this library does not know is treated
        /// as passable, as is everything while no library is assigned.</summary>
        public static bool IsPassable(string key)
        {
            if (Active == null) return true;
            // Unknown keys are passable so missing art never blocks movement.
            return !Active.Lookup(key, out var entry) || entry.passable;
        }

        /// <summary>Whether the placed art is drawn over the party rather than beneath it — a lintel, a
        /// canopy. False for an unknown key, and while no library is assigned.</summary>
        public static bool IsOverhead(string key)
        {
            if (Active == null) return false;
            return Active.Lookup(key, out var entry) && entry.overhead;
        }

        /// <summary>Whether this library names the key at all, whether or not its art would load.</summary>
        public static bool Knows(string key)
        {
            return Active != null && Active.Lookup(key, out _);
        }

        /// <summary>The short looping treatment a key names, in order. Null for an unknown key, a still,
        /// and while no library is assigned.</summary>
        public static UnityEngine.Sprite[] ClipFor(string key)
        {
            if (Active == null) return null;
            if (!Active.Lookup(key, out var entry)) return null;
            // Single-frame clips return null so callers treat them as stills rather than starting
            // an animation.
            if (entry.frames == null || entry.frames.Length <= 1) return null;

            // The library's own array is returned, not a copy; changing it changes the library.
            return entry.frames;
        }

        /// <summary>Linear scan, comparing keys without regard to case.</summary>
        private bool Lookup(string key, out Entry found)
        {
            found = default;
            // Null or empty keys never match, even an entry whose key is empty.
            if (string.IsNullOrEmpty(key) || entries == null) return false;

            foreach (var entry in entries)
            {
                if (!string.Equals(entry.key, key, System.StringComparison.OrdinalIgnoreCase)) continue;
                found = entry;
                return true;
            }

            return false;
        }
    }
}
