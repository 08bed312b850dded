// Stand-in for TextMeshPro (TMPro), written for the .NET build: text components keep their values, and textInfo counts the
// characters of the text left once its rich-text tags are parsed away (a <sprite> counts as one character, as in TMP).
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, MidlineRight = 4100
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;

        static TMP_FontAsset defaultAsset;
        // The font a new text gets, as TMP takes it from its settings.
        internal static TMP_FontAsset Default
        {
            get
            {
                // TMP reads the default font from TMP_Settings, while here an empty asset is made
                // once and named like TMP's default.
                if (!defaultAsset) { defaultAsset = CreateInstance<TMP_FontAsset>(); defaultAsset.isAsset = true; defaultAsset.name = "LiberationSans SDF"; defaultAsset.material.name = "LiberationSans SDF Material"; }
                return defaultAsset;
            }
        }

        // A font asset always carries its atlas material.
        void OnEnable() { if (!material) material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = name + " Material" }; }
    }

    public class TMP_TextInfo
    {
        /// <summary>
        /// Only the character count is kept, while TMP's text info also holds per-character, word
        /// and line data.
        /// </summary>
        public int characterCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;

        public virtual string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font
        {
            get => m_fontAsset ? m_fontAsset : m_fontAsset = TMP_FontAsset.Default;
            set { if (m_fontAsset == value) return; m_fontAsset = value; if (value) m_sharedMaterial = value.material; }
        }
        public virtual Material fontSharedMaterial { get => m_sharedMaterial ? m_sharedMaterial : m_sharedMaterial = font.material; set => m_sharedMaterial = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public bool enableWordWrapping { get => m_enableWordWrapping; set => m_enableWordWrapping = value; }
        public float lineSpacing { get => m_lineSpacing; set => m_lineSpacing = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        /// <summary>
        /// A new object is built and the text parsed on every read, while TMP returns one info
        /// object filled when the mesh is generated.
        /// </summary>
        public TMP_TextInfo textInfo => new TMP_TextInfo { characterCount = GetParsedText().Length };

        static readonly HashSet<string> tags = new HashSet<string> {
            "a", "align", "allcaps", "alpha", "b", "br", "color", "cspace", "font", "font-weight", "gradient", "i", "indent", "line-height",
            "line-indent", "link", "lowercase", "margin", "margin-left", "margin-right", "mark", "material", "mspace", "nobr", "noparse",
            "page", "pos", "rotate", "s", "size", "smallcaps", "space", "sprite", "strikethrough", "style", "sub", "sup", "u", "underline",
            "uppercase", "voffset", "width" };
        static readonly Regex tagPattern = new Regex(@"\G<(/?)(#[0-9a-fA-F]{3,8}|[a-zA-Z-]+)(?:[=\s][^<>]*)?>");

        // The text as it is shown: known rich-text tags removed, <br> a line break, a sprite one character, <noparse> content kept as written.
        public string GetParsedText()
        {
            var s = m_text ?? "";
            var sb = new StringBuilder(s.Length);
            bool noparse = false;
            for (int i = 0; i < s.Length;)
            {
                var m = s[i] == '<' ? tagPattern.Match(s, i) : null;
                string name = m != null && m.Success ? m.Groups[2].Value.ToLowerInvariant() : null;
                bool closing = m != null && m.Groups[1].Value == "/";
                if (name == null || noparse && !(closing && name == "noparse") || !tags.Contains(name) && !(name[0] == '#' && !closing)) { sb.Append(s[i++]); continue; }
                if (name == "noparse") noparse = !closing;
                else if (!closing && name == "sprite") sb.Append('\u25A1');
                else if (name == "br") sb.Append('\n');
                i += m.Length;
            }
            return sb.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
        public void UpdateFontAsset() { if (!m_sharedMaterial) m_sharedMaterial = font.material; }
    }
}
