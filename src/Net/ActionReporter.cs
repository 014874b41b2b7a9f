using System;
using LyricSpeaker.Connectors;
using LyricSpeaker.Core;
using LyricSpeaker.Net;
using RSG;
using SimpleJSON;
using UnityEngine;

namespace LyricSpeaker.Net
{
  /// <summary>
  /// Action reporter for administrator.
  /// </summary>
  public static class ActionReporter
  {
    /// <summary>
    /// Inside this class, Action names this enum, not System.Action.
    /// </summary>
    public enum Action
    {
      /// <summary>
      /// Values run from 1 to 5 and 0 is unused. Inserting a member shifts every value after it.
      /// </summary>
      Start = 1,
      Pause,
      Unpause,
      Seek,
      Complete,
    }

    /// <summary>
    /// Log the play control action.
    /// </summary>
    /// <param name="action">Performed action.</param>
    /// <param name="query">Search query.</param>
    public static void LogPlayControl(Action action, LyricSearchQuery query)
    {
    }

    /// <summary>
    /// Log the lyric search result.
    /// </summary>
    /// <param name="success">Success or miss.</param>
    /// <param name="code">Error code.</param>
    public static void LogSearchResult(bool success, int code = 0)
    {
    }

    /// <summary>
    /// Log loading time.
    /// </summary>
    /// <param name="category">Category.</param>
    /// <param name="name">Name.</param>
    /// <param name="timeInSeconds">Time in seconds.</param>
    public static void LogLoadingTime(
      string category, string name, float timeInSeconds
    ){
      // Do nothing.
    }

    /// <summary>
    /// Log Lyric Speaker 9 upgrade state.
    /// </summary>
    /// <param name="info">Upgrade info.</param>
    public static void LogLS9UpgradeState(UpgradeInfo info)
    {
      // Do nothing.
    }

    /// <summary>
    /// Log LIVA upgrade state.
    /// </summary>
    /// <param name="success">Success or failure.</param>
    /// <param name="timeInSeconds">Time in seconds.</param>
    public static void LogLIVAUpgradeState(bool success, float timeInSeconds)
    {
      // Do nothing.
    }
  }
}
