/*
 * Classifies items as light or darkness sources and inspects what characters wear in the light
 * slot. Each per-character test goes through InLightSlot, and DarknessFrom scans a group of
 * characters, letting the first lit source it meets decide.
 */
namespace SelroVan.Rules.Items
{
    public static class Light
    {
        public const int LightBallVnum = 21;
        public const int DarkBallVnum = 24;

        public static bool IsLit(Item item)
        {
            // Any non-zero LightHours counts as lit, negative values included; a null item or null
            // template is unlit.
            return item?.Template != null && item.Template.LightHours != 0;
        }

        public static bool IsLight(Item item)
        {
            return item?.Template != null
                && item.Template.Type == ItemType.Light
                && IsLit(item);
        }

        public static bool IsDarkness(Item item)
        {
            return item?.Template != null
                && item.Template.Type == ItemType.Dark
                && IsLit(item);
        }

        public static Item InLightSlot(Character character)
        {
            return character?.WornAt(WearLocation.Light);
        }

        public static bool CarriesLight(Character character)
        {
            return IsLight(InLightSlot(character));
        }

        public static bool CarriesDarkness(Character character)
        {
            return IsDarkness(InLightSlot(character));
        }

        /// <summary>
        /// Returns false at the first character holding a lit light item and true at the first
        /// holding lit darkness, so enumeration order decides a mixed group; a null list, or one
        /// with neither, gives null.
        /// </summary>
        public static bool? DarknessFrom(System.Collections.Generic.IEnumerable<Character> nearby)
        {
            if (nearby == null) return null;

            foreach (Character character in nearby)
            {
                if (character == null) continue;

                Item held = InLightSlot(character);
                if (IsLight(held)) return false;
                if (IsDarkness(held)) return true;
            }

            return null;
        }
    }
}
