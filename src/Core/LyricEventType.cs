namespace LyricSpeaker.Core
{
    /// <summary>
    /// Sequencer event kinds; beat-list events at equal times sort in this order.
    /// </summary>
    public enum LyricEventType
    {
        SegmentStart,
        LineStart,
        WordStart,
        CharacterStart,
        CharacterEnd,
        WordEnd,
        LineEnd,
        SegmentEnd,
        Beat
    }
}
