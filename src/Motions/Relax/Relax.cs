namespace LyricSpeaker.Motions.Relax
{
    /// <summary>
    /// RELAX MODE for character-synced lyrics: the sequencer's word events bring in the words.
    /// </summary>
    public class Relax : RelaxBase
    {
    }
}
