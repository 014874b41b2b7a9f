/*
 * Adds a log4net file appender in a fresh temp directory beside a hand-written ".1" backup. It
 * checks that LogSender.Send uploads both files as one zip to a loopback Http server and resolves
 * with the answered number. Dispose undoes the appender, the environment variable and the
 * directory.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using LyricSpeaker.Core;
using LyricSpeaker.Net;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Net
{
	/// <summary>
	/// The log file of a file appender (as MainController.InitLog4Net adds one) and a rolled backup of
	/// it, uploaded to a loopback server named by LS_LOG_UPLOAD_TARGET.
	/// </summary>
	public class LogSenderTests : IDisposable
	{
		readonly string _dir = Directory.CreateTempSubdirectory("ls-logs-").FullName;
		readonly FileAppender _appender = new FileAppender();
		readonly Hierarchy _logs = (Hierarchy)LogManager.GetRepository(typeof(LogSender).Assembly);

		public LogSenderTests()
		{
			EngineLoop.Reset();
			Config.Load(Path.Combine(Application.streamingAssetsPath, "config/mac.yaml"));
			File.WriteAllText(Path.Combine(_dir, "LS-Unity-Test.log.1"), "an older line");
			_appender.File = Path.Combine(_dir, "LS-Unity-Test.log");
			_appender.Layout = new PatternLayout("%message%newline");
			// Applies the file and layout set above, so it must come after them.
			_appender.ActivateOptions();
			_logs.Root.AddAppender(_appender);
			_logs.Configured = true;
		}

		public void Dispose()
		{
			_logs.Root.RemoveAppender(_appender);
			_appender.Close();
			Environment.SetEnvironmentVariable("LS_LOG_UPLOAD_TARGET", null);
			Directory.Delete(_dir, true);
		}

		object Send(string url)
		{
			Environment.SetEnvironmentVariable("LS_LOG_UPLOAD_TARGET", url);
			object result = null;
			// Each callback stores its argument, and Osc.Until waits for one to run, so Send
			// returns the id or the exception.
			LogSender.Send().Done(id => result = id, e => result = e);
			Osc.Until(() => result != null);
			return result;
		}

		[Fact]
		public void PostsTheZippedLogFilesAndResolvesWithTheAnsweredNumber()
		{
			// Both paths answer 200; only the body differs, a number on "/logs" and "busy"
			// elsewhere.
			using (var server = new Http(path => (200, Encoding.UTF8.GetBytes(path == "/logs" ? "42\n" : "busy"))))
			{
				LogManager.GetLogger(typeof(LogSenderTests)).Info("the current line");
				Assert.Equal(42, Send(server.Url + "logs"));
				using (var zip = new ZipArchive(new MemoryStream(server.Bodies[0])))
				{
					// Ordinal order puts the current file before its ".1" backup.
					Assert.Equal(new[] { "LS-Unity-Test.log", "LS-Unity-Test.log.1" }, zip.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
					Assert.Contains("the current line", new StreamReader(zip.GetEntry("LS-Unity-Test.log").Open()).ReadToEnd());
					Assert.Equal("an older line", new StreamReader(zip.GetEntry("LS-Unity-Test.log.1").Open()).ReadToEnd());
				}

				Assert.IsType<Exception>(Send(server.Url + "busy"));
			}
		}
	}
}
