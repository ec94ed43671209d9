// Stand-in for TextMeshPro (namespace TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_Dropdown and their enums; text is kept, not drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 290,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 546,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196,
    }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex Tags = new Regex("<[^>]*>");
        static readonly Regex Slots = new Regex(@"\{(\d)(?::([^}]*))?\}");
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public float fontSizeMin = 18f, fontSizeMax = 72f;
        public bool enableAutoSizing;
        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public FontStyles fontStyle;
        public bool richText = true;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public float characterSpacing, lineSpacing;
        public int maxVisibleCharacters = 99999;
        public Vector4 margin;
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }

        public void SetText(string sourceText) => text = sourceText;
        public void SetText(StringBuilder sourceText) => text = sourceText.ToString();
        public void SetText(string sourceText, float arg0) => SetText(sourceText, arg0, 0f, 0f);
        public void SetText(string sourceText, float arg0, float arg1) => SetText(sourceText, arg0, arg1, 0f);
        /// <summary>Fills {0}..{2}; "{0:2}" gives two decimal places, other specifiers are .NET number formats.</summary>
        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            var args = new[] { arg0, arg1, arg2 };
            text = Slots.Replace(sourceText ?? "", m =>
            {
                int i = m.Groups[1].Value[0] - '0';
                if (i > 2) return m.Value;
                string f = m.Groups[2].Success ? m.Groups[2].Value : "";
                string fmt = f.Length == 0 ? "0" : int.TryParse(f, out int d) ? "F" + d : f;
                return args[i].ToString(fmt, CultureInfo.InvariantCulture);
            });
        }
        /// <summary>The text without rich-text tags.</summary>
        public string GetParsedText() => richText ? Tags.Replace(m_text, "") : m_text;
        /// <summary>
        /// This does nothing here. TextMeshPro regenerates the text mesh and layout on this call.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
        public int textLength => GetParsedText().Length;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
        public Renderer renderer => GetComponent<Renderer>();
    }

    public class TMP_Dropdown : DropdownBase
    {
        public TMP_Text captionText;
        protected override void SetCaption(string text) { if (captionText != null) captionText.text = text; }
    }
}
