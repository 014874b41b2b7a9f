/*
 * How finely a lyric element is split: a whole line, one word, or one character.
 */
namespace LyricSpeaker.Core
{
    public enum LyricElementType
    {
        Line,
        Word,
        Character
    }
}
