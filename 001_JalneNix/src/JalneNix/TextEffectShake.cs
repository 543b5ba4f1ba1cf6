using System.Collections.Generic;
using UnityEngine;

namespace JalneNix
{
    /// <summary>
    /// Moves each character by a new random offset on every mesh rebuild. The stream is a
    /// triangle list with 6 vertices per character quad.
    /// </summary>
    public class TextEffectShake : TextEffect<TextEffectShakeSettings>
    {
        public TextEffectShake(int maskOrder) : base(maskOrder)
        {
        }

        public override string Name => "Shake";

        public override void DoEffect(TextEffectShakeSettings settings, List<UIVertex> stream)
        {
            var offset = Vector3.zero;
            for (int i = 0; i < stream.Count; i++)
            {
                if (i % 6 == 0)
                {
                    offset = new Vector3(Random.Range(-settings.Amplitude, settings.Amplitude),
                        Random.Range(-settings.Amplitude, settings.Amplitude), 0f);
                }

                var vertex = stream[i];
                vertex.position += offset;
                stream[i] = vertex;
            }
        }
    }
}
