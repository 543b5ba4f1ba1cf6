/*
 * UI mesh effect that outlines a graphic with tinted copies offset by effectDistance in four
 * directions, or eight when EightDirection is set. Each ApplyShadowZeroAlloc call offsets and
 * tints the current block of vertices and appends untouched copies after it. The next call then
 * works on the newly appended block, so the original geometry ends up last and is drawn above
 * every copy.
 */
using Seldemex.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.Effects
{
    [AddComponentMenu("UI/Effects/PixelOutline")]
    public class PixelOutline : Shadow
    {
        [SerializeField] private bool EightDirection;

        protected PixelOutline()
        {
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            var output = ListPool<UIVertex>.Get();
            vh.GetUIVertexStream(output);

            // Room for the original plus four copies. For a 6-vertex quad the four-direction pass
            // ends with 30 vertices, and only the last 6 are unshifted.
            var neededCpacity = output.Count * 5;
            if (output.Capacity < neededCpacity)
                output.Capacity = neededCpacity;

            var start = 0;
            var end = output.Count;
            ApplyShadowZeroAlloc(output, effectColor, start, output.Count, effectDistance.x, 0);

            start = end;
            end = output.Count;
            ApplyShadowZeroAlloc(output, effectColor, start, output.Count, -effectDistance.x, 0);

            start = end;
            end = output.Count;
            ApplyShadowZeroAlloc(output, effectColor, start, output.Count, 0, effectDistance.y);

            start = end;
            end = output.Count;
            ApplyShadowZeroAlloc(output, effectColor, start, output.Count, 0, -effectDistance.y);


            if (EightDirection)
            {
                start = end;
                end = output.Count;
                ApplyShadowZeroAlloc(output, effectColor, start, output.Count, effectDistance.x, effectDistance.y);

                start = end;
                end = output.Count;
                ApplyShadowZeroAlloc(output, effectColor, start, output.Count, effectDistance.x, -effectDistance.y);

                start = end;
                end = output.Count;
                ApplyShadowZeroAlloc(output, effectColor, start, output.Count, -effectDistance.x, effectDistance.y);

                start = end;
                end = output.Count;
                ApplyShadowZeroAlloc(output, effectColor, start, output.Count, -effectDistance.x, -effectDistance.y);
            }

            // Replaces the mesh with the combined stream of tinted copies followed by the
            // original.
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }
}
