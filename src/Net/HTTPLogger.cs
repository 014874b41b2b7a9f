/*
 * Adapts BestHTTP's logger interface to log4net. Each call's division and message are formatted
 * into one string, and the verbose, info, warning, error and exception levels map to the matching
 * log4net calls.
 */
using System;
using BestHTTP.Logger;

namespace LyricSpeaker.Net
{
  /// <summary>
  /// HTTP logger of BestHTTP.
  /// </summary>
  public class HTTPLogger : BestHTTP.Logger.ILogger
  {
    #region Constructor

    public HTTPLogger()
    {
      // Every level uses the same pattern, with the division in brackets before the message.
      FormatVerbose = "[{0}]: {1}";
      FormatInfo = "[{0}]: {1}";
      FormatWarn = "[{0}]: {1}";
      FormatErr = "[{0}]: {1}";
      FormatEx = "[{0}]: {1}";
    }

    #endregion

    #region Logging helper

    private static readonly log4net.ILog log =
        log4net.LogManager.GetLogger(typeof(HTTPLogger));

    #endregion

    #region BestHTTP.Logger.ILogger implementation

    /// <summary>
    /// Stored for the interface only; the methods below forward every call without consulting it.
    /// </summary>
    public Loglevels Level { get; set; }
    public string FormatVerbose { get; set; }
    public string FormatInfo { get; set; }
    public string FormatWarn { get; set; }
    public string FormatErr { get; set; }
    public string FormatEx { get; set; }

    public void Verbose(string division, string verb)
    {
      log.DebugFormat(FormatVerbose, division, verb);
    }

    public void Information(string division, string info)
    {
      log.InfoFormat(FormatInfo, division, info);
    }

    public void Warning(string division, string warn)
    {
      log.WarnFormat(FormatWarn, division, warn);
    }

    public void Error(string division, string err)
    {
      log.ErrorFormat(FormatErr, division, err);
    }

    public void Exception(string division, string msg, Exception ex)
    {
      // The exception goes as log4net's separate argument, so it stays attached to the entry
      // instead of being flattened into the text.
      log.Error(string.Format(FormatEx, division, msg), ex);
    }

    #endregion
  }
}
