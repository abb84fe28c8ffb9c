using UnityEngine;

namespace SelroVan.UI
{
    /// <summary>
    /// What the ground scatters share: one holder in the scene for each kind of mark, so the
    /// marks do not crowd the scene's root.
    /// </summary>
    public static class SectorScatter
    {
        /// <summary>
        /// The holder named <paramref name="name"/>, made at the scene's root the first time and
        /// kept in <paramref name="root"/> after that; made again if it has been destroyed.
        /// </summary>
        public static Transform MarksRoot(ref Transform root, string name)
        {
            if (root == null) root = new GameObject(name).transform;
            return root;
        }
    }
}
