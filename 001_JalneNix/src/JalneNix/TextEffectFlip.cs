using System.Collections.Generic;
using UnityEngine;

namespace JalneNix
{
    /// <summary>
    /// Turns each character over about its centre, on the horizontal and/or vertical axis, by
    /// scaling it with a cosine of time. The stream is a triangle list with 6 vertices per
    /// character quad.
    /// </summary>
    public class TextEffectFlip : TextEffect<TextEffectFlipSettings>
    {
        private readonly bool horizontal;
        private readonly bool vertical;

        public TextEffectFlip(int maskOrder, bool horizontal, bool vertical) : base(maskOrder)
        {
            this.horizontal = horizontal;
            this.vertical = vertical;
        }

        public override string Name => "Flip";

        public override void DoEffect(TextEffectFlipSettings settings, List<UIVertex> stream)
        {
            for (int start = 0; start < stream.Count; start += 6)
            {
                var end = Mathf.Min(start + 6, stream.Count);
                var center = Vector3.zero;
                for (int i = start; i < end; i++) center += stream[i].position;
                center /= end - start;

                var scale = Mathf.Cos(2f * Mathf.PI *
                                      (settings.UpdateTime * settings.Speed - start / 6 * settings.CharacterPhase));
                for (int i = start; i < end; i++)
                {
                    var vertex = stream[i];
                    var p = vertex.position;
                    if (horizontal) p.x = center.x + (p.x - center.x) * scale;
                    if (vertical) p.y = center.y + (p.y - center.y) * scale;
                    vertex.position = p;
                    stream[i] = vertex;
                }
            }
        }
    }
}
