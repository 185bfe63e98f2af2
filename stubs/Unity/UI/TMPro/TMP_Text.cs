// Stand-in for the Unity engine: TextMeshPro text (text, size, style; colour comes from Graphic).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Text, size and style are only stored.
    /// </summary>
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        /// <summary>
        /// In TextMesh Pro SmallCaps is 32.
        /// </summary>
        SmallCaps = 2,
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField]
        private string _text = "";

        [SerializeField]
        private float _fontSize = 36.0f;

        [SerializeField]
        private FontStyles _fontStyle = FontStyles.Normal;

        public string text
        {
            get => _text;
            set => _text = value ?? "";
        }

        public float fontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        public FontStyles fontStyle
        {
            get => _fontStyle;
            set => _fontStyle = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
