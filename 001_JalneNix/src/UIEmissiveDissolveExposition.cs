/*
 * Copies the inspector cutout value to the _Cutout property of a UI Graphic's material, in edit
 * mode as well as play mode. GetMaterial finds the Graphic and rebinds the MaterialExpositionFloat
 * helper whenever the Graphic's material changes. LateUpdate calls GetMaterial and then passes
 * cutout to the helper each frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Seldemex.Utilities;

[ExecuteInEditMode]
public class UIEmissiveDissolveExposition : MonoBehaviour
{
    [SerializeField] private Graphic target;
    
    [SerializeField,Range(0,1)]
    public float cutout;

    [NonSerialized] private Material material;
    MaterialExpositionFloat cutoutExposition = new MaterialExpositionFloat();
    
    private void Reset()
    {
        GetMaterial();
    }

    private void GetMaterial()
    {
        if (!target)
        {
            target = GetComponent<Graphic>();
            material = null;
        }
        else if (material != target.material)
        {
            material = null;
        }

        if (target && !material)
        {
            material = target.material;
            cutoutExposition.Initialize(material, "_Cutout", ref cutout);
        }
    }

    void Start()
    {
        
    }
    
    private void LateUpdate()
    {
        GetMaterial();

        cutoutExposition.Update(ref cutout);
    }

}
