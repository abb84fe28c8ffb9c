using System;
using UnityEngine;
using Tables = SelroVan.Rules.Tables;
using Flags = SelroVan.Rules.Flags;

namespace SelroVan.Game
{
    /// <summary>
    /// The weapon art for a wielder — one frame per 22.5° — and the flight sprite a projectile
    /// carries. Keys are resolved against the scene's table; a key the table lacks resolves to null.
    /// </summary>
    [AddComponentMenu("SelroVan/Weapon Art")]
    public class WeaponArt : MonoBehaviour
    {
        /// <summary>Frames per full turn.</summary>
        public const int Angles = 16;

        public static WeaponArt Active { get; private set; }

        [SerializeField] private Entry[] entries = Array.Empty<Entry>();

        /// <summary>Replaces the key-to-frames table; null leaves it empty.</summary>
        public void SetArt(Entry[] art) => entries = art ?? Array.Empty<Entry>();

        [Serializable]
        public struct Entry
        {
            public string key;
            public Sprite[] angles;
        }

        private void Awake() => Active = this;

        private void OnDestroy()
        {
            if (Active == this) Active = null;
        }

        /// <summary>
        /// A key may list alternatives separated by '|'; the first that resolves to a frame wins,
        /// so a specific vnum art is tried before the class art.
        /// </summary>
        public static Sprite For(string key, float angleDegrees)
        {
            if (Active == null || string.IsNullOrEmpty(key) || Active.entries == null) return null;
            foreach (var alternative in key.Split('|'))
            {
                var sprite = Find(alternative, angleDegrees);
                if (sprite != null) return sprite;
            }
            return null;
        }

        /// <summary>One alternative's frame for the angle, or null where the table names no such
        /// art or has no frame at that index.</summary>
        private static Sprite Find(string key, float angleDegrees)
        {
            foreach (var entry in Active.entries)
            {
                if (!string.Equals(entry.key, key, StringComparison.OrdinalIgnoreCase)) continue;
                if (entry.angles == null || entry.angles.Length == 0) return null;
                // Frame 0 faces -90°, each frame adds 22.5° and the rounded index wraps at 16: 0°
                // gives round(4) = 4, and 180° gives 12.
                var octant = Mathf.RoundToInt((angleDegrees + 90f) / 22.5f) % Angles;
                // C# % keeps the sign, so angles below -101.25° would give a negative index
                // without this shift.
                if (octant < 0) octant += Angles;
                // A row with fewer than 16 frames resolves the missing angles to null, and the
                // next alternative is tried.
                return octant < entry.angles.Length ? entry.angles[octant] : null;
            }
            return null;
        }

        /// <summary>The weapon art key by class, <c>weapon-&lt;class&gt;_&lt;size&gt;</c>, lower case.</summary>
        public static string KeyFor(string weaponClass, string size)
            => "weapon-" + weaponClass.ToLowerInvariant() + "_" + size.ToLowerInvariant();

        /// <summary>A weapon class's name as it appears in art keys; "exotic" for anything else.</summary>
        public static string StripNameFor(Tables.WeaponClass weaponClass)
        {
            switch (weaponClass)
            {
                case Tables.WeaponClass.Sword: return "sword";
                case Tables.WeaponClass.Dagger: return "dagger";
                case Tables.WeaponClass.Staff: return "staff";
                case Tables.WeaponClass.Mace: return "mace";
                case Tables.WeaponClass.Axe: return "axe";
                case Tables.WeaponClass.Flail: return "flail";
                case Tables.WeaponClass.Whip: return "whip";
                case Tables.WeaponClass.Polearm: return "polearm";
                case Tables.WeaponClass.Bow: return "bow";
                default: return "exotic";
            }
        }

        /// <summary>A vnum's art key with the class path behind it, the class named by its strip.</summary>
        public static string KeyFor(int vnum, Tables.WeaponClass weaponClass, string size)
            => KeyFor(vnum, StripNameFor(weaponClass), size);

        /// <summary>The class a weapon key names, read from its last piece between the first '-'
        /// and the last '_'. None where the key is empty or the piece has no such part.</summary>
        public static Tables.WeaponClass ClassOf(string weaponKey)
        {
            if (string.IsNullOrEmpty(weaponKey)) return Tables.WeaponClass.None;
            // Only the last alternative is read, which is the class key produced by KeyFor:
            // "weapon-12_l|weapon-sword_l" gives Sword.
            var pieces = weaponKey.Split('|');
            var strip = pieces[pieces.Length - 1];
            var from = strip.IndexOf('-');
            var to = strip.LastIndexOf('_');
            // The class needs at least one character between '-' and '_'.
            if (from < 0 || to <= from + 1) return Tables.WeaponClass.None;
            var name = strip.Substring(from + 1, to - from - 1);
            foreach (Tables.WeaponClass value in Enum.GetValues(typeof(Tables.WeaponClass)))
                if (string.Equals(StripNameFor(value), name, StringComparison.OrdinalIgnoreCase))
                    return value;
            return Tables.WeaponClass.None;
        }

        /// <summary>A weapon's own key, <c>weapon-&lt;vnum&gt;_&lt;size&gt;</c>, piped ahead of the
        /// class key; no vnum front where the vnum is not positive.</summary>
        public static string KeyFor(int vnum, string weaponClass, string size)
        {
            var plain = KeyFor(weaponClass, size);
            // For vnum 12, class "sword" and size "L" this gives "weapon-12_l|weapon-sword_l".
            return vnum > 0
                ? $"weapon-{vnum}_{size.ToLowerInvariant()}|{plain}"
                : plain;
        }

        /// <summary>The suffixes a weapon special adds to the flight sprite's key.</summary>
        public const string FlamingSuffix = "_flaming";
        public const string FrostSuffix = "_frost";
        public const string ShockingSuffix = "_shocking";
        public const string VampiricSuffix = "_vampiric";
        public const string PoisonSuffix = "_poison";

        public static string SuffixFor(Flags.WeaponType special)
        {
            // The checks run in a fixed order, so a weapon with several specials takes only the
            // first suffix: flaming, frost, vampiric, shocking, then poison.
            if ((special & Flags.WeaponType.Flaming) != 0) return FlamingSuffix;
            if ((special & Flags.WeaponType.Frost) != 0) return FrostSuffix;
            if ((special & Flags.WeaponType.Vampiric) != 0) return VampiricSuffix;
            if ((special & Flags.WeaponType.Shocking) != 0) return ShockingSuffix;
            if ((special & Flags.WeaponType.Poison) != 0) return PoisonSuffix;
            return "";
        }

        /// <summary>Every alternative of the weapon key with the special's suffix appended;
        /// "" when either is empty.</summary>
        public static string FxKeyFor(string weaponKey, string suffix)
        {
            if (string.IsNullOrEmpty(weaponKey) || string.IsNullOrEmpty(suffix)) return "";
            // The suffix goes on every alternative: "weapon-12_l|weapon-sword_l" with "_frost"
            // gives "weapon-12_l_frost|weapon-sword_l_frost".
            var alternatives = weaponKey.Split('|');
            for (var i = 0; i < alternatives.Length; i++)
                alternatives[i] += suffix;
            return string.Join("|", alternatives);
        }
    }
}
