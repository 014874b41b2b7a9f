// Stand-in for the Unity engine: Application (paths, player settings, quit, log event).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		static string s_dataPath;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			var handler = logMessageReceived;
			if (handler == null)
				return;
			try
			{
				handler(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Exception in a log callback: " + e);
			}
		}

		public static int targetFrameRate { get; set; } = -1;
		public static string productName => "LyricSpeaker";
		public static string unityVersion => "5.4.0f3";
		public static RuntimePlatform platform => RuntimePlatform.OSXPlayer;

		/// <summary>&lt;repo&gt;/Assets, &lt;repo&gt; being the first directory up from the app's base directory that has an Assets folder (else the current directory).</summary>
		public static string dataPath
		{
			get
			{
				if (s_dataPath == null)
				{
					string root = Directory.GetCurrentDirectory();
					for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
					{
						if (Directory.Exists(Path.Combine(d.FullName, "Assets")))
						{
							root = d.FullName;
							break;
						}
					}
					s_dataPath = Path.Combine(root, "Assets");
				}
				return s_dataPath;
			}
		}

		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

		public static string persistentDataPath
		{
			get
			{
				var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), productName);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Runs OnApplicationQuit on the live scripts once and sets EngineLoop.QuitRequested; the player ends the loop.</summary>
		public static void Quit() => EngineLoop.Quit();
	}
}
