/*
 * Horizontal alignment choices; Left is value zero, so an unset field defaults to it.
 */
namespace LyricSpeaker.Text
{
    public enum HorizontalAlign
    {
        Left,
        Center,
        Right
    }
}
