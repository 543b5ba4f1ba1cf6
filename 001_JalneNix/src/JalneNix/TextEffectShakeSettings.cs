using UnityEngine;

namespace JalneNix
{
    public class TextEffectShakeSettings : TextEffectSettings
    {
        [SerializeField] private float amplitude = 1f;

        /// <summary>
        /// Largest offset on each axis in mesh units.
        /// </summary>
        public float Amplitude => amplitude;
    }
}
