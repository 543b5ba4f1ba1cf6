/*
 * A menu item for a Slider whose style update shows the ActiveIndicator only while the item is
 * selected.
 */
using System;
using JalneNix.UI.UIOperation;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI.UIOperation {
    public class DynamicMenuItemSlider : DynamicMenuItem {
        [SerializeField]
        private GameObject ActiveIndicator;

        protected override Type SelectableType => typeof(Slider);

        protected override void UpdateStyle() {
            base.UpdateStyle();

            ActiveIndicator.SetActive(IsSelected);
        }
    }
}
