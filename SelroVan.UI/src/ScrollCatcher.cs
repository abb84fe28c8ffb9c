using UnityEngine;

namespace SelroVan.UI
{
    // The invisible plate that owns a scroll view's background drags.
    //
    // It is a Graphic that draws nothing: it stays a raycast target, so drags
    // on the empty background go to the scroll view instead of panning the
    // camera, while nothing shows on screen.
    [AddComponentMenu("SelroVan/Scroll Catcher")]
    public class ScrollCatcher : UnityEngine.UI.Graphic
    {
        /// <summary>
        /// Clearing the mesh draws nothing, but the Graphic stays a raycast target, so drags on the
        /// empty background reach the scroll view.
        /// </summary>
        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
