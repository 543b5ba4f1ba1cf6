/*
 * A menu item wrapping a Unity Button. It colors its boxes and caption from the UIOperationManager
 * palette by whether the item can be selected and is selected. It reports its own selection to the
 * parent MenuGroup. It installs a click event set in the inspector as the Button's onClick, once,
 * either at Start or on the first OnClickAsObservable call, whichever comes first.
 */
using System;
using ORLL.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace JalneNix.UI.UIOperation {
    [RequireComponent(typeof(EventTrigger))]
    [RequireComponent(typeof(Button))]
    public class DynamicMenuItemButton : DynamicMenuItem {
        [SerializeField]
        private string DefaultText;

        [SerializeField]
        private Text Caption;

        [SerializeField]
        private Image BaseBox;

        [SerializeField]
        private Image HighlightBox;

        [SerializeField]
        private Image CursorBox;

        /// <summary>
        /// Serialized under a second name so data saved under "onClick" still loads into this
        /// field.
        /// </summary>
        [FormerlySerializedAs("onClick")]
        [SerializeField]
        private Button.ButtonClickedEvent m_OnClick = new Button.ButtonClickedEvent();

        //Don't use OnEnable to wait initialization
        private bool IsOnClickListernerApplied = false;

        protected override Type SelectableType => typeof(Button);

        public Button.ButtonClickedEvent onClick => m_OnClick;

        /// <summary>
        /// Applying the listener first means the returned stream comes from the event object that
        /// stays on the Button afterwards.
        /// </summary>
        public IObservable<Unit> OnClickAsObservable() {
            ApplyOnClickListener();
            return Button.OnClickAsObservable();
        }

        private Button Button => Target as Button;

        public string Text {
            get => Caption.text;
            set => Caption.text = value;
        }

        protected override void UpdateStyle() {
            //If selectable
            base.UpdateStyle();

            // With selectable, the base, highlight and cursor use MonoColors[1], MonoColors[3] and
            // TintColors[0], and the caption uses [0] if selected, else [3]. The palette needs at
            // least four mono colors and one tint. Each color is assigned only when it differs.
            if (IsSelectable) {
                if (BaseBox && BaseBox.color != UIOperationManager.Instance.MonoColors[1])
                    BaseBox.color = UIOperationManager.Instance.MonoColors[1];

                if (HighlightBox && HighlightBox.color != UIOperationManager.Instance.MonoColors[3])
                    HighlightBox.color = UIOperationManager.Instance.MonoColors[3];

                if (CursorBox && CursorBox.color != UIOperationManager.Instance.TintColors[0])
                    CursorBox.color = UIOperationManager.Instance.TintColors[0];

                if (Caption) {
                    if (IsSelected) {
                        if (Caption.color != UIOperationManager.Instance.MonoColors[0])
                            Caption.color = UIOperationManager.Instance.MonoColors[0];
                    } else if (Caption.color != UIOperationManager.Instance.MonoColors[3])
                        Caption.color = UIOperationManager.Instance.MonoColors[3];
                }
            }
            else {
                if (BaseBox && BaseBox.color != UIOperationManager.Instance.MonoColors[0])
                    BaseBox.color = UIOperationManager.Instance.MonoColors[0];

                if (HighlightBox && HighlightBox.color != UIOperationManager.Instance.MonoColors[2])
                    HighlightBox.color = UIOperationManager.Instance.MonoColors[2];

                // An unselectable item gets a fully transparent cursor, so no cursor shows while
                // its group is inactive.
                if (CursorBox && CursorBox.color != new Color(0, 0, 0, 0))
                    CursorBox.color = new Color(0, 0, 0, 0);

                if (Caption) {
                    if (IsSelected) {
                        if (Caption.color != UIOperationManager.Instance.MonoColors[1])
                            Caption.color = UIOperationManager.Instance.MonoColors[1];
                    } else if (Caption.color != UIOperationManager.Instance.MonoColors[2])
                        Caption.color = UIOperationManager.Instance.MonoColors[2];
                }
            }
        }

        protected override void Start() {
            base.Start();
            if (Caption && !string.IsNullOrEmpty(DefaultText))
                Text = DefaultText;

            ApplyOnClickListener();
        }

        /// <summary>
        /// The flag makes the swap happen once, so later callers keep the same event object. If the
        /// serialized event is null, the Button keeps its own onClick.
        /// </summary>
        private void ApplyOnClickListener() {
            if (!IsOnClickListernerApplied) {
                IsOnClickListernerApplied = true;
                if (m_OnClick != null) {
                    Button.onClick = m_OnClick;
                }
            }
        }

        public override void OnSelect(BaseEventData eventData) {
            base.OnSelect(eventData);
            // The parent marks this item selected and every other child unselected, and remembers
            // it for KeepSelectedOnDeactivate.
            ParentMenuGroup.SelectItem(this);
        }
    }
}
