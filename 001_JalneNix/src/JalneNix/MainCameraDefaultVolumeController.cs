/*
 * Exposes the DiffuseBlur intensity of a post-process profile through the base behaviour's
 * exposition mechanism. Exposition yields this single entry, and InitializeExpositions binds it to
 * the blur's intensity parameter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Seldemex.PostProcessing;
using Seldemex.Utilities;

namespace JalneNix
{
    public class MainCameraDefaultVolumeController : PostProcessProfileExpositionBehaviour
    {

        [SerializeField]
        private PostProcessSettingsExposition<DiffuseBlur, float> diffuseBlurIntensity;

        protected override IEnumerable<PostProcessSettingsExposition> Exposition
        {
            get
            {
                yield return diffuseBlurIntensity;
            }
        }


        protected override void InitializeExpositions()
        {
            diffuseBlurIntensity.Initialize(blur => blur.intensity);
        }

    }
}
