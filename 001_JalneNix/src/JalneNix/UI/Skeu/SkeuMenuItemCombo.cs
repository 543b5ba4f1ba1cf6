/*
 * A menu item that steps through a fixed list of text labels with left and right input, while up
 * and down still move between items. It shows the chosen label in a Text and publishes the new
 * index on an observable when the index changes.
 */
using UnityEngine;
using ORLL.Unity;
using Skeu;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx;
using System.Linq;
using System;

namespace JalneNix.UI.Skeu {
    public class SkeuMenuItemCombo : SkeuMenuItem {
        [SerializeField]
        private Text label;

        private Subject<int> onSelectedItemChanged = new Subject<int>();
        private int selectedIndex;

        public string[] Labels { get; private set; }

        public IObservable<int> OnSelectedItemChanged => onSelectedItemChanged;

        public int SelectedIndex {
            get => selectedIndex;
            set {
                if (Labels != null) {
                    // Clamping happens only once labels exist, so an index set before SetItems is
                    // stored as given and updates no label.
                    value = Mathf.Clamp(value, 0, Labels.Length - 1);
                }

                if (selectedIndex != value) {
                    selectedIndex = value;
                    onSelectedItemChanged.OnNext(SelectedIndex);
                }

                // ラベルの更新
                if (Labels != null) {
                    // The label is refreshed even when the index did not change, so reassigning
                    // the same index redraws the text.
                    label.text = Labels[selectedIndex];
                }
            }
        }

        public void SetItems(System.Collections.Generic.IEnumerable<string> labels, bool withNotify = true) {
            Labels = labels.ToArray();
            // SetItems needs at least one label, since index 0 is read at once, and it resets the
            // choice to the first entry.
            selectedIndex = 0;
            label.text = Labels[selectedIndex];
            if (withNotify) {
                onSelectedItemChanged.OnNext(SelectedIndex);
            }
        }

        public override void OnMove(AxisEventData eventData) {
            if(eventData.moveDir == MoveDirection.Down || eventData.moveDir == MoveDirection.Up) {
                base.OnMove(eventData);
            } else if (Labels != null) {
                if(eventData.moveDir == MoveDirection.Left) {
                    // Adding Length before subtracting makes the index wrap: with 3 labels, left
                    // from 0 gives (0+3-1)%3 = 2, and right from 2 gives 3%3 = 0.
                    SelectedIndex = (SelectedIndex + Labels.Length - 1) % Labels.Length;
                } else if (eventData.moveDir == MoveDirection.Right) {
                    SelectedIndex = (SelectedIndex + 1) % Labels.Length;
                } 
            }
        }
    }
}
