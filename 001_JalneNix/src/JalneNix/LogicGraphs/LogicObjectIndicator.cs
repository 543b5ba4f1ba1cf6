/*
 * Fades a renderer's emission color toward activeColor when it receives a true state, and back
 * toward its original emission color when it receives false. The original color is read the first
 * time a state is applied, and Update eases the shown color toward the target each frame.
 * ExecuteAlways makes Update run in edit mode too.
 */
using System;
using Seldemex.Utilities;
using UnityEngine;
using LogicGraphs;
using Object = UnityEngine.Object;

namespace JalneNix.LogicGraphs
{
    [ExecuteAlways]
    public class LogicObjectIndicator : MonoBehaviour, ILogicGraphOutputTarget
    {
        [SerializeField]
        private string emissionPropertyName = "_EmissionColor";

        [SerializeField]
        private Renderer indicator;

        [SerializeField]
        [ColorUsage(true, true)]
        private Color activeColor = new Color(1.0f, 0.3087026f, 0.0f);

        [SerializeField]
        private float indicatorSpeed = 3.0f;
        
        private Color? defaultColor = null;
        private Color tempColor;
        private Color? targetColor = null;

        void Reset()
        {
            indicator = GetComponent<Renderer>();
        }

        public void ApplyLogicState(bool value, bool isStateRestoration)
        {
            if (!defaultColor.HasValue)
            {
                // Renderer.material gives this renderer its own material instance, so the color
                // change does not affect other renderers that share the asset.
                defaultColor = indicator.material.GetColor(emissionPropertyName);
                tempColor = defaultColor.Value;
            }

            SetTargetColor(value ? activeColor : defaultColor.Value);
        }

        private void SetColor(Color color)
        {
            indicator.material.SetColor(emissionPropertyName, tempColor);
        }
        
        private void SetTargetColor(Color color)
        {
            targetColor = color;
        }

        private void Update()
        {
            if (targetColor.HasValue)
            {
                // With the default speed of 3 and a 0.016 s frame, the blend factor is 0.048. The
                // clamp keeps long frames from going past 1.
                tempColor = Seldemex.Utilities.Math.ScaledLerp(tempColor, targetColor.Value, Mathf.Clamp01(indicatorSpeed * Time.deltaTime));
                SetColor(tempColor);
            }
        }
    }
}
