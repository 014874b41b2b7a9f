namespace LyricSpeaker.Text
{
    /// <summary>
    /// Character class that picks a CompositeFontOption. Default (0) is the fallback option and the
    /// type of an option nobody set; Other (symbols) is never given an option, so it falls back to
    /// Default.
    /// </summary>
    public enum CharType
    {
        Default,
        Alphabet,
        Number,
        Kana,
        Kanji,
        Other
    }
}
