using System;

namespace LyricSpeaker.Net
{
  /// <summary>
  /// A failed lyric search. Code is the HTTP status the lyric API answered (403 no rights, 404 no
  /// lyrics, ...) or one of the local codes below.
  /// </summary>
  public class LyricLoaderException : Exception
  {
    public const int Aborted = 591;
    public const int NoConnection = 592;
    public const int NoUsableAnswer = 593;

    public int Code { get; private set; }

    public LyricLoaderException(int code, string message, Exception inner = null) : base(message, inner)
    {
      Code = code;
    }
  }
}
