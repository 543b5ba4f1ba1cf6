using UnityEngine;

namespace JalneNix
{
    public class TextEffectFlipSettings : TextEffectSettings
    {
        [SerializeField] private float speed = 0.5f;
        [SerializeField] private float characterPhase = 0.1f;

        /// <summary>
        /// Full flips (there and back) per second.
        /// </summary>
        public float Speed => speed;

        /// <summary>
        /// Each character trails the previous one by this fraction of a flip.
        /// </summary>
        public float CharacterPhase => characterPhase;
    }
}
