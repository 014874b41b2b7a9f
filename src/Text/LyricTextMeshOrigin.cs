namespace LyricSpeaker.Text
{
    /// <summary>
    /// The point of a text's bounds that sits at its transform's origin.
    /// </summary>
    public enum LyricTextMeshOrigin
    {
        TopLeft,
        TopRight,
        Center,
        Bottom
    }
}
