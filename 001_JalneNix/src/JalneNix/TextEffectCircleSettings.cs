using UnityEngine;

namespace JalneNix
{
    public class TextEffectCircleSettings : TextEffectSettings
    {
        [SerializeField] private float radius = 2f;
        [SerializeField] private float speed = 1f;
        [SerializeField] private float characterPhase = 0.1f;

        /// <summary>
        /// Circle radius in mesh units.
        /// </summary>
        public float Radius => radius;

        /// <summary>
        /// Turns per second.
        /// </summary>
        public float Speed => speed;

        /// <summary>
        /// Each character trails the previous one by this fraction of a turn.
        /// </summary>
        public float CharacterPhase => characterPhase;
    }
}
