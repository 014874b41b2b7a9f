using System;
using BestHTTP;
using log4net;
using LyricSpeaker.Core;
using LyricSpeaker.MotionScript;

namespace LyricSpeaker.Net
{
  /// <summary>
  /// Searches the lyric API for a track and hands over its lyric data with a motion ready to start:
  /// a built-in type, or a script whose directory MotionScriptManager has fetched. Events fire on
  /// the main thread, once, and never after Cancel.
  /// </summary>
  public class LyricLoader
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(LyricLoader));

    /// <summary>
    /// When set, replaces the motion of every search answered afterwards.
    /// </summary>
    public static MotionInfo MotionScriptOverride { get; set; }

    public event Action<LyricData> OnComplete;
    public event Action<Exception> OnError;

    private HTTPRequest _request;
    private bool _cancelled;

    /// <summary>
    /// Posts the query's fields to Config.API.EndpointURL; the answer is MessagePack {result: lyric data}.
    /// </summary>
    public void Search(LyricSearchQuery query)
    {
      log.InfoFormat("Search lyric: {0}", query);
      _request = new HTTPRequest(new Uri(Config.API.EndpointURL), HTTPMethods.Post, OnResponse);
      _request.SetHeader("User-Agent", Config.General.UserAgent);
      _request.AddField("artist", query.artist);
      _request.AddField("album", query.album);
      _request.AddField("title", query.title);
      _request.AddField("duration", query.duration.ToString());
      _request.AddField("source_type", query.sourceType.ToString());
      _request.AddField("client_id", query.clientId);
      _request.AddField("device_id", Config.General.DeviceID);
      _request.AddField("country", Config.General.Country);
      _request.AddField("token", Config.API.Token);
      _request.Send();
    }

    public void Cancel()
    {
      _cancelled = true;
      if (_request != null) _request.Abort();
    }

    private void OnResponse(HTTPRequest req, HTTPResponse res)
    {
      _request = null;
      switch (req.State)
      {
        case HTTPRequestStates.Finished:
          break;
        case HTTPRequestStates.Aborted:
          Fail(new LyricLoaderException(LyricLoaderException.Aborted, "Request aborted"));
          return;
        case HTTPRequestStates.TimedOut:
          Fail(new LyricLoaderException(LyricLoaderException.NoUsableAnswer, "Request timed out"));
          return;
        default:
          Fail(new LyricLoaderException(LyricLoaderException.NoConnection, "Failed to connect: " + req.State, req.Exception));
          return;
      }
      if (!res.IsSuccess)
      {
        Fail(new LyricLoaderException(res.StatusCode, res.Message));
        return;
      }

      LyricData data;
      try
      {
        data = LyricData.FromMessagePackObject(MsgPack.Unpacking.UnpackObject(res.Data).Value.AsDictionary()["result"].AsDictionary());
      }
      catch (Exception e)
      {
        Fail(new LyricLoaderException(LyricLoaderException.NoUsableAnswer, "Unusable answer: " + e.Message, e));
        return;
      }

      // The override's values go into the data's own MotionInfo (LyricData sets Motion itself):
      // MainController may rename that type, and the shared override must stay as it is.
      var motion = MotionScriptOverride;
      if (motion != null && data.Motion != null)
      {
        data.Motion.TypeName = motion.TypeName;
        data.Motion.Uri = motion.Uri;
        data.Motion.Version = motion.Version;
      }

      if (data.Motion == null || MotionScriptManager.IsBuiltIn(data.Motion.TypeName))
      {
        Complete(data);
        return;
      }
      // Without a script directory MainController starts the visualizer, so a failed download
      // still completes.
      try
      {
        MotionScriptManager.GetMotionScriptDirectory(data.Motion).Done(
          directory => Complete(data),
          e => { log.Error("Motion script load failed", e); Complete(data); });
      }
      catch (Exception e)
      {
        log.Error("Motion script load failed", e);
        Complete(data);
      }
    }

    private void Complete(LyricData data)
    {
      if (!_cancelled && OnComplete != null) OnComplete(data);
    }

    private void Fail(Exception e)
    {
      if (!_cancelled && OnError != null) OnError(e);
    }
  }
}
