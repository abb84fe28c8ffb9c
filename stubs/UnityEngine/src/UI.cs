// Stand-in for the Unity engine, written from this tree's callers: UnityEngine.UI, the interface
// elements. Nothing is drawn; placement, clicks, selection, scrolling and layout are real.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Where content sits inside its box.</summary>
    public enum TextAnchor
    {
        /// <summary>Top left.</summary>
        UpperLeft,
        /// <summary>Top middle.</summary>
        UpperCenter,
        /// <summary>Top right.</summary>
        UpperRight,
        /// <summary>Middle left.</summary>
        MiddleLeft,
        /// <summary>Middle.</summary>
        MiddleCenter,
        /// <summary>Middle right.</summary>
        MiddleRight,
        /// <summary>Bottom left.</summary>
        LowerLeft,
        /// <summary>Bottom middle.</summary>
        LowerCenter,
        /// <summary>Bottom right.</summary>
        LowerRight,
    }
}

namespace UnityEngine.UI
{
    /// <summary>The mesh a graphic would draw; nothing is drawn here.</summary>
    public class VertexHelper
    {
        /// <summary>Empties the mesh.</summary>
        public void Clear()
        {
        }
    }

    /// <summary>An interface element that would draw something, and can take the pointer.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color colorValue = Color.white;
        [SerializeField] private bool raycastTargetValue = true;

        /// <summary>The tint.</summary>
        public virtual Color color { get => colorValue; set => colorValue = value; }

        /// <summary>Whether the pointer finds this element.</summary>
        public virtual bool raycastTarget { get => raycastTargetValue; set => raycastTargetValue = value; }

        /// <summary>The element's rect.</summary>
        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>The nearest canvas above the element.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>(true);

        /// <summary>Fills the mesh the element would draw.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    /// <summary>A graphic that masks can clip.</summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    /// <summary>A sprite or a flat colour.</summary>
    public class Image : MaskableGraphic
    {
        /// <summary>How the sprite fills the rect.</summary>
        public enum Type
        {
            /// <summary>Stretched.</summary>
            Simple,
            /// <summary>Corners kept, middle stretched.</summary>
            Sliced,
        }

        [SerializeField] private Sprite spriteValue;
        [SerializeField] private Type typeValue;
        [SerializeField] private bool preserveAspectValue;

        /// <summary>The sprite shown; null shows the flat colour.</summary>
        public Sprite sprite { get => spriteValue; set => spriteValue = value; }

        /// <summary>How the sprite fills the rect.</summary>
        public Type type { get => typeValue; set => typeValue = value; }

        /// <summary>Whether the sprite keeps its proportions.</summary>
        public bool preserveAspect { get => preserveAspectValue; set => preserveAspectValue = value; }
    }

    /// <summary>An element that can be chosen: pressed, selected, or greyed out.</summary>
    public class Selectable : UIBehaviour
    {
        /// <summary>How the element shows its state.</summary>
        public enum Transition
        {
            /// <summary>It does not.</summary>
            None,
            /// <summary>Tints the target graphic.</summary>
            ColorTint,
        }

        [SerializeField] private bool interactableValue = true;
        [SerializeField] private Graphic targetGraphicValue;
        [SerializeField] private Transition transitionValue = Transition.ColorTint;

        /// <summary>Whether the element takes the pointer and keys.</summary>
        public bool interactable { get => interactableValue; set => interactableValue = value; }

        /// <summary>The graphic that shows the state.</summary>
        public Graphic targetGraphic { get => targetGraphicValue; set => targetGraphicValue = value; }

        /// <summary>How the element shows its state.</summary>
        public Transition transition { get => transitionValue; set => transitionValue = value; }

