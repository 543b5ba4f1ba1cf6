// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer, LineRenderer and MaterialPropertyBlock: values kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        // Owned by this renderer only: a clone makes its own.
        [System.NonSerialized] private Material instance;
        [System.NonSerialized] private MaterialPropertyBlock block;

        public int sortingOrder { get; set; }

        public Material sharedMaterial { get; set; }

        // As Unity: the first read clones the shared material into one owned by this renderer; a renderer
        // with none gets the default sprite material, as Unity's components do.
        public Material material
        {
            get
            {
                if (instance == null || instance != sharedMaterial)
                {
                    instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material(Shader.Find("Sprites/Default"));
                    sharedMaterial = instance;
                }
                return instance;
            }
            set
            {
                sharedMaterial = value;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(block);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> positions = new List<Vector3> { Vector3.zero, Vector3.zero };

        public bool useWorldSpace { get; set; } = true;

        public Gradient colorGradient { get; set; } = new Gradient();

        public int positionCount
        {
            get => positions.Count;
            set
            {
                while (positions.Count < value) positions.Add(Vector3.zero);
                if (positions.Count > value) positions.RemoveRange(value, positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Mathf.Min(positions.Length, this.positions.Count);
            this.positions.CopyTo(0, positions, 0, n);
            return n;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => values[name] = value;

        public void SetColor(string name, Color value) => values[name] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other == null) return;
            foreach (var pair in other.values) values[pair.Key] = pair.Value;
        }
    }
}
