/*
 * One item-get notice. It shows the item name and count, loads the icon asynchronously, fades its
 * graphics in, holds, fades out and destroys itself. Its on-screen position is set by the owning
 * list through VirtualPosition.
 */
using Cysharp.Threading.Tasks;
using JalneNix.ItemSystem;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.UI
{
    public class ItemGetElement : MonoBehaviour
    {

        [SerializeField]
        Image IconImage;
        [SerializeField]
        Text NameText;

        [SerializeField]
        float FadeIn = 0.2f;
        [SerializeField]
        float LifeTime = 5;
        [SerializeField]
        float FadeOut = 3;

        [SerializeField]
        Graphic[] FadeTargetGraphics;

        Vector2 virtualPosition;

        /// <summary>
        /// Keeps the unrounded value for smooth easing while placing the RectTransform on whole
        /// units.
        /// </summary>
        public Vector2 VirtualPosition
        {
            get { return virtualPosition; }
            set
            {
                virtualPosition = value;
                (transform as RectTransform).anchoredPosition = new Vector2(Mathf.Round(virtualPosition.x), Mathf.Round(virtualPosition.y));
            }
        }

        float StartTime;

        private float PassedTime => (Time.unscaledTime - StartTime);

        public void SetItem(IItem item, int count)
        {
            // The name text is read from a clone, which is disposed once the text has been copied.
            var name = item.DisplayName.Clone();
            name.Initialize(s => { });
            var countString = "";
            // A count of 3 gives "x3"; a count of 1 or less adds nothing after the space.
            countString = count > 1 ? $"x{count}" : "";
            NameText.text = name.Text + " " + countString;
            name.Dispose();
            
            

            IconImage.sprite = null;
            // The icon stays transparent until LoadIcon assigns a sprite, because Update keeps any
            // Image without a sprite at alpha 0.
            IconImage.color = new Color(1f, 1f, 1f, 0f);
            
            LoadIcon(item).Forget();
        }

        async Cysharp.Threading.Tasks.UniTask LoadIcon(IItem item)
        {
            IconImage.sprite = await item.ItemIcon.RequestAsset();
        }

        void Start()
        {
            // Timing uses unscaled time, so the notice runs its course even when the game's time
            // scale changes.
            StartTime = Time.unscaledTime;

            foreach (var graphic in FadeTargetGraphics)
            {
                graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, 0f);
            }
        }

        void Update()
        {

            float factor;
            // With the defaults 0.2, 5 and 3, alpha is 0.5 at 0.1 s and stays 1 until 5.2 s. It is
            // 0.5 again at 6.7 s, and the object is destroyed after 8.2 s.
            if (PassedTime < FadeIn)
            {
                factor = PassedTime / FadeIn;
            }
            else if (PassedTime < FadeIn + LifeTime)
            {
                factor = 1;
            }
            else if (PassedTime < FadeIn + LifeTime + FadeOut)
            {
                factor = (PassedTime - (FadeIn + LifeTime)) / FadeOut;
                factor *= -1;
                factor++;
            }
            else
            {
                factor = 0;
                Destroy(gameObject);
            }

            foreach (var graphic in FadeTargetGraphics)
            {
                var image = graphic as Image;
                if (image != null && image.sprite == null)
                {
                    graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, 0f);
                }
                else
                {
                    graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, factor);
                }
            }
        }
    }

}
