/*
 * A radial-stream effect with a single intensity setting. The renderer passes it as _Intensity to
 * the Hidden/Custom/RadialStream shader and draws one fullscreen pass after the built-in stack
 * effects.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Seldemex.PostProcessing
{
    [Serializable]
    [PostProcess(typeof(RadialStreamRenderer), PostProcessEvent.AfterStack, "Custom/RadialStream", true)]
    public sealed class RadialStream : PostProcessEffectSettings
    {
        [Range(0f, 1f)]
        public FloatParameter intensity = new FloatParameter { value = 0 };
    }

    public class RadialStreamRenderer : PostProcessEffectRenderer<RadialStream>
    {
        public override void Render(PostProcessRenderContext context)
        {
            var sheet = context.propertySheets.Get(Shader.Find("Hidden/Custom/RadialStream"));
            // Intensity defaults to 0; the value blended across active volumes is read here on
            // every render.
            sheet.properties.SetFloat("_Intensity", settings.intensity);

            RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
        }
    }
}
