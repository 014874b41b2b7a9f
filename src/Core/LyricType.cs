namespace LyricSpeaker.Core
{
    /// <summary>
    /// The timing detail of lyric data, from the data's lyrics.type value.
    /// </summary>
    public enum LyricType
    {
        Text = 1,
        LineSync = 2,
        CharacterSync = 3
    }
}
