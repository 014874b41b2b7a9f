namespace LyricSpeaker.Motions.Waiting
{
  /// <summary>
  /// How the waiting icosahedron is drawn. Hidden is the default (0): the layer starts hidden.
  /// </summary>
  public enum DrawingStyle
  {
    Hidden = 0,
    Stroke,
    Fill
  }
}
