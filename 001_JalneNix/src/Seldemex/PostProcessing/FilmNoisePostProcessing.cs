/*
 * Defines a film-noise effect for the Post Processing Stack. FilmNoise holds parameters that
 * volumes can blend. On each render, FilmNoiseRenderer copies them into a property sheet for the
 * Hidden/Custom/FilmNoise shader and draws one fullscreen pass from source to destination. The
 * attribute places it before the built-in stack effects and allows it in the scene view.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Seldemex.PostProcessing
{
    [Serializable]
    [PostProcess(typeof(FilmNoiseRenderer), PostProcessEvent.BeforeStack, "Custom/FilmNoise", true)]
    public sealed class FilmNoise : PostProcessEffectSettings
    {
        /// <summary>
        /// Range only shapes the inspector slider; the renderer sends the value on without clamping
        /// it.
        /// </summary>
        [Range(0f, 1f)]
        public FloatParameter intensity = new FloatParameter { value = 0f };

        public ColorParameter noiseColor = new ColorParameter { value = Color.white };

        [Range(0f, 1f)]
        public FloatParameter dustThreshold = new FloatParameter { value = 0.8f };

        [Range(0f, 1f)]
        public FloatParameter dustSize = new FloatParameter { value = 1f };

        [Range(0f, 1f)]
        public FloatParameter lineThreshold = new FloatParameter { value = .8f };

        [Range(0f, 1f)]
        public FloatParameter vignetteIntensity = new FloatParameter { value = .8f };

        public ColorParameter vignetteColor = new ColorParameter { value = Color.white };
    }

    public class FilmNoiseRenderer : PostProcessEffectRenderer<FilmNoise>
    {
        public override void Render(PostProcessRenderContext context)
        {
            // Shader.Find locates the shader by name, so the shader must be included in the build
            // for this lookup to succeed.
            var sheet = context.propertySheets.Get(Shader.Find("Hidden/Custom/FilmNoise"));
            // Float and color parameters convert implicitly to their current blended values. Each
            // property name here must match the shader's uniform of the same name.
            sheet.properties.SetFloat("_Intensity", settings.intensity);
            sheet.properties.SetColor("_NoiseColor", settings.noiseColor);
            sheet.properties.SetFloat("_DustThreshold", settings.dustThreshold);
            sheet.properties.SetFloat("_DustSize", settings.dustSize);
            sheet.properties.SetFloat("_LineThreshold", settings.lineThreshold);
            sheet.properties.SetFloat("_VignetteIntensity", settings.vignetteIntensity);
            sheet.properties.SetColor("_VignetteColor", settings.vignetteColor);

            // Pass 0 of the shader is drawn as a single fullscreen triangle into the destination.
            RuntimeUtilities.BlitFullscreenTriangle(context.command, context.source, context.destination, sheet, 0);
        }
    }
}
