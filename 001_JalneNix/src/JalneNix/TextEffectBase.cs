/*
 * Defines the text mesh effects. TextEffectBase holds a bit position (MaskOrder) and a display
 * name and takes untyped settings. TextEffect<TSettings> checks the settings type at run time and
 * passes them on to a typed overload.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix
{
    public abstract class TextEffectBase
    {
        /// <summary>
        /// Bit index within a TextEffectMask value; order 2 is enabled by bit value 4.
        /// </summary>
        public int MaskOrder { get; }

        public abstract string Name { get; }

        public TextEffectBase(int maskOrder)
        {
            MaskOrder = maskOrder;
        }

        public abstract void DoEffect(TextEffectSettings settings, List<UIVertex> stream);
    }


    public abstract class TextEffect<TSettings> : TextEffectBase where TSettings : TextEffectSettings
    {
        protected TextEffect(int maskOrder) : base(maskOrder)
        {

        }

        public abstract void DoEffect(TSettings settings, List<UIVertex> stream);
        /// <summary>
        /// Sealed so that every call goes through the type check. Settings of the wrong type only
        /// log a warning and leave the vertex stream unchanged.
        /// </summary>
        public sealed override void DoEffect(TextEffectSettings settings, List<UIVertex> stream)
        {
            if (settings is TSettings tsettings)
            {
                DoEffect(tsettings, stream);
            }
            else
            {
                Debug.LogWarning("[TextEffect] TSettings mismatch");
            }
        }
    }

}
