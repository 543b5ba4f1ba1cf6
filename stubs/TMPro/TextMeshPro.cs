// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, TMP_SpriteAsset, TMP_SpriteCharacter): text and colour kept, nothing laid out or drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_SpriteCharacter
    {
        public string name { get; set; }
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        public List<TMP_SpriteCharacter> spriteCharacterTable { get; set; } = new List<TMP_SpriteCharacter>();
    }
}
