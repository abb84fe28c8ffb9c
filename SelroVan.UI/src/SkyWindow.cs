/*
 * Plain data holders for a sky display: SkyOverlay bundles a precipitation kind, a count and cloud
 * and bolt flags, and SkyDialArt is a serializable set of dial sprites.
 */
using SelroVan.Rules;
using UnityEngine;

namespace SelroVan.UI
{
    public struct SkyOverlay
    {
        public Precipitation Kind;

        public int Count;

        public bool Cloud;

        public bool Bolt;
    }

    [System.Serializable]
    public struct SkyDialArt
    {
        public Sprite Ring;

        public Sprite Day;

        public Sprite Night;

        public Sprite Dusk;

        public Sprite Marker;

        public Sprite Cloud;

        public Sprite Rain;

        public Sprite Snow;

        public Sprite Bolt;
    }
}
