using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using System.Threading;
using UnityEngine;
using UnityOSC;
using Xunit;

namespace LyricSpeaker.Tests
{
	/// <summary>
	/// Runs the program as its users do (the player stand-in as a child process) and acts as rekordbox
	/// over loopback: heartbeats each second, messages to the program's port, replies gathered. It runs
	/// from a copy of the build and the assets whose config differs from the shipped one only in
	/// osc_send_port (a free port), so it collides with no other running player, and keeps its log
	/// (Logs/LS-Unity-Test.log) there.
	/// </summary>
	public sealed class Player : IDisposable
	{
		readonly string _root = Directory.CreateTempSubdirectory("ls-player-").FullName;
		readonly int _port = Osc.FreePort();
		readonly OSCServer _server;
		readonly Process _process;
		readonly System.Threading.Timer _heartbeat;
		int _dumps, _files;

		public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();

		/// <summary>The first lines of the exceptions the program logged (Debug.LogException writes them to stderr).</summary>
		public ConcurrentQueue<string> Exceptions { get; } = new ConcurrentQueue<string>();

		public Player()
		{
			string repo = Path.GetDirectoryName(Application.dataPath);
			Copy(AppContext.BaseDirectory, Path.Combine(_root, "bin"), false);
			Copy(Path.Combine(repo, "Assets"), Path.Combine(_root, "Assets"), true);
			Copy(Path.Combine(repo, "LS-Fonts"), Path.Combine(_root, "LS-Fonts"), true);
			int listen = Osc.FreePort();
			string config = Path.Combine(_root, "Assets/StreamingAssets/config/mac.yaml");
			File.WriteAllText(config, File.ReadAllText(config).Replace("osc_send_port: 1557", "osc_send_port: " + listen));
			_server = new OSCServer(listen);
			_server.PacketReceivedEvent += (s, p) => Received.Enqueue(p.Address);
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (var arg in new[] { Path.Combine(_root, "bin/UnityPlayer.dll"), _port.ToString(), "Test", "10" })
				start.ArgumentList.Add(arg);
			_process = Process.Start(start);
			_process.OutputDataReceived += (s, e) => { };
			_process.BeginOutputReadLine();
			// Read on a thread of its own, not the thread pool, so an exception is in as soon as a later log line is.
			new Thread(() =>
			{
				string line;
				while ((line = _process.StandardError.ReadLine()) != null)
					if (System.Text.RegularExpressions.Regex.IsMatch(line, @"^[\w.]+Exception: "))
						Exceptions.Enqueue(line);
			}) { IsBackground = true }.Start();
			_heartbeat = new System.Threading.Timer(_ => Send("/rb/heartbeat"), null, 0, 1000);
		}

		public string Log
		{
			get
			{
				string path = Path.Combine(_root, "Logs/LS-Unity-Test.log");
				if (!File.Exists(path))
					return "";
				using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					return reader.ReadToEnd();
			}
		}

		public void Send(string address, params object[] args) => Osc.Send(_port, address, args);

		/// <summary>Writes a data file as rekordbox does: { "result": lyric data } as MessagePack, Blowfish encrypted.</summary>
		public string DataFile(Dictionary<string, object> result)
		{
			var cipher = new PaddedBufferedBlockCipher(new EcbBlockCipher(new BlowfishEngine()), new Pkcs7Padding());
			cipher.Init(true, new KeyParameter(Encoding.UTF8.GetBytes("BLOWFISH_KEY_PLACEHOLDER")));
			string path = Path.Combine(_root, "data" + _files++);
			File.WriteAllBytes(path, cipher.DoFinal(Lyrics.Pack(new Dictionary<string, object> { { "result", result } })));
			return path;
		}

		public void Press(string key)
		{
			_process.StandardInput.WriteLine(key);
			_process.StandardInput.Flush();
		}

		/// <summary>Presses D and returns the object tree the program writes to its log.</summary>
		public string Dump()
		{
			Press("D");
			string[] parts = null;
			Until(() => (parts = Log.Split("MainController - \n")).Length > _dumps + 1);
			_dumps = parts.Length - 1;
			return parts[_dumps].Split("\n[")[0];
		}

		/// <summary>Waits (in real time) until done holds; fails after 20 s.</summary>
		public void Until(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.False(_process.HasExited, "the program ended");
				Assert.True(watch.ElapsedMilliseconds < 20000, "timed out waiting for the program");
				Thread.Sleep(50);
			}
		}

		/// <summary>Waits up to 20 s for the program to end; true when it has.</summary>
		public bool Ended() => _process.WaitForExit(20000);

		public void Dispose()
		{
			_heartbeat.Dispose();
			if (!_process.HasExited)
				_process.Kill();
			_process.WaitForExit();
			_server.Close();
			Directory.Delete(_root, true);
		}

		static void Copy(string from, string to, bool recursive)
		{
			Directory.CreateDirectory(to);
			foreach (var file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			if (recursive)
				foreach (var dir in Directory.GetDirectories(from))
					Copy(dir, Path.Combine(to, Path.GetFileName(dir)), true);
		}
	}
}
