/*
 * Shows a stack of item-get notices. Each new item spawns an element at the top and plays a sound.
 * Every frame, all elements are eased toward their row slots.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class ItemGet : MonoBehaviour
    {
        [SerializeField]
        GameObject ElementPrefab;
        [SerializeField]
        float ElementHeight;
        [SerializeField]
        RectTransform ElementParent;

        [SerializeField]
        float Damping = 0.1f;
        
        [SerializeField]
        AK.Wwise.Event evItemGet;

        void Start()
        {

        }

        void Update()
        {
            for (int i = 0; i < ElementParent.childCount; i++)
            {
                var destination = -i * ElementHeight;
                // The easing does not depend on frame rate. With Damping 0.1, one frame at 60 fps
                // moves 10% of the way, and one frame at 30 fps moves 19%, the same as two frames
                // at 60 fps.
                var t = 1 - Mathf.Pow(1 - Damping, 60 * Time.unscaledDeltaTime);
                var element = ElementParent.GetChild(i).GetComponent<ItemGetElement>();

                var r = Mathf.Lerp(element.VirtualPosition.y, destination, t);
                element.VirtualPosition = new Vector2(element.VirtualPosition.x, r);
            }
        }

        public void NewItem(JalneNix.ItemSystem.IItem item, int count)
        {
            GameObject instance = Instantiate(ElementPrefab, ElementParent);

            var element = instance.GetComponent<ItemGetElement>();
            element.SetItem(item, count);
            // The new element starts half a row above slot 0 and is made the first child. It then
            // slides down while the older elements shift one row lower.
            element.VirtualPosition = new Vector2(0, ElementHeight * 0.5f);
            instance.GetComponent<RectTransform>().SetAsFirstSibling();

            evItemGet.Post(gameObject);
        }

        void OnItemIconLoaded(Sprite LoadedAsset)
        {
        }
    }

}
