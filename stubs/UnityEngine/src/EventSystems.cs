// Stand-in for the Unity engine, written from this tree's callers: UnityEngine.EventSystems, which
// finds the interface element under the pointer and delivers the pointer's events to it. The
// pointer is the stand-in's (see StandInDevices): its actions are queued between frames and
// delivered in the next frame, before Update.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>The base of the interface's scripts.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>Whether the script is enabled on an active object.</summary>
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>Marks the handlers of the event system's events.</summary>
    public interface IEventSystemHandler
    {
    }

    /// <summary>Gets the pointer entering the element.</summary>
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        /// <summary>The pointer entered.</summary>
        void OnPointerEnter(PointerEventData eventData);
    }

    /// <summary>Gets the pointer leaving the element.</summary>
    public interface IPointerExitHandler : IEventSystemHandler
    {
        /// <summary>The pointer left.</summary>
        void OnPointerExit(PointerEventData eventData);
    }

    /// <summary>Gets presses on the element.</summary>
    public interface IPointerDownHandler : IEventSystemHandler
    {
        /// <summary>A button went down over the element.</summary>
        void OnPointerDown(PointerEventData eventData);
    }

    /// <summary>Gets releases of presses that began on the element.</summary>
    public interface IPointerUpHandler : IEventSystemHandler
    {
        /// <summary>The button went up.</summary>
        void OnPointerUp(PointerEventData eventData);
    }

    /// <summary>Gets clicks on the element.</summary>
    public interface IPointerClickHandler : IEventSystemHandler
    {
        /// <summary>Pressed and released over the element.</summary>
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>Gets the start of a drag.</summary>
    public interface IBeginDragHandler : IEventSystemHandler
    {
        /// <summary>A drag began on the element.</summary>
        void OnBeginDrag(PointerEventData eventData);
    }

    /// <summary>Gets each move of a drag.</summary>
    public interface IDragHandler : IEventSystemHandler
    {
        /// <summary>The pointer moved while dragging.</summary>
        void OnDrag(PointerEventData eventData);
    }

    /// <summary>Gets the end of a drag.</summary>
    public interface IEndDragHandler : IEventSystemHandler
    {
        /// <summary>The drag ended.</summary>
        void OnEndDrag(PointerEventData eventData);
    }

    /// <summary>What one pointer event carries.</summary>
    public class PointerEventData
    {
        /// <summary>The pointer's buttons.</summary>
        public enum InputButton
        {
            /// <summary>The main button.</summary>
            Left = 0,
            /// <summary>The second button.</summary>
            Right = 1,
        }

        /// <summary>Data for the event system.</summary>
        public PointerEventData(EventSystem eventSystem)
        {
        }

        /// <summary>The pointer's position in screen pixels.</summary>
        public Vector2 position { get; set; }

        /// <summary>The button the event is about.</summary>
        public InputButton button { get; set; }

        /// <summary>The camera of the pressed element's canvas; null for an overlay canvas.</summary>
        public Camera pressEventCamera => null;
    }

    /// <summary>An element found under a point.</summary>
    public struct RaycastResult
    {
        /// <summary>The element's object.</summary>
        public GameObject gameObject { get; set; }

        /// <summary>The point on the screen.</summary>
        public Vector2 screenPosition;

        /// <summary>The element's place in the list, topmost first.</summary>
        public float index;
    }

    /// <summary>Finds interface elements under the pointer and sends them the pointer's events.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private static readonly Queue<Action> pending = new Queue<Action>();
        private GameObject selected;
        private readonly List<GameObject> hovered = new List<GameObject>();

        /// <summary>The event system of the scene, or null when there is none.</summary>
        public static EventSystem current => systems.Count > 0 ? systems[systems.Count - 1] : null;

        private void OnEnable() => systems.Add(this);

        private void OnDisable() => systems.Remove(this);

        /// <summary>Selects an element (null selects nothing); the old one's field stops taking keys.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (ReferenceEquals(this.selected, selected)) return;
            GameObject old = this.selected;
            this.selected = selected;
            if (old != null && old.GetComponent<TMPro.TMP_InputField>() is TMPro.TMP_InputField field) field.Deselected();
            if (selected != null && selected.GetComponent<TMPro.TMP_InputField>() is TMPro.TMP_InputField chosen) chosen.ActivateInputField();
        }

        /// <summary>Every raycast target under the pointer, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic graphic, int canvasOrder, int drawOrder)>();
            int drawOrder = 0;
            foreach (GameObject root in EngineLoop.AllGameObjects())
            {
                if (root.transform.parent != null || !root.activeInHierarchy) continue;
                Collect(root.transform, eventData.position, 0, ref drawOrder, hits);
            }
            hits.Sort((a, b) => a.canvasOrder != b.canvasOrder ? b.canvasOrder.CompareTo(a.canvasOrder) : b.drawOrder.CompareTo(a.drawOrder));
            for (int i = 0; i < hits.Count; i++)
            {
                raycastResults.Add(new RaycastResult { gameObject = hits[i].graphic.gameObject, screenPosition = eventData.position, index = i });
            }
        }

        private static void Collect(Transform at, Vector2 point, int canvasOrder, ref int drawOrder, List<(Graphic, int, int)> hits)
        {
            if (!at.gameObject.activeSelf) return;
            Canvas canvas = at.GetComponent<Canvas>();
            if (canvas != null)
            {
                if (!canvas.enabled) return;
                canvasOrder = canvas.sortingOrder;
            }
            if (at is RectTransform rect)
            {
                Graphic graphic = at.GetComponent<Graphic>();
                drawOrder++;
                if (graphic != null && graphic.enabled && graphic.raycastTarget && rect.WorldRect().Contains(point)
                    && StandInDevices.Unclipped(rect, point))
                    hits.Add((graphic, canvasOrder, drawOrder));
            }
            foreach (Transform child in at.children.ToArray()) Collect(child, point, canvasOrder, ref drawOrder, hits);
        }

        /// <summary>Whether the pointer is over an interface element.</summary>
        public bool IsPointerOverGameObject()
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = InputSystem.Mouse.current.position.ReadValue() }, hits);
            return hits.Count > 0;
        }

        /// <summary>Queues a pointer action for the next frame.</summary>
        internal static void Queue(Action action) => pending.Enqueue(action);

        /// <summary>Runs the queued pointer actions; called by the loop before Update.</summary>
        internal static void DeliverPending()
        {
            while (pending.Count > 0)
            {
                try
                {
                    pending.Dequeue()();
                }
                catch (Exception thrown)
                {
                    Debug.LogException(thrown);
                }
            }
        }

        /// <summary>The first object from the target up whose components handle the event.</summary>
        internal static T HandlerAbove<T>(GameObject target) where T : class, IEventSystemHandler
        {
            for (Transform at = target == null ? null : target.transform; at != null; at = at.parent)
            {
                foreach (Component component in at.gameObject.components.ToArray())
                {
                    if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled)) return handler;
                }
            }
            return null;
        }

        /// <summary>Moves the pointer over the target: exit to what it leaves, enter to what it reaches.</summary>
        internal void Hover(GameObject target, PointerEventData data)
        {
            var reached = new List<GameObject>();
            for (Transform at = target == null ? null : target.transform; at != null; at = at.parent) reached.Add(at.gameObject);
            foreach (GameObject left in hovered.ToArray())
            {
                if (left != null && !reached.Contains(left)) Send<IPointerExitHandler>(left, handler => handler.OnPointerExit(data));
            }
            foreach (GameObject entered in reached)
            {
                if (!hovered.Contains(entered)) Send<IPointerEnterHandler>(entered, handler => handler.OnPointerEnter(data));
            }
            hovered.Clear();
            hovered.AddRange(reached);
        }

        private static void Send<T>(GameObject target, Action<T> deliver) where T : class, IEventSystemHandler
        {
            foreach (Component component in target.components.ToArray())
            {
                if (component is T handler && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled)) deliver(handler);
            }
        }

        /// <summary>A press and release over the target, as a click: down, up, click.</summary>
        internal void Click(GameObject target, PointerEventData data)
        {
            Hover(target, data);
            IPointerDownHandler down = HandlerAbove<IPointerDownHandler>(target);
            IPointerClickHandler click = HandlerAbove<IPointerClickHandler>(target);
            GameObject pressed = down is Component downOn ? downOn.gameObject : click is Component clickOn ? clickOn.gameObject : null;
            SetSelectedGameObject(Selectable.SelectableAbove(target));
            down?.OnPointerDown(data);
            HandlerAbove<IPointerUpHandler>(pressed)?.OnPointerUp(data);
            click?.OnPointerClick(data);
        }
    }
}
