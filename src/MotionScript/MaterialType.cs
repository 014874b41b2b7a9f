namespace LyricSpeaker.MotionScript
{
    /// <summary>
    /// The material a script's ShapeMesh is drawn with (Lua global Materials).
    /// </summary>
    public enum MaterialType
    {
        Black,
        White,
        Invert,
        Mask,
        Texture,
        Debug
    }
}
