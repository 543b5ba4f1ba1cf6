/*
 * A menu item for a HorizontalSwitch whose style update shows the ActiveIndicator object only
 * while the item is selected.
 */
using System;
using JalneNix.UI.UIOperation;
using Seldemex.Utilities.UITweaks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI.UIOperation {
    public class DynamicMenuItemHorizontalSwitch : DynamicMenuItem {
        [SerializeField]
        private GameObject ActiveIndicator;


        protected override Type SelectableType => typeof(HorizontalSwitch);

        protected override void UpdateStyle() {
            base.UpdateStyle();
            ActiveIndicator.SetActive(IsSelected);
        }
    }
}
