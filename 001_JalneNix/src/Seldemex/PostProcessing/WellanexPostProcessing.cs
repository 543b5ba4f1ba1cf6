/*
 * A diffuse-blur effect applied after the built-in stack. DiffuseBlurRenderer passes intensity and
 * sample count to the Hidden/Custom/DiffuseBlur shader and blits one fullscreen pass.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Seldemex.PostProcessing
{
    [Serializable]
    [PostProcess(typeof(DiffuseBlurRenderer), PostProcessEvent.AfterStack, "Custom/DiffuseBlur", true)]
    public sealed class DiffuseBlur : PostProcessEffectSettings
    {
        [Range(0f, 1f)] public FloatParameter intensity = new FloatParameter {value = 0f};

        /// <summary>
        /// The inspector limits the count to 1 through 8, with 8 as the default.
        /// </summary>
        [Range(1, 8)] public IntParameter sampleCount = new IntParameter {value = 8};
    }

    public class DiffuseBlurRenderer : PostProcessEffectRenderer<DiffuseBlur>
    {
        public override void Render(PostProcessRenderContext context)
        {
            var sheet = context.propertySheets.Get(Shader.Find("Hidden/Custom/DiffuseBlur"));
            sheet.properties.SetFloat("_Intensity", settings.intensity);
            // The integer count goes through SetFloat, so the shader receives it as a float; for
            // example, 8 arrives as 8.0.
            sheet.properties.SetFloat("_SampleCount", settings.sampleCount);

            RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
        }
    }
}
