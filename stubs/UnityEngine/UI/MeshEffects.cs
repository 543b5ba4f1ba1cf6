// Stand-in for UnityEngine.UI mesh effects: UIVertex, VertexHelper, BaseMeshEffect and Shadow.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Vertices and triangle indices of a graphic's mesh.
    /// </summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        /// <summary>
        /// Replaces stream with one vertex per triangle corner.
        /// </summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var index in indices)
                stream.Add(vertices[index]);
        }

        /// <summary>
        /// Adds the vertices as triangles, three per triangle.
        /// </summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            foreach (var vertex in verts)
            {
                indices.Add(vertices.Count);
                vertices.Add(vertex);
            }
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        protected Shadow()
        {
        }

        public Color effectColor
        {
            get => m_EffectColor;
            set => m_EffectColor = value;
        }

        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set => m_EffectDistance = value;
        }

        /// <summary>
        /// The vertices in [start, end) become the shadow: moved by (x, y) and given the colour
        /// (its alpha scaled by the vertex's with useGraphicAlpha); unchanged copies of them are
        /// appended, so the originals are drawn over the shadow.
        /// </summary>
        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (var i = start; i < end; i++)
            {
                var vertex = verts[i];
                verts.Add(vertex);

                var position = vertex.position;
                position.x += x;
                position.y += y;
                vertex.position = position;

                var shadowColor = color;
                if (m_UseGraphicAlpha)
                    shadowColor.a = (byte)(shadowColor.a * verts[i].color.a / 255);
                vertex.color = shadowColor;
                verts[i] = vertex;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;
            var output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            ApplyShadowZeroAlloc(output, effectColor, 0, output.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }
}
