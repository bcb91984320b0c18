// Stand-in for TextMeshPro: text components keep their text and settings and lay out a character list (textInfo) from it; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();
        bool m_meshDirty = true;

        public virtual string text { get => m_text; set { if (m_text == value) return; m_text = value ?? ""; m_meshDirty = true; SetVerticesDirty(); } }
        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;
        /// <summary>Whether the text's rect is resized to the text; kept, as no text is measured here.</summary>
        public bool autoSizeTextContainer { get; set; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
        public TMP_SpriteAsset spriteAsset { get => m_spriteAsset; set => m_spriteAsset = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }

        [SerializeField] protected float m_fontSize = 36;

        /// <summary>The size of the laid-out text. No font is measured here: each character is taken as half the font size wide and each line as the font size high.</summary>
        public float renderedWidth { get { var lines = m_text.Split('\n'); float w = 0; foreach (var l in lines) w = Mathf.Max(w, l.Length); return w * m_fontSize * 0.5f; } }
        public float renderedHeight => m_text.Length == 0 ? 0 : m_text.Split('\n').Length * m_fontSize;

        /// <summary>The characters of the last laid-out text (see ForceMeshUpdate).</summary>
        public TMP_TextInfo textInfo { get { if (m_meshDirty) ForceMeshUpdate(); return m_textInfo; } }

        /// <summary>Lays the text out again: one character entry per character, a quad of four vertices for each visible one, in the text's colour.</summary>
        public void ForceMeshUpdate()
        {
            m_meshDirty = false;
            var chars = new List<TMP_CharacterInfo>();
            int vertex = 0;
            foreach (var c in m_text)
            {
                bool visible = !char.IsWhiteSpace(c) && chars.Count < m_maxVisibleCharacters;
                chars.Add(new TMP_CharacterInfo { character = c, isVisible = visible, vertexIndex = vertex, materialReferenceIndex = 0 });
                if (visible) vertex += 4;
            }
            var colors = new Color32[vertex];
            for (int i = 0; i < vertex; i++) colors[i] = color;
            m_textInfo.characterCount = chars.Count;
            m_textInfo.characterInfo = chars.ToArray();
            m_textInfo.meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } };
        }

        /// <summary>Pushes edited vertex data to the mesh; there is no mesh here, so the edits just stay in textInfo.</summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    [System.Flags]
    public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

    public class TMP_FontAsset : ScriptableObject { }

    public partial class TMP_SpriteAsset : ScriptableObject
    {
        public List<TMP_SpriteCharacter> spriteCharacterTable = new List<TMP_SpriteCharacter>();
    }

    public class TMP_SpriteCharacter
    {
        public string name;
        public uint glyphIndex;
    }
}

namespace TMPro
{
    public partial class TMP_SpriteAsset
    {
        public List<TMP_SpriteGlyph> spriteGlyphTable = new List<TMP_SpriteGlyph>();
    }

    public class TMP_SpriteGlyph
    {
        public Sprite sprite;
    }
}
