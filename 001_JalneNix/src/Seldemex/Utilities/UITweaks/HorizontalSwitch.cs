/*
 * UI control that cycles through a list of strings with left and right input. Any change of index
 * writes the item to mainText and raises onSelectedItemChanged. SetItems replaces the list and
 * keeps the same selected text where it can.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Seldemex.Utilities.UITweaks
{
    public class HorizontalSwitch : Selectable
    {
        [SerializeField] private string[] items = new[] { "" };
        [SerializeField] private OnSelectedItemChangedEvent onSelectedItemChanged = new OnSelectedItemChangedEvent();

        [SerializeField] private Text mainText = null;
        [SerializeField] private Text subText = null;

        public string[] Items => items;

        public OnSelectedItemChangedEvent OnSelectedItemChanged => onSelectedItemChanged;
        private int currentIndex = 0;

        public int SelectedIndex
        {
            get => currentIndex;
            set
            {
                currentIndex = value;
                UpdateSelection();
            }
        }

        /// <summary>
        /// Gives an empty string when items hold their default single entry.
        /// </summary>
        public string SelectedItem => Items[SelectedIndex];


        protected override void Start()
        {
            base.Start();
            Initialize();
        }

        private bool IsInitialized { get; set; } = false;

        /// <summary>
        /// Runs on Start or on the first SetItems call, whichever comes first. It shows the current
        /// item and raises the event once.
        /// </summary>
        private void Initialize()
        {
            if (IsInitialized) return;
            IsInitialized = true;

            if (onSelectedItemChanged == null)
            {
                onSelectedItemChanged = new OnSelectedItemChangedEvent();
            }

            UpdateSelection();
        }

        /// <summary>
        /// The selection follows the previous text: it moves to the last index whose item matches,
        /// and each match raises the event. A null or empty array becomes one empty entry. If no
        /// item matches, an index past the end is clamped to the last item.
        /// </summary>
        public void SetItems(string[] items)
        {
            Initialize();
            string lastItem = "";
            if (Items != null && SelectedIndex < Items.Length) lastItem = Items[SelectedIndex];

            this.items = items;
            if (Items == null || Items.Length == 0) this.items = new string[] { "" };
            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i] == lastItem)
                {
                    SelectedIndex = i;
                }
            }

            if (SelectedIndex >= Items.Length) SelectedIndex = Items.Length - 1;

            UpdateSelection();
        }

        private void UpdateSelection()
        {
            mainText.text = Items[SelectedIndex];
            OnSelectedItemChanged?.Invoke(SelectedIndex);
        }

        /// <summary>
        /// Wraps from the last item to the first: with 3 items, index 2 goes to 0.
        /// </summary>
        public void GoRight()
        {
            currentIndex++;
            currentIndex %= Items.Length;
            UpdateSelection();
        }

        public void GoLeft()
        {
            // Adding Length first keeps the value non-negative, because C#'s % keeps the
            // dividend's sign. With 3 items, index 0 becomes 3, then 2, and 2 % 3 is 2.
            currentIndex += Items.Length;
            currentIndex--;
            currentIndex %= Items.Length;
            UpdateSelection();
        }

        public override void OnMove(AxisEventData eventData)
        {
            // Only left and right change the selection; the other directions go on to the base
            // navigation.
            switch (eventData.moveDir)
            {
                case MoveDirection.Up:

                    break;
                case MoveDirection.Down:

                    break;
                case MoveDirection.Left:
                    GoLeft();
                    return;
                case MoveDirection.Right:
                    GoRight();
                    return;


                default:
                    break;
            }

            base.OnMove(eventData);
        }

        [Serializable]
        public class OnSelectedItemChangedEvent : UnityEvent<int>
        {

        }


    }
}