        /// <summary>Makes this the selected element.</summary>
        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system != null) system.SetSelectedGameObject(gameObject);
        }

        /// <summary>Whether the element can be used now.</summary>
        public override bool IsActive() => base.IsActive() && interactableValue;

        /// <summary>The object of the nearest usable selectable from the target up, or null.</summary>
        internal static GameObject SelectableAbove(GameObject target)
        {
            for (Transform at = target == null ? null : target.transform; at != null; at = at.parent)
            {
                Selectable selectable = at.GetComponent<Selectable>();
                if (selectable != null && selectable.IsActive()) return selectable.gameObject;
            }
            return null;
        }
    }

    /// <summary>A button: a left click runs its onClick listeners.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        /// <summary>The event a click raises.</summary>
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent onClickEvent = new ButtonClickedEvent();

        /// <summary>The event a click raises.</summary>
        public ButtonClickedEvent onClick { get => onClickEvent; set => onClickEvent = value; }

        /// <summary>Runs the listeners on a left click while the button is usable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            onClickEvent.Invoke();
        }
    }

    /// <summary>Clips the interface elements under it to its rect.</summary>
    public class RectMask2D : UIBehaviour
    {
    }

    /// <summary>A bar showing, and setting, where a scroll view is.</summary>
    public class Scrollbar : Selectable
    {
        /// <summary>Which way the bar's value grows.</summary>
        public enum Direction
        {
            /// <summary>Bottom to top.</summary>
            BottomToTop,
        }

        [SerializeField] private Direction directionValue;
        [SerializeField] private RectTransform handleRectValue;
        [SerializeField] private float valueValue;
        [SerializeField] private float sizeValue = 0.2f;

        /// <summary>Which way the bar's value grows.</summary>
        public Direction direction { get => directionValue; set => directionValue = value; }

        /// <summary>The handle the player drags.</summary>
        public RectTransform handleRect { get => handleRectValue; set => handleRectValue = value; }

        /// <summary>Where the handle is, from 0 to 1.</summary>
        public float value { get => valueValue; set => valueValue = Mathf.Clamp01(value); }

        /// <summary>The handle's share of the bar, from 0 to 1.</summary>
        public float size { get => sizeValue; set => sizeValue = Mathf.Clamp01(value); }
    }

    /// <summary>A view that shows part of its content and scrolls over the rest.</summary>
    public class ScrollRect : UIBehaviour
    {
        /// <summary>How far the content may move.</summary>
        public enum MovementType
        {
            /// <summary>Past the edges, springing back.</summary>
            Elastic,
            /// <summary>Never past the edges.</summary>
            Clamped,
        }

        [SerializeField] private RectTransform contentValue;
        [SerializeField] private RectTransform viewportValue;
        [SerializeField] private bool horizontalValue = true;
        [SerializeField] private bool verticalValue = true;
        [SerializeField] private MovementType movementTypeValue = MovementType.Elastic;
        [SerializeField] private float scrollSensitivityValue = 1f;
        [SerializeField] private Scrollbar verticalScrollbarValue;

        /// <summary>What scrolls.</summary>
        public RectTransform content { get => contentValue; set => contentValue = value; }

        /// <summary>The window the content is seen through.</summary>
        public RectTransform viewport { get => viewportValue; set => viewportValue = value; }

        /// <summary>Whether the content scrolls sideways.</summary>
        public bool horizontal { get => horizontalValue; set => horizontalValue = value; }

        /// <summary>Whether the content scrolls up and down.</summary>
        public bool vertical { get => verticalValue; set => verticalValue = value; }

        /// <summary>How far the content may move.</summary>
        public MovementType movementType { get => movementTypeValue; set => movementTypeValue = value; }

        /// <summary>How far one wheel step scrolls.</summary>
        public float scrollSensitivity { get => scrollSensitivityValue; set => scrollSensitivityValue = value; }

        /// <summary>The bar that shows and sets the vertical position.</summary>
        public Scrollbar verticalScrollbar { get => verticalScrollbarValue; set => verticalScrollbarValue = value; }

        private RectTransform View => viewportValue != null ? viewportValue : (RectTransform)transform;

        /// <summary>How much taller the content is than the view.</summary>
        private float Overflow => contentValue == null ? 0f : Mathf.Max(0f, contentValue.rect.height - View.rect.height);

        /// <summary>The vertical position: 1 at the top of the content, 0 at the bottom.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                float overflow = Overflow;
                if (overflow <= 0f) return 1f;
                float down = contentValue.WorldRect().yMax - View.WorldRect().yMax;
                return 1f - Mathf.Clamp01(down / overflow);
            }
            set
            {
                if (contentValue == null) return;
                float overflow = Overflow;
                float down = contentValue.WorldRect().yMax - View.WorldRect().yMax;
                float wanted = (1f - Mathf.Clamp01(value)) * overflow;
                contentValue.anchoredPosition += new Vector2(0f, wanted - down);
            }
        }

        private void LateUpdate()
        {
            if (contentValue == null) return;
            if (movementTypeValue == MovementType.Clamped && verticalValue)
                verticalNormalizedPosition = verticalNormalizedPosition;
            if (verticalScrollbarValue != null)
            {
                float viewHeight = View.rect.height;
                float contentHeight = contentValue.rect.height;
                verticalScrollbarValue.size = contentHeight <= 0f ? 1f : Mathf.Clamp01(viewHeight / contentHeight);
                verticalScrollbarValue.value = verticalNormalizedPosition;
            }
        }
    }

    /// <summary>Places the children of its rect; the engine lays out after LateUpdate.</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] private TextAnchor childAlignmentValue;

        /// <summary>Where the children sit inside the rect.</summary>
        public TextAnchor childAlignment { get => childAlignmentValue; set => childAlignmentValue = value; }

        /// <summary>The children that take part: the active ones.</summary>
        protected List<RectTransform> Children()
        {
            var children = new List<RectTransform>();
            foreach (Transform child in transform.children)
            {
                if (child is RectTransform rect && child.gameObject.activeSelf) children.Add(rect);
            }
            return children;
        }

        /// <summary>Places the children.</summary>
        protected abstract void LayOut();

        /// <summary>Lays out every active group; called by the loop after LateUpdate.</summary>
        internal static void LayOutAll()
        {
            foreach (LayoutGroup group in Object.FindObjectsByType<LayoutGroup>(FindObjectsSortMode.None))
            {
                if (group.isActiveAndEnabled) group.LayOut();
            }
        }
    }

    /// <summary>Places the children in one row or column.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float spacingValue;
        [SerializeField] private bool childForceExpandWidthValue = true;

        /// <summary>The space between children.</summary>
        public float spacing { get => spacingValue; set => spacingValue = value; }

        /// <summary>Whether the children share out the spare width.</summary>
        public bool childForceExpandWidth { get => childForceExpandWidthValue; set => childForceExpandWidthValue = value; }
    }

    /// <summary>Places the children left to right, each keeping its own size.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <inheritdoc/>
        protected override void LayOut()
        {
            Rect area = ((RectTransform)transform).rect;
            List<RectTransform> children = Children();
            float total = 0f;
            foreach (RectTransform child in children) total += child.rect.width;
            total += spacing * Mathf.Max(0, children.Count - 1);
            int column = (int)childAlignment % 3;
            int row = (int)childAlignment / 3;
            float x = column == 0 ? 0f : column == 1 ? (area.width - total) / 2f : area.width - total;
            foreach (RectTransform child in children)
            {
                Vector2 size = child.rect.size;
                float y = row == 0 ? 0f : row == 1 ? (area.height - size.y) / 2f : area.height - size.y;
                child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = size;
                child.anchoredPosition = new Vector2(x + size.x * child.pivot.x, -y - size.y * (1f - child.pivot.y));
                x += size.x + spacing;
            }
        }
    }

    /// <summary>Places the children in a grid of equal cells, left to right then top to bottom.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 cellSizeValue = new Vector2(100f, 100f);
        [SerializeField] private Vector2 spacingValue;

        /// <summary>Each cell's size.</summary>
        public Vector2 cellSize { get => cellSizeValue; set => cellSizeValue = value; }

        /// <summary>The space between cells.</summary>
        public Vector2 spacing { get => spacingValue; set => spacingValue = value; }

        /// <inheritdoc/>
        protected override void LayOut()
        {
            Rect area = ((RectTransform)transform).rect;
            int columns = Mathf.Max(1, Mathf.FloorToInt((area.width + spacingValue.x) / (cellSizeValue.x + spacingValue.x)));
            List<RectTransform> children = Children();
            for (int i = 0; i < children.Count; i++)
            {
                RectTransform child = children[i];
                float x = (i % columns) * (cellSizeValue.x + spacingValue.x);
                float y = (i / columns) * (cellSizeValue.y + spacingValue.y);
                child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = cellSizeValue;
                child.anchoredPosition = new Vector2(x + cellSizeValue.x * child.pivot.x, -y - cellSizeValue.y * (1f - child.pivot.y));
            }
        }
    }
}
