/*
 * Draws a two-point world-space line whose material colour eases every frame toward a target. The
 * target is the material's original _Color when On and fully transparent when Off. Start calls
 * Off, so the pointer fades out from its default colour after it spawns.
 */
using System.Linq;
using UnityEngine;
using JalneNix.Interaction;
using Seldemex.Utilities;

namespace JalneNix.Objects
{
    [RequireComponent(typeof(LineRenderer))]
    public class LaserPointer : MonoBehaviour, ILaser
    {
        [SerializeField] LineRenderer lineRenderer;

        Color defaultColor;
        Color currentColor;
        Color targetColor;

        static readonly int p_Color = Shader.PropertyToID("_Color");

        /// <summary>
        /// Editor callback that fills in the required LineRenderer when the component is added or
        /// reset.
        /// </summary>
        private void Reset()
        {
            lineRenderer = GetComponent<LineRenderer>();
        }

        void Start()
        {
            lineRenderer.useWorldSpace = true;
            lineRenderer.positionCount = 2;

            // Reading renderer.material gives this renderer its own material instance, so the
            // colour changes below do not touch the shared asset.
            defaultColor = lineRenderer.material.GetColor(p_Color);
            currentColor = defaultColor;
            targetColor = defaultColor;

            Off();
        }

        public void Set(Vector2 from, Vector2 to)
        {
            lineRenderer.SetPosition(0, from);
            lineRenderer.SetPosition(1, to);
        }

        public void On()
        {
            targetColor = defaultColor;
        }
        public void Off()
        {
            targetColor = new Color(0, 0, 0, 0);
        }

        public void SetEntityType(EntityType entityType)
        {
            
        }

        private void Update()
        {
            currentColor = Math.ScaledLerp(currentColor, targetColor, 0.2f);
            lineRenderer.material.SetColor(p_Color, currentColor);
        }
    }
}
