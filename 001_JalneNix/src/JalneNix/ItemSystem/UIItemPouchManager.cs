/*
 * Obsolete pause-menu view that pages the pouch's groups across a fixed Nodes array. Setting
 * CurrentContext moves the pouch-update subscription to the new context and redraws. A page holds
 * Nodes.Length items. UpdatePage pulls the page back while it lies past the last item, binds that
 * page's groups to the nodes, and unbinds the rest. A selected node fills the detail icon and
 * localized texts, and a clicked node opens the command menu for its group.
 */
using JalneNix.MainSystems.Save;
using JalneNix.UI.UIOperation;
using System;
using System.ComponentModel;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.ItemSystem
{
    [Obsolete("ポーズメニューのMukuro移行に伴って廃止")]
    public class UIItemPouchManager : MonoBehaviour, IGameContextHolder
    {
        private GameContext _CurrentContext;
        public GameContext CurrentContext 
        {
            get => _CurrentContext;
            set
            {
                // Disposing first stops the previous pouch from redrawing this view after the
                // switch.
                OnPouchUpdate?.Dispose();
                _CurrentContext = value;
                if(_CurrentContext != null)
                {
                    // A null context leaves no subscription, and UpdatePage then returns early.
                    OnPouchUpdate = _CurrentContext.s_ItemPouch.OnPouchUpdate.Subscribe(_ => UpdatePage());
                }
                UpdatePage();
            }
        }
        private System.IDisposable OnPouchUpdate;

        [SerializeField] public UIItemNode[] Nodes;
        private ItemPouch Pouch {
            get
            {
                if (CurrentContext is null) return null;
                else return CurrentContext.s_ItemPouch;
            }
        }

        [SerializeField] UIItemCommandManager CommandManager;
        [SerializeField] Image ItemDetailIconImage;
        [SerializeField] Text ItemDetailNameText;
        [SerializeField] Text ItemDetailDescriptionText;

        #region Page
        private int _CurrentPage;
        private int CurrentPage {
            get => _CurrentPage;
            set
            {
                // A negative page is rejected, and the current page and display stay unchanged.
                if (value < 0)
                {
                    Debug.LogWarning("UIItemPouchManager: Please set positive value to page number.");
                    return;
                }
                _CurrentPage = value;
                UpdatePage();
            }
        }
        private int NodesPerPage { 
            get => Nodes.Length; 
        }
        private void UpdatePage(int page)
        {
            if (page < 0)
            {
                Debug.LogWarning("UIItemPouchManager: Please set positive value to page number.");
                return;
            }
            // Goes through the property, whose setter both stores the value and redraws.
            CurrentPage = page;
        }
        private void UpdatePage()
        {

            if (CurrentContext is null) return;
            // Writes the backing field, because going through the setter would recurse into
            // UpdatePage. With 5 nodes, page 2 and 7 items: 7 <= 10 moves to page 1, then 7 <= 5
            // fails, so page 1 shows items 5 and 6 and three empty slots. Page 0 is kept even when
            // the pouch is empty.
            while (CurrentPage > 0 && Pouch.ItemList.Count <= NodesPerPage * CurrentPage)
            {
                _CurrentPage -= 1;
            }

            int nodeCount = 0;
            // Covers item indexes from NodesPerPage*page up to, but not including,
            // NodesPerPage*(page+1), mapped to nodes 0 through Length-1.
            for (int i = NodesPerPage * CurrentPage; i < NodesPerPage * (CurrentPage + 1); i++)
            {
                if (i < Pouch.ItemList.Count)
                {
                    Nodes[nodeCount].BindedItemGroup = Pouch.ItemList[i];
                }
                else
                {
                    Nodes[nodeCount].BindedItemGroup = null;
                }
                nodeCount++;
            }
        }
        #endregion

        private void Start()
        {
            foreach (var node in Nodes)
            {
                node.NotifyParent(this);
            }
        }

        public void ShowCommands(ItemGroup item)
        {
            CommandManager.OpenMenu(item);
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        public void UpdataeItemDetails(DynamicMenuItem item)
        {
            // Only menu items that carry a UIItemNode change the detail panel.
            var whatever = item.GetComponent<UIItemNode>();
            if(whatever)
            {
                // The previous localized-string clones are disposed before they are replaced.
                displayNameLc?.Dispose();
                descriptionLc?.Dispose();
                SelectedNode = whatever;
                // When the node holds no item, the detail icon and texts keep whatever they showed
                // before.
                if(SelectedNode != null && SelectedNode.BindedItem != null)
                {
                    ItemDetailIconImage.sprite = SelectedNode.Icon;
                    displayNameLc = SelectedNode.BindedItem.DisplayName.Clone();
                    descriptionLc = SelectedNode.BindedItem.Description.Clone();
                    // Each clone's callback writes the resolved string into its text field.
                    displayNameLc.Initialize((s) => 
                    { 
                        ItemDetailNameText.text = s; 
                    });
                    descriptionLc.Initialize((s) =>
                    {
                        ItemDetailDescriptionText.text = s;
                    });
                }
            }

        }

        private UIItemNode _SelectedNode;
        private UIItemNode SelectedNode
        {
            get => _SelectedNode;
            set => _SelectedNode = value;
        }

        /// <summary>
        /// These hold the current clones so the next selection can dispose them.
        /// </summary>
        ORLL.Unity.LocalizedString displayNameLc;
        ORLL.Unity.LocalizedString descriptionLc;
    }
}
