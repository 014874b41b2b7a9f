/*
 * Runs an external updater script and relays its progress to the main thread. CheckUpdate starts
 * the process with redirected output. Output lines and the exit event arrive on other threads and
 * are pushed into a locked queue, which Update drains each frame, parsing each line as JSON and
 * invoking OnStart, OnProgress, OnComplete or OnError. These callbacks are invoked without null
 * checks, so each must be assigned before the message that triggers it arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace LyricSpeaker.Net
{
  /// <summary>
  /// App updater.
  /// </summary>
  public class AppUpdater : MonoBehaviour
  {
    #region Events

    public Action OnStart;
    public Action<int, int> OnProgress;
    public Action<bool> OnComplete;
    public Action<string> OnError;

    #endregion

    #region Private members

    private bool _completed;
    private List<string> _messageQueue = new List<string>();
    private Process _process;

    #endregion

    #region Initialization

    /// <summary>
    /// Instances come only from Init, which attaches the component to a new GameObject.
    /// </summary>
    private AppUpdater() {}

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public static AppUpdater Init()
    {
      var goAppUpdater = new GameObject("AppUpdater");
      return goAppUpdater.AddComponent<AppUpdater>();
    }

    /// <summary>
    /// Check and update Lyric Speaker 9
    /// </summary>
    /// <param name="deviceID">Device ID.</param>
    public void CheckUpdate(string deviceID)
    {
      var cmd = _process = new Process();
      cmd.StartInfo = new ProcessStartInfo();
      cmd.StartInfo.FileName = "/usr/bin/python";
      // The device ID is wrapped in quotes with backslashes and quotes escaped, so an ID
      // containing spaces or quotes stays one argument; null becomes an empty argument.
      cmd.StartInfo.Arguments = String.Format(
        "\"{0}/updater.py\" \"{1}\"",
        Application.streamingAssetsPath,
        (deviceID ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"")
      );
      cmd.StartInfo.UseShellExecute = false;
      cmd.StartInfo.RedirectStandardOutput = true;
      // Without this, Exited would never be raised.
      cmd.EnableRaisingEvents = true;

      cmd.OutputDataReceived += OnDataReceived;
      cmd.Exited += OnExited;

      cmd.Start();
      cmd.BeginOutputReadLine();
    }

    public void Cleanup()
    {
      Destroy(gameObject);
    }

    private void OnDataReceived(object sender, DataReceivedEventArgs args)
    {
      lock (_messageQueue) {
        // A null line marks the end of the output stream and is ignored, as are blank lines.
        if (args.Data == null) return;

        var message = args.Data.Trim();

        if (!String.IsNullOrEmpty(message))
        {
          _messageQueue.Add(message);
        }
      }
    }

    /// <summary>
    /// This fires on every exit, including a normal one, so the queued error is reported only when
    /// no complete message came first.
    /// </summary>
    private void OnExited(object sender, EventArgs e)
    {
      lock (_messageQueue) {
        // Process unexpectedly crashed.
        _messageQueue.Add(
          "{\"status\":\"error\", \"message\":\"Process exits before receiving complete\"}"
        );
      }
    }

    #endregion

    #region MonoBehaviour functions

    /// <summary>
    /// Update this instance.
    /// </summary>
    private void Update()
    {
      lock (_messageQueue) {
        while (_messageQueue.Count > 0)
        {
          var text = _messageQueue[0];
          _messageQueue.RemoveAt(0);

          var root = SimpleJSON.JSON.Parse(text);
          var status = (string)root["status"];

          if (status == null)
          {
            // Skip an illegal message.
          }
          else switch (status)
          {
            case "start":
              OnStart();
            break;

            case "progress":
              OnProgress(root["current"].AsInt, root["total"].AsInt);
            break;

            case "complete":
              // The first complete or error wins: _completed drops any later terminal message,
              // such as the exit error after a successful run. A message of "Reboot required"
              // passes true.
              if (!_completed)
              {
                OnComplete(root["message"].Value == "Reboot required");
                _completed = true;
              }
            break;

            case "error":
              if (!_completed)
              {
                OnError((string)root["message"]);
                _completed = true;
              }
            break;
          }
        }
      }
    }

    private void OnDestroy()
    {
      // The updater may still be running; the queue is kept, since a callback under way locks it.
      if (_process != null)
      {
        _process.OutputDataReceived -= OnDataReceived;
        _process.Exited -= OnExited;
        _process.Dispose();
      }
      lock (_messageQueue) _messageQueue.Clear();
    }

    #endregion
  }
}
