// Stand-in for the DJ host's part (rekordbox) of the OSC protocol, as a console program. It sends /rb/heartbeat
// every second to the program's port and turns stdin commands into OSC messages:
//   start <motion type> <lyric.json|-> <duration ms>   (the JSON's map becomes the data file's "result",
//                                                      MessagePack, Blowfish ECB/PKCS7, in a temp file; "-" sends no file)
//   time <ms> | stop | fps <n> | bpm <n> | timescale <f> | screensize <w> <h> | quit
// It prints every message the program sends back. Usage: Rekordbox [programPort=1556] [listenPort=1557]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using MessagePack;
using MessagePack.Resolvers;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using UnityOSC;

static class Program
{
	const string BlowfishKey = "BLOWFISH_KEY_PLACEHOLDER";

	static int Main(string[] args)
	{
		int programPort = args.Length > 0 ? int.Parse(args[0]) : 1556;
		int listenPort = args.Length > 1 ? int.Parse(args[1]) : 1557;
		var client = new OSCClient(IPAddress.Loopback, programPort);
		var server = new OSCServer(listenPort);
		server.PacketReceivedEvent += (sender, packet) =>
		{
			if (packet.IsBundle())
				foreach (OSCMessage m in packet.Data)
					Console.WriteLine("< " + m);
			else
				Console.WriteLine("< " + packet);
		};
		Console.WriteLine("Sending to 127.0.0.1:{0}, listening on {1}", programPort, listenPort);

		var running = true;
		var heartbeat = new Thread(() =>
		{
			while (Volatile.Read(ref running))
			{
				Send(client, new OSCMessage("/rb/heartbeat"));
				Thread.Sleep(1000);
			}
		}) { IsBackground = true };
		heartbeat.Start();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			if (words[0] == "quit")
				break;
			try
			{
				var message = Command(words);
				if (message == null)
					Console.WriteLine("Commands: start <motion type> <lyric.json|-> <duration ms>, time <ms>, stop, fps <n>, bpm <n>, timescale <f>, screensize <w> <h>, quit");
				else
				{
					Send(client, message);
					Console.WriteLine("> " + message);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e.Message);
			}
		}
		Volatile.Write(ref running, false);
		server.Close();
		client.Close();
		return 0;
	}

	static void Send(OSCClient client, OSCMessage message)
	{
		lock (client)
			client.Send(message);
	}

	static OSCMessage Command(string[] w)
	{
		OSCMessage Message(string address, params object[] values)
		{
			var m = new OSCMessage(address);
			foreach (var v in values)
				m.Append(v);
			return m;
		}
		int Int(int i) => int.Parse(w[i], CultureInfo.InvariantCulture);

		switch (w[0] + "/" + (w.Length - 1))
		{
			case "start/3": return Message("/rb/start", w[1], w[2] == "-" ? "" : WriteDataFile(w[2]), Int(3));
			case "time/1": return Message("/rb/current-time", Int(1));
			case "stop/0": return Message("/rb/stop");
			case "fps/1": return Message("/rb/fps", Int(1));
			case "bpm/1": return Message("/rb/bpm", Int(1));
			case "timescale/1": return Message("/rb/timescale", float.Parse(w[1], CultureInfo.InvariantCulture));
			case "screensize/2": return Message("/rb/screensize", Int(1), Int(2));
			default: return null;
		}
	}

	/// <summary>Packs { "result": the JSON file's map } as MessagePack, encrypts it and writes it to a temp file.</summary>
	static string WriteDataFile(string jsonPath)
	{
		using var json = JsonDocument.Parse(File.ReadAllText(jsonPath));
		var data = new Dictionary<string, object> { { "result", Convert(json.RootElement) } };
		var packed = MessagePackSerializer.Serialize<object>(data, ContractlessStandardResolver.Options);
		var cipher = new PaddedBufferedBlockCipher(new BlowfishEngine(), new Pkcs7Padding());
		cipher.Init(true, new KeyParameter(Encoding.UTF8.GetBytes(BlowfishKey)));
		var path = Path.GetTempFileName();
		File.WriteAllBytes(path, cipher.DoFinal(packed));
		return path;
	}

	static object Convert(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				var map = new Dictionary<string, object>();
				foreach (var p in e.EnumerateObject())
					map[p.Name] = Convert(p.Value);
				return map;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (var item in e.EnumerateArray())
					list.Add(Convert(item));
				return list;
			case JsonValueKind.Number: return e.TryGetInt32(out var i) ? i : (object)(float)e.GetDouble();
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}
}
