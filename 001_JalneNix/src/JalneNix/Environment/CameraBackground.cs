/*
 * Shows layered background textures on a sprite material and cross-fades between sets. SetLayers
 * queues new textures and a tint. Update fades the sprite's alpha out, swaps textures and tint
 * once alpha reaches zero, then fades back in. An area token records which caller owns the current
 * background, so only that caller's UnregisterLayers can clear it back to transparent layers.
 */
using System.Linq;
using UnityEngine;

namespace JalneNix.Environment
{
    public class CameraBackground : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer spriteRenderer;

        [SerializeField]
        private string layerPropertyFormat;

        private Texture2D transparentTexture;

        [SerializeField]
        private int layerLength = 3;

        private int currentAreaToken = 0;


        [SerializeField]
        private float fadeSpeed = 4;

        private Color targetColor;
        private Color currentColor = Color.white;

        private Texture2D[] layers;

        void Start()
        {
            if (!spriteRenderer)
            {
                spriteRenderer = GetComponent<SpriteRenderer>();
            }

            // A 2x2 fully transparent texture fills any layer slot that has no texture.
            this.transparentTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            Color[] colors = new Color[this.transparentTexture.width * this.transparentTexture.height];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = Color.clear;
            }

            this.transparentTexture.SetPixels(colors);
            this.transparentTexture.Apply();

            // Token 0 matches the starting owner, so this queues a clear of all layers for the
            // first frame.
            this.UnregisterLayers(0);
        }

        // Update is called once per frame
        void Update()
        {
            if (isLayerSetPromised)
            {
                // Fades out while a swap is pending; with fadeSpeed 4, alpha drops from 1 to 0 in
                // a quarter second.
                currentColor.a -= Time.deltaTime * fadeSpeed;

                if (currentColor.a <= 0)
                {
                    // Textures and RGB change only at zero alpha, so the swap is hidden. Alpha is
                    // left as it is and rises again once the pending flag is cleared.
                    this.SetLayersWithoutDelay(layers);
                    (currentColor.r, currentColor.g, currentColor.b) = (targetColor.r, targetColor.g, targetColor.b);

                    isLayerSetPromised = false;
                }
            }
            else
            {
                if (currentColor.a < 1f)
                {
                    currentColor.a += Time.deltaTime * fadeSpeed;
                    if (currentColor.a >= 1f)
                        currentColor.a = 1f;
                }
            }

            spriteRenderer.color = currentColor;
        }

        public void SetLayers(int areaToken, Color color, params Texture2D[] texture)
        {
            if (texture == null)
                return;
            // Repeated calls from the current owner are ignored.
            if (this.currentAreaToken == areaToken)
            {
                return;
            }

            this.currentAreaToken = areaToken;

            // Ownership still changes when the content matches, but no fade runs if the colour and
            // textures equal the last queued set.
            if (targetColor == color && layers != null && layers.SequenceEqual(texture))
            {
                return;
            }

            this.layers = texture;
            this.targetColor = color;
            this.isLayerSetPromised = true;
        }

        private bool isLayerSetPromised = false;

        private void SetLayersWithoutDelay(params Texture2D[] texture)
        {
            // Null clears the first layerLength slots. Otherwise index i writes the property from
            // layerPropertyFormat with i, so with format "_Layer{0}" and two textures, _Layer0 and
            // _Layer1 are set. Slots beyond the array keep their previous texture.
            if (texture == null)
            {
                for (int i = 0; i < layerLength; i++)
                {
                    this.spriteRenderer.material.SetTexture(string.Format(this.layerPropertyFormat, i),
                        this.transparentTexture);
                }

                return;
            }

            for (int i = 0; i < texture.Length; i++)
            {
                if (texture[i])
                {
                    this.spriteRenderer.material.SetTexture(string.Format(this.layerPropertyFormat, i), texture[i]);
                }
                else
                {
                    this.spriteRenderer.material.SetTexture(string.Format(this.layerPropertyFormat, i),
                        this.transparentTexture);
                }
            }
        }

        /// <summary>
        /// Only the current owner can clear; a token from an area that has already been replaced
        /// does nothing.
        /// </summary>
        public void UnregisterLayers(int areaToken)
        {
            if (this.currentAreaToken == areaToken)
            {
                this.currentAreaToken = 0;
                this.layers = null;
                this.isLayerSetPromised = true;
            }
        }
    }
}
