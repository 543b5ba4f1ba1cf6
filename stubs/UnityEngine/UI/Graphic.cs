// Stand-in for UnityEngine.UI Graphic, MaskableGraphic, Text and Image: they keep their values and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Nothing is drawn, so there is no mesh to rebuild.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        /// <summary>
        /// Null is stored as an empty string, as Unity does.
        /// </summary>
        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? string.Empty;
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        /// <summary>
        /// Clamped to 0..1.
        /// </summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }
}
