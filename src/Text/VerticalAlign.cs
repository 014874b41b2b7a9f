/*
 * Vertical alignment choices; Baseline is value zero, so an unset field defaults to it.
 */
namespace LyricSpeaker.Text
{
    public enum VerticalAlign
    {
        Baseline,
        Top,
        Middle,
        Bottom
    }
}
