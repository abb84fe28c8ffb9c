using UnityEngine;

namespace SelroVan.Game
{
    /// <summary>
    /// Projects content graphics under a gameplay transform. Logic keeps
    /// driving the parent in square world coordinates, while this
    /// presentation-only child takes a local offset that moves the art to its
    /// projected position.
    ///
    /// Add this component under the object whose position is the square
    /// origin.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public sealed class IsoProjected : MonoBehaviour
    {
        Transform root;
        bool wasEnabled;

        void Awake()
        {
            // Cached once here. LateUpdate picks the parent up again if it was null at Awake.
            root = transform.parent;
        }

        void LateUpdate()
        {
            if (root == null) root = transform.parent;
            if (root == null) return;
            // On switching to square view the offset is zeroed once, and then left alone.
            if (!IsoView.Enabled)
            {
                if (wasEnabled) transform.localPosition = Vector3.zero;
                wasEnabled = false;
                return;
            }

            wasEnabled = true;
            Vector3 world = root.position;
            Vector2 projected = IsoView.Project(world);
            // The offset is the projected point minus the square point. Example: a parent at (2,0)
            // projects to (1.5,0.75), giving a local offset of (-0.5,0.75).
            Vector3 local = new Vector3(projected.x - world.x, projected.y - world.y, 0f);
            Vector3 scale = root.lossyScale;
            // localPosition is scaled by the parent chain, so dividing by lossyScale keeps the
            // on-screen offset exact. A zero axis is left undivided to avoid dividing by zero.
            if (scale.x != 0f) local.x /= scale.x;
            if (scale.y != 0f) local.y /= scale.y;
            transform.localPosition = local;
        }
    }
}
