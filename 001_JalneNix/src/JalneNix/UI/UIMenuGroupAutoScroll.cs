/*
 * Slides a menu's container so the selected entry comes into view. When the selection changes to
 * an item under this object it records a target, and each frame Update eases localPosition toward
 * that target, optionally rounded to whole units. Selection comes either from the global focus
 * event or from one menu group's event, chosen by isGlobal and unsubscribed the same way on
 * destroy.
 */
using System;
using Seldemex.Utilities;
using Skeu;
using UnityEngine;

namespace JalneNix.UI
{
    public class UIMenuGroupAutoScroll : MonoBehaviour
    {
        [SerializeField] private ShiftMode shiftMode = ShiftMode.Index;

        [SerializeField] private bool isGlobal;
        [SerializeField] private global::Skeu.SkeuMenuGroup menuGroup;
        [SerializeField] private RectTransform rectTransform;

        [SerializeField] private Seldemex.Utilities.Math.UpdateMode updateMode;
        [SerializeField] private Vector2 offset;

        [SerializeField] private Vector2 multiplier = Vector2.one;
        [SerializeField] private float speed = 0.2f;
        
        [SerializeField] private bool pixelPerfectPosition = true;

        private int targetIndex = 0;
        private Vector2 targetElementPosition;
        private Vector2 defaultPosition;

        /// <summary>
        /// Index mode gives default + offset times index, e.g. offset (0, 40) at index 3 gives
        /// default + (0, 120). Auto mode subtracts the item's local position times multiplier,
        /// moving the container the opposite way so the item lands near default + offset.
        /// </summary>
        private Vector2 targetPosition
        {
            get
            {
                switch (shiftMode)
                {
                    case ShiftMode.Auto:
                        return defaultPosition + offset - targetElementPosition * multiplier;
                    case ShiftMode.Index:
                        return defaultPosition + offset * targetIndex;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private Vector2 currentPosition { get; set; }

        private Vector2 adjustedCurrentPosition => pixelPerfectPosition ? Vector2Int.RoundToInt(currentPosition) : currentPosition;

        /// <summary>
        /// Fills the references from this object when the component is added or reset in the
        /// editor.
        /// </summary>
        private void Reset()
        {
            rectTransform = GetComponent<RectTransform>();
            menuGroup = GetComponent<SkeuMenuGroup>();
        }

        private void Start()
        {
            defaultPosition = rectTransform.localPosition;
            currentPosition = defaultPosition;

            if (isGlobal)
            {
                SkeuManager.Instance.OnFocusedItemChanged += OnSelectionChanged;
            }
            else
            {
                menuGroup.OnSelectedMenuItemChanged += OnSelectionChanged;
            }
        }
        
        private void OnSelectionChanged(global::Skeu.SkeuMenuItem newValue)
        {
            //自身が対象でない項目の場合無視
            if (newValue == null) return;
            if (!newValue.transform.IsChildOf(transform)) return;

            switch (shiftMode)
            {
                case ShiftMode.Auto:
                    // Converts the item's world position through screen space into this rect's
                    // local space; since the item is a child, that point does not change as the
                    // container itself moves.
                    var cam = GetComponentInParent<Canvas>().worldCamera;

                    Vector2 newValuePosition =
                        RectTransformUtility.WorldToScreenPoint(cam, (newValue.transform as RectTransform).position);
                    
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, newValuePosition, cam, out Vector2 local);

                    targetElementPosition = local;
                    break;
                case ShiftMode.Index:
                    int found = menuGroup.IndexOfMenuItem(newValue);
                    // An item the group does not list keeps the previous index.
                    if (found != -1)
                    {
                        targetIndex = found;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        void Update()
        {
            currentPosition = Seldemex.Utilities.Math.Lerp(currentPosition, targetPosition, speed, updateMode);
            // Assigning a Vector2 sets z to 0.
            rectTransform.localPosition = adjustedCurrentPosition;
        }

        private void OnDestroy()
        {
            if (isGlobal)
            {
                // Skipped when the manager instance no longer exists.
                if (SkeuManager.Instance) SkeuManager.Instance.OnFocusedItemChanged -= OnSelectionChanged;
            }
            else
            {
                menuGroup.OnSelectedMenuItemChanged -= OnSelectionChanged;
            }
        }

        public enum ShiftMode
        {
            Auto,
            Index
        }
    }
}
