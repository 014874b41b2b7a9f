// Stand-in for the Unity engine: Debug (logs to stdout/stderr and raises Application.logMessageReceived).
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, message);

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine(exception.ToString());
			EngineLoop.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			(type == LogType.Log ? Console.Out : Console.Error).WriteLine(text);
			// The stack text comes from System.Diagnostics.StackTrace, so its format differs from
			// Unity's.
			EngineLoop.Log(text, new StackTrace(2, false).ToString(), type);
		}
	}
}
