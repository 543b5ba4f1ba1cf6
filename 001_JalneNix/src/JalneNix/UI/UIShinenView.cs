/*
 * Once the main system is initialized, builds the category list from ShinenSystem data, one
 * UIShinenCategory per category in data order.
 */
using Skeu;
using UniRx;
using UnityEngine;

namespace JalneNix.UI
{
    public class UIShinenView : MonoBehaviour
    {
        [SerializeField] private RectTransform categoriesRoot;
        [SerializeField] private SkeuMenuGroup categoryMenu;
        [SerializeField] private UIShinenCategory shinenCategoryItemPrefab;

        private void BuildMenu()
        {
            // Old blocks are destroyed only at frame end, so indexing by j stays valid throughout
            // the loop.
            for (int i = categoriesRoot.childCount, j = 0; j < i; j++)
            {
                Destroy(categoriesRoot.GetChild(j).gameObject);
            }

            var system = SubsystemManager.GetSystem<ShinenSystem>();

            foreach (var c in system.Data.Categories)
            {
                var item = Instantiate(shinenCategoryItemPrefab, categoriesRoot);
                item.BuildMenu(c);
            }
        }

        private void Start()
        {
            if (MainSystem.Instance.Status.Value == MainSystemStatus.Initialized)
            {
                BuildMenu();
            }
            else
            {
                // First takes only the first Initialized status and then completes, so the menu is
                // built once.
                MainSystem.Instance.Status
                    .First(s => s == MainSystemStatus.Initialized)
                    .Subscribe(_ =>
                    {
                        BuildMenu();
                    })
                    .AddTo(this);
            }
        }
    }
}
