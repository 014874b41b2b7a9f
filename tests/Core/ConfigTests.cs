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
			Assert.Equal("000000000000", Config.General.DeviceID);
			Assert.Equal(1556, Config.Proxy.OSCReceivePort);
			Assert.Equal("127.0.0.1", Config.Proxy.OSCSendHost);
			Assert.Equal(5000u, Config.Proxy.RequestTimeout);
			Assert.StartsWith("http://127.0.0.1", Config.API.EndpointURL);
			Assert.Contains("local/0000000", Config.General.UserAgent);
		}

		[Fact]
		public void UnknownLogLevelFallsBackToWarn()
		{
			var path = Path.GetTempFileName();
			File.WriteAllText(path, "general:\n  log_level: LOUD\nproxy:\n  use_cache: false\napi:\n  token: x\n");

			Config.Load(path);

			Assert.Equal(Level.Warn, Config.General.LogLevel);
			Assert.False(Config.Proxy.UseCache);
			Assert.Equal("127.0.0.1", Config.API.EndpointURL);
			Config.Load(Path.Combine(Application.streamingAssetsPath, "config/mac.yaml"));
		}
	}
}
