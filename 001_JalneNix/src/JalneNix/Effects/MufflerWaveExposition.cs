/*
 * Keeps four shader properties of a UI Image's material in step with serialized fields, also in
 * the editor because of ExecuteInEditMode. Each Update first re-resolves the material and rebinds
 * the four expositions to _Origin, _Amp, _Width and _BlurSigma whenever the Image or its material
 * has changed. It then passes each field by ref to its exposition.
 */
using System;
using Seldemex.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace JalneNix.Effects
{
    [ExecuteInEditMode]
    public class MufflerWaveExposition : MonoBehaviour
    {
        [SerializeField] private Image target;
        [SerializeField] private Vector4 originY;
        [SerializeField] private float amplitude, width, blur;

        /// <summary>
        /// Not serialized, so it is null after a reload, and GetMaterial rebinds it on the next
        /// Update.
        /// </summary>
        [NonSerialized] private Material material;

        private MaterialExpositionVector4 originYExposition = new MaterialExpositionVector4();
        private MaterialExpositionFloat amplitudeExposition = new MaterialExpositionFloat();
        private MaterialExpositionFloat widthExposition = new MaterialExpositionFloat();
        private MaterialExpositionFloat blurExposition = new MaterialExpositionFloat();


        private void Reset()
        {
            GetMaterial();
        }

        private void GetMaterial()
        {
            // With no Image assigned, the one on this object is taken and the cache is dropped. A
            // material swapped on the Image also drops the cache, which forces the rebind below.
            if (target == null)
            {
                target = GetComponent<Image>();
                material = null;
            }
            else if (material != target.material)
            {
                material = null;
            }
            
            if (target && !material)
            {
                material = target.material;
                originYExposition.Initialize(material, concreteParameterName:"_Origin", ref originY);
                amplitudeExposition.Initialize(material, concreteParameterName: "_Amp", ref amplitude);
                widthExposition.Initialize(material, concreteParameterName: "_Width", ref width);
                blurExposition.Initialize(material, concreteParameterName: "_BlurSigma", ref blur);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            GetMaterial();
            originYExposition.Update(ref originY);
            amplitudeExposition.Update(ref amplitude);
            widthExposition.Update(ref width);
            blurExposition.Update(ref blur);
        }
    }
}
