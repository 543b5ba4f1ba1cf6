using UnityEngine;

namespace JalneNix.Effects
{
    /// <summary>
    /// Typed access to the properties of a renderer's normal-mapped sprite material.
    /// </summary>
    public class NormalMappedSpriteMaterialController
    {
        private const string NormalInvertProperty = "_NormalInvert";
        private const string OutlineColorProperty = "_OutlineColor";
        private const string OverlayProperty = "_Overlay";
        private const string EmissionColorProperty = "_EmissionColor";
        private const string EmissionMultiplierProperty = "_EmissionMultiplier";

        private readonly Material material;

        /// <summary>
        /// instanceMaterial true edits the renderer's own copy (Renderer.material); false edits
        /// the shared material.
        /// </summary>
        public NormalMappedSpriteMaterialController(Renderer renderer, bool instanceMaterial)
        {
            material = instanceMaterial ? renderer.material : renderer.sharedMaterial;
        }

        public NormalMappedSpriteMaterialController(GameObject gameObject, bool instanceMaterial)
            : this(gameObject.GetComponent<Renderer>(), instanceMaterial)
        {
        }

        /// <summary>
        /// 1 or -1: mirrors the normal map's x with the sprite's flip.
        /// </summary>
        public float NormalInvert
        {
            get => material.GetFloat(NormalInvertProperty);
            set => material.SetFloat(NormalInvertProperty, value);
        }

        public Color OutlineColor
        {
            get => material.GetColor(OutlineColorProperty);
            set => material.SetColor(OutlineColorProperty, value);
        }

        /// <summary>
        /// 0 draws the sprite as it is, 1 with the overlay.
        /// </summary>
        public float Overlay
        {
            get => material.GetFloat(OverlayProperty);
            set => material.SetFloat(OverlayProperty, value);
        }

        public Color EmissionColor
        {
            get => material.GetColor(EmissionColorProperty);
            set => material.SetColor(EmissionColorProperty, value);
        }

        public float EmissionMultiplier
        {
            get => material.GetFloat(EmissionMultiplierProperty);
            set => material.SetFloat(EmissionMultiplierProperty, value);
        }
    }
}
