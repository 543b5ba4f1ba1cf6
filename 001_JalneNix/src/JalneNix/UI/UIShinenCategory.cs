/*
 * Builds one category block: a title kept through a cloned LocalizedString and one item per entry,
 * instantiated from the prefab.
 */
using ORLL.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class UIShinenCategory : MonoBehaviour
    {
        [SerializeField] private RectTransform shinenItemsRoot;
        [SerializeField] private Text categoryTitleText;
        [SerializeField] private UIShinenItem shinenItemPrefab;

        private LocalizedString previousCategoryTitle;

        public void BuildMenu(ShinenCategoryInfo category)
        {
            // The earlier title clone is disposed before it is replaced, so a rebuilt block keeps
            // one live title.
            previousCategoryTitle?.Dispose();
            previousCategoryTitle = category.title.Clone();
            previousCategoryTitle.Initialize(t =>
            {
                categoryTitleText.text = t;
            });

            // childCount is read once, and Destroy takes effect at frame end, so GetChild(j) still
            // reaches every old child.
            for (int i = shinenItemsRoot.childCount, j = 0; j < i; j++)
            {
                Destroy(shinenItemsRoot.GetChild(j).gameObject);
            }

            foreach (var s in category.shinens)
            {
                var item = Instantiate(shinenItemPrefab, shinenItemsRoot);
                item.Build(s);
            }
        }
    }
}
