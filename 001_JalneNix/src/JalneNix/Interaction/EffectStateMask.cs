/*
 * Wraps an int bitmask of effect states that converts implicitly to and from int.
 */
using UnityEngine;

namespace JalneNix.Interaction
{
    public struct EffectStateMask
    {
        public int value { get; set; }

        /// <summary>
        /// Sets bit n for each effect whose enum value is n; for example, values 0 and 3 give 1 | 8
        /// = 9, and an empty call gives 0.
        /// </summary>
        public static int GetMask(params EffectStateType[] effects)
        {
            int mask = 0;
            foreach(var effect in effects)
            {
                mask = mask | (int)Mathf.Pow(2, (int)effect);
            }

            return mask;
        }

        public static implicit operator int(EffectStateMask mask)
        {
            return mask.value;
        }

        public static implicit operator EffectStateMask(int intVal)
        {
            return new EffectStateMask { value = intVal };
        }
    }
}
