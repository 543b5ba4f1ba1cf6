using System.Collections.Generic;
using UnityEngine;

namespace JalneNix
{
    /// <summary>
    /// Moves each character round a circle. The stream is a triangle list with 6 vertices per
    /// character quad.
    /// </summary>
    public class TextEffectCircle : TextEffect<TextEffectCircleSettings>
    {
        public TextEffectCircle(int maskOrder) : base(maskOrder)
        {
        }

        public override string Name => "Circle";

        public override void DoEffect(TextEffectCircleSettings settings, List<UIVertex> stream)
        {
            for (int i = 0; i < stream.Count; i++)
            {
                var angle = 2f * Mathf.PI * (settings.UpdateTime * settings.Speed - i / 6 * settings.CharacterPhase);
                var vertex = stream[i];
                vertex.position += new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * settings.Radius;
                stream[i] = vertex;
            }
        }
    }
}
