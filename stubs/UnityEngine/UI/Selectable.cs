// Stand-in for UnityEngine.UI.Selectable: interactable state, selection through the EventSystem, sibling navigation.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;

        /// <summary>
        /// Turning it off while this object is selected clears the selection (OnDeselect runs).
        /// </summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                var eventSystem = EventSystem.current;
                if (!value && eventSystem != null && eventSystem.currentSelectedGameObject == gameObject)
                    eventSystem.SetSelectedGameObject(null);
            }
        }

        public virtual bool IsInteractable()
        {
            return m_Interactable;
        }

        /// <summary>
        /// Selects this object in the current event system; does nothing without one or while it
        /// is already selecting.
        /// </summary>
        public virtual void Select()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting)
                return;
            eventSystem.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        /// <summary>
        /// A left press on an interactable selectable selects it.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right:
                    Navigate(eventData, FindSelectableOnRight());
                    break;
                case MoveDirection.Up:
                    Navigate(eventData, FindSelectableOnUp());
                    break;
                case MoveDirection.Left:
                    Navigate(eventData, FindSelectableOnLeft());
                    break;
                case MoveDirection.Down:
                    Navigate(eventData, FindSelectableOnDown());
                    break;
            }
        }

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive())
                eventData.selectedObject = sel.gameObject;
        }

        // Navigation of the stand-in: down and right go to the next interactable sibling,
        // up and left to the previous one; no wrap-around.
        public virtual Selectable FindSelectableOnLeft() => FindSibling(-1);
        public virtual Selectable FindSelectableOnRight() => FindSibling(1);
        public virtual Selectable FindSelectableOnUp() => FindSibling(-1);
        public virtual Selectable FindSelectableOnDown() => FindSibling(1);

        /// <summary>
        /// The nearest sibling in that direction holding an active, enabled and interactable
        /// Selectable.
        /// </summary>
        private Selectable FindSibling(int step)
        {
            var parent = transform.parent;
            if (parent == null)
                return null;
            for (var i = transform.GetSiblingIndex() + step; i >= 0 && i < parent.childCount; i += step)
            {
                var child = parent.GetChild(i);
                foreach (var candidate in child.GetComponents<Selectable>())
                {
                    if (candidate.IsActive() && candidate.IsInteractable())
                        return candidate;
                }
            }

            return null;
        }
    }
}
