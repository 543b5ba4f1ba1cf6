/*
 * Full-screen image effect: it builds a material from the shader in Start, pushes the serialized
 * radius every frame and blits each rendered camera image through it.
 */
using UnityEngine;

namespace JalneNix.Effects
{
    public class CylinderMap : MonoBehaviour
    {
        [SerializeField] private float radius;
        [SerializeField] private Shader cylinderMapShader;

        private Material material;

        private void Start()
        {
            material = new Material(cylinderMapShader);
        }

        private void Update()
        {
            material.SetFloat("_Radius", radius);
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            Graphics.Blit(src, dest, material);
        }
    }
}
