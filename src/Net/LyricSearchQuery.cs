using LyricSpeaker.Connectors;

namespace LyricSpeaker.Net
{
  /// <summary>
  /// The track to search lyrics for; duration is in milliseconds.
  /// </summary>
  public class LyricSearchQuery
  {
    public string artist = string.Empty;
    public string album = string.Empty;
    public string title = string.Empty;
    public int duration;
    public SourceType sourceType;
    public string clientId;

    public override string ToString()
    {
      return string.Format("{0} / {1} / {2} ({3} ms, {4}, {5})", artist, album, title, duration, sourceType, clientId);
    }
  }
}
