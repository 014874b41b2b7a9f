/*
 * Holds the font settings for one CharType as plain mutable properties with defaults: the default
 * font name, scales of 1, a baseline of 0 and font ID 0. SDFFontLoader's single-name Load builds
 * one of these with only FontName set, so every other property keeps its default there.
 */
using log4net;
using LyricSpeaker.Core;
using UnityEngine;

namespace LyricSpeaker.Text
{
    public class CompositeFontOption
    {
        private CharType _charType;
        /// <summary>
        /// The default must name an existing font file, since SDFFont turns the name into a path.
        /// </summary>
        private string _fontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B;
        private float _baseScale = 1f;
        private float _baseLine = 0f;
        private float _verticalScale = 1f;
        private float _horizontalScale = 1f;
        private int _fontId = 0;

        public CharType CharType
        {
            get { return _charType; }
            set { _charType = value; }
        }
        public string FontName
        {
            get { return _fontName; }
            set { _fontName = value; }
        }
        public float BaseScale
        {
            get { return _baseScale; }
            set { _baseScale = value; }
        }
        public float BaseLine
        {
            get { return _baseLine; }
            set { _baseLine = value; }
        }
        public float VerticalScale
        {
            get { return _verticalScale; }
            set { _verticalScale = value; }
        }
        public float HorizontalScale
        {
            get { return _horizontalScale; }
            set { _horizontalScale = value; }
        }
        public int FontID
        {
            get { return _fontId; }
            set { _fontId = value; }
        }
    }
}
