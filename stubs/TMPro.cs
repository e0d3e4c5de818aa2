/*
 * Stand-in for TextMeshPro (TMPro), which cannot run here. A text keeps its string and style
 * settings; nothing is drawn, so its preferred size is a rough estimate from the font size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : Object
    {
    }

    public class TMP_StyleSheet : Object
    {
    }

    public class TMP_Style
    {
        public string name;
        public string styleOpeningDefinition;
    }

    public enum FontStyles
    {
        Normal
    }

    public enum TextOverflowModes
    {
        Overflow,
        Ellipsis,
        Truncate
    }

    public enum HorizontalAlignmentOptions
    {
        Left,
        Center,
        Right
    }

    public enum TextAlignmentOptions
    {
        Left,
        Center,
        Right
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public float characterSpacing;
        public TMP_StyleSheet styleSheet;
        public TMP_Style textStyle;
        public bool richText = true;
        public bool enableAutoSizing;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public HorizontalAlignmentOptions horizontalAlignment;
        public TextAlignmentOptions alignment;

        public float preferredWidth => text.Length * fontSize * 0.5f;
        public float preferredHeight => fontSize;

        public void ForceMeshUpdate()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
