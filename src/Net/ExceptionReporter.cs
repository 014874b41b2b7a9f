/*
 * Reports unhandled exceptions. Init hooks Unity's log callback; each new exception is logged and
 * a log upload is attempted. A temporary reporter object then posts the exception text and
 * resulting log ID as a multipart form to the configured webhook, and destroys itself. A static
 * flag allows only one report in flight at a time.
 */
using System.Collections;
using System.Collections.Generic;
using RSG;
using SimpleJSON;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Dev;
using LyricSpeaker.Settings;

namespace LyricSpeaker.Net
{
  /// <summary>
  /// Exception reporter.
  /// </summary>
  public class ExceptionReporter : MonoBehaviour
  {
    #region Logging helper

    private static readonly log4net.ILog log =
        log4net.LogManager.GetLogger(typeof(ExceptionReporter));

    #endregion

    #region Initialization

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public static void Init()
    {
      Application.logMessageReceived += OnLogMessageReceived;
    }

    static private string previousException;
    static private bool sending = false;

    static private void OnLogMessageReceived(
      string logString, string stackTrace, LogType type
    ){
      if (type != LogType.Exception) return;

      var message = logString + "\n" + stackTrace;
      // Only an exact repeat of the immediately preceding exception is dropped; an alternating
      // pair passes this check each time.
      if (message == previousException) return;
      previousException = message;

      log.Error(message);

      // Guard from raising again in the reporter process.
      if (sending) return;

      log.Debug("\n" + DebugUtil.DumpGameObjects());
      // Exceptions raised while a report is in flight are logged but not reported; the flag is
      // cleared only in the reporter's finally block.
      sending = true;

      LogSender.Send()
        .Catch(e => {
          // A failed upload still sends the report, with log ID -1, which the title shows as a
          // failed upload.
          StartReporter(message, -1);
        })
        .Done(id => {
          StartReporter(message, id);
        });
    }

    static private void StartReporter(string message, int logId)
    {
      var goReporter = new GameObject("ExceptionReporter");
      var reporter = goReporter.AddComponent<ExceptionReporter>();
      reporter.Message = message;
      reporter.LogID = logId;
    }

    #endregion

    #region Public properties

    public int LogID { get; set; }
    public string Message { get; set; }

    #endregion

    #region MonoBehaviour functions

    private IEnumerator Start()
    {
      try
      {
        var embeds = new JSONArray();
        var details = new JSONArray();

        // The payload is a single embed whose fields array stays empty; the full text goes as an
        // attached file.
        var mainEmbed = new JSONClass();
        mainEmbed["fields"] = details;
        embeds.Add(mainEmbed);

        var title = string.Format(
          "Exception - Log ID: {0}",
          LogID == -1 ? "NULL(Failed to upload log)" : LogID.ToString()
        );

        var content = new JSONClass();
        content["content"] = title;
        content["embeds"] = embeds;

        var data = new WWWForm();
        data.AddField("payload_json", content.ToString());
        data.AddBinaryData(
          "file",
          System.Text.Encoding.UTF8.GetBytes(Message),
          "message.txt"
        );

        var www = new WWW(WebhookSettings.ExceptionReportTarget, data);
        yield return www;
        www.Dispose();
      }
      finally
      {
        sending = false;
        Destroy(gameObject);
      }
    }

    private JSONClass NewField(string title, string value, bool isShort = true)
    {
      var o = new JSONClass();
      o["title"] = title;
      o["value"] = value;
      o["short"].AsBool = isShort;
      return o;
    }

    #endregion
  }
}
