/*
 * Exposes ascender, descender and line height of the SDFFontSubsetAtlas in _atlas as read-only
 * properties, reading the atlas on every access.
 */
using LyricSpeaker.Text;

namespace LyricSpeaker.MotionScript
{
    public class FontFacade
    {
        public SDFFontSubsetAtlas _atlas;
        public FontFacade()
        {
        }
        public float ascender {
            get {
                return _atlas.Ascender;
            }
        }
        public float descender {
            get {
                return _atlas.Descender;
            }
        }
        public float line_height {
            get {
                return _atlas.LineHeight;
            }
        }
    }
}
