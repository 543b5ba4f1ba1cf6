/*
 * Marks each shop row affordable when its price is at most the screw count: price 10 is affordable
 * with 10 screws, not with 9.
 */
namespace JalneNix.UI
{
    public class UIShopDataEntryListView : UIListViewBase<ShopDataEntry>
    {
        public void UpdatePurchaseCapability(int numScrew)
        {
            foreach (var abstractItem in Items)
            {
                if (abstractItem is UIShopDataEntryListViewItem item)
                {
                    item.SetPurchaseCapability(item.BindedItem.Price <= numScrew);
                }
            }
        }
    }
}
