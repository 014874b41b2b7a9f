using System;
using System.IO;
using System.IO.Compression;
using BestHTTP;
using log4net.Appender;
using LyricSpeaker.Core;
using LyricSpeaker.Settings;
using RSG;

namespace LyricSpeaker.Net
{
  /// <summary>
  /// Uploads the log files: every file log4net writes to, with its rolled backups, in one zip.
  /// </summary>
  public static class LogSender
  {
    #region Logging helper

    private static readonly log4net.ILog log =
        log4net.LogManager.GetLogger(typeof(LogSender));

    #endregion

    #region Public methods

    /// <summary>
    /// Posts the zip to WebhookSettings.LogUploadTarget. Resolves with the log ID, the number the
    /// server answers; rejects when no target is set, the request fails or the answer is no number.
    /// </summary>
    public static IPromise<int> Send()
    {
      var promise = new Promise<int>();
      try
      {
        var request = new HTTPRequest(new Uri(WebhookSettings.LogUploadTarget), HTTPMethods.Post, (req, res) => {
          int id;
          if (req.State == HTTPRequestStates.Finished && res.IsSuccess && int.TryParse(res.DataAsText.Trim(), out id))
          {
            log.InfoFormat("Log files sent. Log ID: {0}", id);
            promise.Resolve(id);
          }
          else
          {
            promise.Reject(new Exception(string.Format("Log upload failed: {0} {1}", req.State, res == null ? "" : res.StatusCode + " " + res.Message)));
          }
        });
        request.SetHeader("Content-Type", "application/zip");
        request.SetHeader("User-Agent", Config.General.UserAgent);
        request.RawData = ZipLogFiles();
        request.Send();
      }
      catch (Exception e)
      {
        log.Warn("Log upload failed", e);
        promise.Reject(e);
      }
      return promise;
    }

    #endregion

    #region Private methods

    private static byte[] ZipLogFiles()
    {
      var zip = new MemoryStream();
      using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
      {
        foreach (var appender in log4net.LogManager.GetRepository().GetAppenders())
        {
          var fileAppender = appender as FileAppender;
          if (fileAppender == null) continue;
          // The log4net file stays open for writing, so it is read with write sharing.
          foreach (var path in Directory.GetFiles(Path.GetDirectoryName(fileAppender.File), Path.GetFileName(fileAppender.File) + "*"))
          {
            using (var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var entry = archive.CreateEntry(Path.GetFileName(path)).Open())
            {
              source.CopyTo(entry);
            }
          }
        }
      }
      return zip.ToArray();
    }

    #endregion
  }
}
