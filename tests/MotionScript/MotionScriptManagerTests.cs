/*
 * Checks that MotionScriptManager fetches a motion's zip from a loopback Http server and unpacks
 * it into MotionsDirectory under the type name, without the archive's top folder. It also writes a
 * file named after the version. A second call then returns that same directory without another
 * request. The constructor resets the engine loop and loads the shipped config before each test.
 */
using System;
using System.IO;
using System.IO.Compression;
using LyricSpeaker.Core;
using LyricSpeaker.MotionScript;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.MotionScript
{
	public class MotionScriptManagerTests
	{
		public MotionScriptManagerTests()
		{
			EngineLoop.Reset();
			Config.Load(Path.Combine(Application.streamingAssetsPath, "config/mac.yaml"));
		}

		/// <summary>A zip with main.lua (and a module) one folder down, as script archives come.</summary>
		public static byte[] Zip()
		{
			var bytes = new MemoryStream();
			using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create))
			{
				foreach (var name in new[] { "pkg/main.lua", "pkg/lib/util.lua" })
					using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
						writer.Write("-- " + name);
			}
			return bytes.ToArray();
		}

		[Fact]
		public void DownloadsExtractsAndMarksTheScriptThenUsesTheCache()
		{
			// A random type name gives each run its own folder, which the finally block deletes.
			var motion = new MotionInfo { TypeName = "test-" + Guid.NewGuid().ToString("N"), Version = "v1" };
			try
			{
				using (var server = new Http(path => (200, Zip())))
				{
					motion.Uri = new Uri(server.Url + "m.zip");
					string dir = null;
					MotionScriptManager.GetMotionScriptDirectory(motion).Done(d => dir = d);
					// Osc.Until steps frames, for up to 3 real seconds, until the download's
					// callback has run.
					Osc.Until(() => dir != null);

					Assert.Equal(Path.Combine(MotionScriptManager.MotionsDirectory, motion.TypeName), dir);
					Assert.Equal(dir, motion.Directory);
					Assert.Equal("-- pkg/main.lua", File.ReadAllText(Path.Combine(dir, "main.lua")));
					Assert.True(File.Exists(Path.Combine(dir, "lib/util.lua")));
					Assert.True(File.Exists(Path.Combine(dir, "v1")));

					motion.Directory = null;
					string cached = null;
					// No frame is stepped before the asserts, so the cached directory must be
					// handed over at once.
					MotionScriptManager.GetMotionScriptDirectory(motion).Done(d => cached = d);
					Assert.Equal(dir, cached);
					Assert.Equal(dir, motion.Directory);
					// A single request recorded proves the second call used the cache.
					Assert.Single(server.Requests);
				}
			}
			finally
			{
				Directory.Delete(Path.Combine(MotionScriptManager.MotionsDirectory, motion.TypeName), true);
			}
		}
	}
}
