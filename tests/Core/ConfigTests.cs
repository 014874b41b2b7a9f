/*
 * Checks the log level that Config.Load reads from the shipped mac.yaml and from a temporary file
 * naming an unknown level.
 */
using System.IO;
using log4net.Core;
using LyricSpeaker.Core;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Core
{
	public class ConfigTests
	{
		[Fact]
		public void LoadsTheShippedConfigWithItsLogLevel()
		{
			Config.Load(Path.Combine(Application.streamingAssetsPath, "config/mac.yaml"));

			Assert.Equal(Level.Debug, Config.General.LogLevel);
		}

		[Fact]
		public void UnknownLogLevelFallsBackToWarn()
		{
			var path = Path.GetTempFileName();
			File.WriteAllText(path, "general:\n  log_level: LOUD\n");

			Config.Load(path);

			Assert.Equal(Level.Warn, Config.General.LogLevel);
			// Config keeps whatever was loaded last, so the shipped file is loaded again for later
			// tests.
			Config.Load(Path.Combine(Application.streamingAssetsPath, "config/mac.yaml"));
		}
	}
}
