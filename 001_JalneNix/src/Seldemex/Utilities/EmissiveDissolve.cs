/*
 * Sets the _Cutout float on a per-object copy of an Image's material. It runs in edit mode too, so
 * the value updates in the editor.
 */
using UnityEngine;

using UnityEngine.UI;


namespace Seldemex.Utilities
{
    [ExecuteInEditMode]
    public class EmissiveDissolve : MonoBehaviour
    {
        [SerializeField] private Image _TargetImage;

        [SerializeField] private float _Cutout;

        private Material OriginalMaterial = null;

        private Material InstancedMaterial = null;

        // Start is called before the first frame update
        void Start()
        {
            if (!_TargetImage) {
                _TargetImage = this.GetComponent<Image>();
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (_TargetImage) {
                // If the Image no longer holds the copy made here, because it was swapped or never
                // copied yet, the current material is copied and assigned. That keeps the _Cutout
                // change from reaching the shared material.
                if (!OriginalMaterial || InstancedMaterial != _TargetImage.material) {
                    OriginalMaterial = _TargetImage.material;
                    InstancedMaterial = Instantiate(OriginalMaterial);
                    _TargetImage.material = InstancedMaterial;
                }

                InstancedMaterial.SetFloat("_Cutout", this._Cutout);

            }
        }
    }
}
