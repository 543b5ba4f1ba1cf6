/*
 * Menu item behaviour that wraps a Selectable on the same GameObject, mirrors its selected state
 * into an Animator bool, and gates selection by IsSelectable. A MenuGroup calls NotifyParent,
 * which subscribes OnSelect and OnDeselect to the Selectable's events; until then the select,
 * deselect and pointer handlers return early. Start rebuilds the EventTrigger so that hovering
 * with the pointer selects the item. UpdateStyle, which subclasses can override, keeps
 * interactable equal to IsSelectable.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalneNix.UI.UIOperation
{
    [RequireComponent(typeof(EventTrigger))]
    [RequireComponent(typeof(Selectable))]
    public class DynamicMenuItem : MonoBehaviour
    {
        private Selectable _Target;

        /// <summary>
        /// Resolved lazily: an existing component of SelectableType is used, or one is added if
        /// none exists. A subclass that overrides SelectableType therefore gets its own Selectable
        /// subtype.
        /// </summary>
        public Selectable Target
        {
            get
            {
                if (!_Target)
                {

                    _Target = GetComponent(SelectableType) as Selectable;
                    if (!_Target)
                    {
                        _Target = gameObject.AddComponent(SelectableType) as Selectable;
                    }
                }

                return _Target;
            }
        }

        protected virtual Type SelectableType => typeof(Selectable);

        [SerializeField]
        private Animator _Animator = null;

        [SerializeField]
        private string AnimatorSelectedBool = "Selected";

        [SerializeField]
        private bool KeepSelectedOnSetUnselectable = false;

        [SerializeField]
        private DynamicMenuItemOnSelectedEvent OnSelected
            = new DynamicMenuItemOnSelectedEvent();

        protected Animator Animator => _Animator;

        protected bool IsInitialized = false;

        protected MenuGroup ParentMenuGroup = null;

        private bool _IsSelectable = false;
        public bool IsSelectable
        {
            get => _IsSelectable;
            // Clearing selectability also clears the selected state, unless
            // KeepSelectedOnSetUnselectable is set. Either way, interactable follows the new value
            // through UpdateStyle.
            set
            {
                _IsSelectable = value;
                if (!_IsSelectable && IsSelected && !KeepSelectedOnSetUnselectable)
                {
                    IsSelected = false;
                }
                UpdateStyle();
            }
        }

        private bool _IsSelected = false;
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                if (!_Animator)
                {
                    _Animator = GetComponent<Animator>();
                }
                // The Animator bool is written only while the object itself is active. OnEnable
                // writes the stored value once it becomes active again, so a state set while
                // inactive still shows.
                if (gameObject.activeSelf)
                {
                    if (_Animator && value)
                    {
                        _Animator.SetBool(AnimatorSelectedBool, true);
                    }
                    if (_Animator && !value)
                    {
                        _Animator.SetBool(AnimatorSelectedBool, false);
                    }
                }
                _IsSelected = value;
                UpdateStyle();
            }
        }

        protected virtual void UpdateStyle()
        {
            interactable = IsSelectable;
        }

        /// <summary>
        /// Must run before selection has any effect, since every handler returns early while
        /// IsInitialized is false.
        /// </summary>
        public void NotifyParent(MenuGroup parent)
        {
            ParentMenuGroup = parent;
            Target.OnSelectAsObservable().Subscribe(OnSelect);
            Target.OnDeselectAsObservable().Subscribe(OnDeselect);
            IsInitialized = true;
        }
        protected bool interactable
        {
            get => Target.interactable;
            set => Target.interactable = value;
        }

        public void Select()
        {
            Target.Select();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            // The event is forwarded to the Selectable before the guards, so its own selection
            // handling happens even for uninitialized or unselectable items.
            Target.OnSelect(eventData);
            if (!IsInitialized) return;
            if (!IsSelectable) return;
            IsSelected = true;
            // OnSelected listeners run after IsSelected is already true.
            OnSelected.Invoke();
            UpdateStyle();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            Target.OnDeselect(eventData);
            if (!IsInitialized) return;
            if (!IsSelectable) return;
            IsSelected = false;

            if (IsSelected)
            {
                UniRx.Observable.NextFrame().Subscribe(_ =>
                {
                    if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null && IsSelected && IsSelectable)
                    {
                        Select();
                    }
                });
            }
            UpdateStyle();
        }

        protected virtual void Start()
        {
            if (!_Animator)
            {
                _Animator = GetComponent<Animator>();
            }
            if (_Animator)
            {
                // Unscaled time keeps the selection animation running while Time.timeScale is 0.
                Animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            }

            InitEventTrigger();
            UpdateStyle();
        }


        private void InitEventTrigger()
        {
            EventTrigger et = GetComponent<EventTrigger>();
            // Any triggers set up in the inspector are removed and replaced by one pointer-enter
            // entry and one pointer-exit entry.
            et.triggers.Clear();
            var ete1 = new EventTrigger.Entry();
            ete1.eventID = EventTriggerType.PointerEnter;
            var ete1f = new EventTrigger.TriggerEvent();
            ete1f.AddListener((BaseEventData eventData) => { OnPointerEnter(); });
            ete1.callback = ete1f;
            et.triggers.Add(ete1);
            var ete2 = new EventTrigger.Entry();
            ete2.eventID = EventTriggerType.PointerExit;
            var ete2f = new EventTrigger.TriggerEvent();
            ete2f.AddListener((BaseEventData eventData) => { OnPointerExit(); });
            ete2.callback = ete2f;
            et.triggers.Add(ete2);
        }
        public void OnPointerEnter()
        {
            // Hovering selects through the Selectable, which reaches OnSelect through the
            // subscription made in NotifyParent.
            if (!IsInitialized) return;
            if (!IsSelectable) return;
            Select();
        }
        public void OnPointerExit()
        {
            if (!IsInitialized) return;
        }

        protected virtual void OnEnable()
        {
            UpdateStyle();
            if (_Animator)
            {
                _Animator.SetBool(AnimatorSelectedBool, IsSelected);
            }
        }
    }

    /// <summary>
    /// Serializable so that the OnSelected event can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class DynamicMenuItemOnSelectedEvent : UnityEvent { }
}
