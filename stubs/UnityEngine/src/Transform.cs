// Stand-in for the Unity engine, written from this tree's callers: Transform, RectTransform and
// RectTransformUtility. There is no rotation: nothing in the tree turns objects.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An object's place in the hierarchy and in the world.</summary>
    public class Transform : Component
    {
        [SerializeField] private Vector3 localPositionValue;
        [SerializeField] private Vector3 localScaleValue = Vector3.one;

        /// <summary>The parent, or null at the scene's root.</summary>
        internal Transform parentTransform;

        /// <summary>The children in sibling order.</summary>
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>Takes the place of another transform on the same object.</summary>
        internal virtual void TakeOver(Transform old)
        {
            localPositionValue = old.localPosition;
            localScaleValue = old.localScaleValue;
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform child in children) child.parentTransform = this;
            old.children.Clear();
            old.parentTransform = null;
        }

        /// <summary>The position relative to the parent.</summary>
        public virtual Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        /// <summary>The scale relative to the parent.</summary>
        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        /// <summary>The scale in the world.</summary>
        public Vector3 lossyScale => parentTransform == null
            ? localScaleValue
            : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        /// <summary>The position in the world.</summary>
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        /// <summary>A point in this transform's space, in the world.</summary>
        public Vector3 TransformPoint(Vector3 point) => position + Vector3.Scale(lossyScale, point);

        /// <summary>A world point, in this transform's space.</summary>
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 scale = lossyScale;
            Vector3 offset = point - position;
            return new Vector3(Divide(offset.x, scale.x), Divide(offset.y, scale.y), Divide(offset.z, scale.z));
        }

        private static float Divide(float value, float by) => by == 0f ? 0f : value / by;

        /// <summary>The parent, or null at the scene's root.</summary>
        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        /// <summary>The number of children.</summary>
        public int childCount => children.Count;

        /// <summary>The child at the sibling index.</summary>
        public Transform GetChild(int index) => children[index];

        /// <summary>Moves this transform to the end of its siblings, drawn over them.</summary>
        public void SetAsLastSibling()
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        /// <summary>Whether this transform is the given one or under it.</summary>
        public bool IsChildOf(Transform parent)
        {
            for (Transform at = this; at != null; at = at.parentTransform)
            {
                if (ReferenceEquals(at, parent)) return true;
            }
            return false;
        }

        /// <summary>Moves this transform under the parent; keeps its world position when asked.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform)) return;
            if (parent != null && parent.IsChildOf(this)) return;
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parentTransform?.children.Add(this);
            if (worldPositionStays) position = world;
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive) EngineLoop.HierarchyActivityChanged(gameObject, nowActive);
        }

    }

    /// <summary>The placement of an interface element inside its parent's rectangle.</summary>
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        [SerializeField] private Vector2 anchoredPositionValue;
        [SerializeField] private float depth;

        internal override void TakeOver(Transform old)
        {
            base.TakeOver(old);
            Vector3 at = old.localPosition;
            anchoredPositionValue = new Vector2(at.x, at.y);
            depth = at.z;
        }

        /// <summary>The lower left anchor, as a fraction of the parent's rectangle.</summary>
        public Vector2 anchorMin { get => anchorMinValue; set => anchorMinValue = value; }

        /// <summary>The upper right anchor, as a fraction of the parent's rectangle.</summary>
        public Vector2 anchorMax { get => anchorMaxValue; set => anchorMaxValue = value; }

        /// <summary>The point the rectangle is placed by, as a fraction of its size.</summary>
        public Vector2 pivot { get => pivotValue; set => pivotValue = value; }

        /// <summary>The size beyond the span between the anchors.</summary>
        public Vector2 sizeDelta { get => sizeDeltaValue; set => sizeDeltaValue = value; }

        /// <summary>The pivot's offset from the anchors' reference point.</summary>
        public Vector2 anchoredPosition { get => anchoredPositionValue; set => anchoredPositionValue = value; }

        /// <summary>The lower left corner's offset from the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPositionValue - Vector2.Scale(sizeDeltaValue, pivotValue);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDeltaValue -= change;
                anchoredPositionValue += Vector2.Scale(change, Vector2.one - pivotValue);
            }
        }

        /// <summary>The upper right corner's offset from the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPositionValue + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDeltaValue += change;
                anchoredPositionValue += Vector2.Scale(change, pivotValue);
            }
        }

        /// <summary>Whether this is a root canvas, which covers the screen.</summary>
        private bool CoversScreen => ScreenCanvas != null;

        /// <summary>The canvas that makes this a root canvas over the screen, or null.</summary>
        private Canvas ScreenCanvas
        {
            get
            {
                if (parentTransform != null || ownerObject == null) return null;
                Canvas canvas = ownerObject.GetComponent<Canvas>();
                return canvas != null && canvas.renderMode != RenderMode.WorldSpace ? canvas : null;
            }
        }

        private Rect ParentRect => parentTransform is RectTransform parentRect ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>The rectangle in its own space, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size;
                Canvas screenCanvas = ScreenCanvas;
                if (screenCanvas != null)
                {
                    float scale = screenCanvas.scaleFactor > 0f ? screenCanvas.scaleFactor : 1f;
                    size = new Vector2(Screen.width / scale, Screen.height / scale);
                }
                else size = Vector2.Scale(ParentRect.size, anchorMaxValue - anchorMinValue) + sizeDeltaValue;
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The pivot's position in the parent's space.</summary>
        public override Vector3 localPosition
        {
            get
            {
                if (CoversScreen) return new Vector3(Screen.width * pivotValue.x, Screen.height * pivotValue.y, depth);
                Vector2 reference = AnchorReference();
                return new Vector3(reference.x + anchoredPositionValue.x, reference.y + anchoredPositionValue.y, depth);
            }
            set
            {
                Vector2 reference = AnchorReference();
                anchoredPositionValue = new Vector2(value.x - reference.x, value.y - reference.y);
                depth = value.z;
            }
        }

        /// <summary>Where the pivot sits when anchoredPosition is zero, in the parent's space.</summary>
        private Vector2 AnchorReference()
        {
            Rect parentRect = ParentRect;
            Vector2 low = parentRect.min + Vector2.Scale(parentRect.size, anchorMinValue);
            Vector2 high = parentRect.min + Vector2.Scale(parentRect.size, anchorMaxValue);
            return new Vector2(Mathf.Lerp(low.x, high.x, pivotValue.x), Mathf.Lerp(low.y, high.y, pivotValue.y));
        }

        /// <summary>The rectangle's corners in world space (screen pixels for the interface).</summary>
        internal Rect WorldRect()
        {
            Rect local = rect;
            Vector3 low = TransformPoint(new Vector3(local.xMin, local.yMin, 0f));
            Vector3 high = TransformPoint(new Vector3(local.xMax, local.yMax, 0f));
            return Rect.MinMaxRect(Mathf.Min(low.x, high.x), Mathf.Min(low.y, high.y), Mathf.Max(low.x, high.x), Mathf.Max(low.y, high.y));
        }

    }

    /// <summary>Conversions between screen points and interface rectangles.</summary>
    public static class RectTransformUtility
    {
        /// <summary>The screen point in the rectangle's own space; the interface is in screen pixels.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

    }
}
