/*
 * Serializable bitmask that selects text effects, plus a static registry of the effect instances.
 * The static constructor registers three effects, keyed by their settings type, with mask orders 0
 * to 2. GetMask turns effect names into bits, much as Unity's layer masks do.
 */
using JalneNix.Effects;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalneNix
{
    [Serializable]
    public struct TextEffectMask
    {
        [SerializeField] public int Value;

        public static IEnumerable<string> EffectNames => EffectRegistry.EffectNames;
        public static IEnumerable<TextEffectBase> Effects => EffectRegistry.Effects;
        public static IReadOnlyDictionary<Type, TextEffectBase> EffectDictionary => EffectRegistry.EffectDictionary;

        static class EffectRegistry
        {
            /// <summary>
            /// Adding a second effect for the same settings type throws, because Dictionary.Add
            /// rejects duplicate keys.
            /// </summary>
            static readonly Dictionary<Type, TextEffectBase> effects = new Dictionary<Type, TextEffectBase>();
            public static IEnumerable<string> EffectNames => effects.Select(e => e.Value.Name);
            public static IEnumerable<TextEffectBase> Effects => effects.Values;
            public static IReadOnlyDictionary<Type, TextEffectBase> EffectDictionary => effects;

            public static void Add<TSettings>(TextEffect<TSettings> effect) where TSettings : TextEffectSettings
            {
                effects.Add(typeof(TSettings), effect);
            }
        }

        static TextEffectMask()
        {
            EffectRegistry.Add<TextEffectCircleSettings>(new TextEffectCircle(0));
            EffectRegistry.Add<TextEffectShakeSettings>(new TextEffectShake(1));
            EffectRegistry.Add<TextEffectFlipSettings>(new TextEffectFlip(2, true, false));
        }


        /// <summary>
        /// Unknown names are skipped. If two names resolve to positions 0 and 2, the mask is 1 | 4
        /// = 5. A null array throws.
        /// </summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
                throw new ArgumentNullException("layerNames");

            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                    mask |= 1 << layer;
            }
            return mask;
        }

        /// <summary>
        /// Returns the name's position in the registry's enumeration order, or -1 if it is not
        /// found.
        /// </summary>
        private static int NameToLayer(string name)
        {
            int num = 0;

            foreach (var layerName in EffectNames)
            {
                if (layerName == name) return num;

                num++;
            }

            return -1;
        }
    }
}
