using System;

namespace LyricSpeaker.Settings
{
  /// <summary>
  /// Where reports are posted. The addresses belong to the deployment, not to the source: they
  /// come from the environment (LS_EXCEPTION_REPORT_TARGET, LS_LOG_UPLOAD_TARGET) and are empty
  /// when unset.
  /// </summary>
  public static class WebhookSettings
  {
    /// <summary>
    /// Takes a multipart post with payload_json and file (ExceptionReporter).
    /// </summary>
    public static string ExceptionReportTarget
    {
      get { return Setting("LS_EXCEPTION_REPORT_TARGET"); }
    }

    /// <summary>
    /// Takes the zipped log files and answers with the log ID (LogSender).
    /// </summary>
    public static string LogUploadTarget
    {
      get { return Setting("LS_LOG_UPLOAD_TARGET"); }
    }

    private static string Setting(string name)
    {
      return Environment.GetEnvironmentVariable(name) ?? string.Empty;
    }
  }
}
