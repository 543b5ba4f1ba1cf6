/*
 * Base for text effect settings components. It chooses whether effects read scaled or unscaled
 * game time; any other UpdateMode gives zero.
 */
using UnityEngine;

namespace JalneNix
{
    public abstract class TextEffectSettings : MonoBehaviour
    {
        /// <summary>
        /// Unscaled by default, so effects keep animating while Time.timeScale is 0.
        /// </summary>
        [SerializeField] UpdateMode updateMode = UpdateMode.Unscaled;

        public float UpdateTime =>
            updateMode switch
            {
                UpdateMode.Scaled => Time.time,
                UpdateMode.Unscaled => Time.unscaledTime,
                _ => 0f
            };
        protected float UpdateDeltaTime =>
            updateMode switch
            {
                UpdateMode.Scaled => Time.deltaTime,
                UpdateMode.Unscaled => Time.unscaledDeltaTime,
                _ => 0f
            };
    }
}
