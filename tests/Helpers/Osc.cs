using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityOSC;
using Xunit;

namespace LyricSpeaker.Tests
{
	/// <summary>
	/// Real OSC over loopback: a free port, a sender, and frames stepped until an effect is seen.
	/// </summary>
	public static class Osc
	{
		public static int FreePort()
		{
			using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
		}

		public static void Send(int port, string address, params object[] args)
		{
			var message = new OSCMessage(address);
			foreach (var a in args)
				message.Append(a);
			var client = new OSCClient(IPAddress.Loopback, port);
			client.Send(message);
			client.Close();
		}

		/// <summary>Steps frames (waiting a little for packets between them) until done holds; fails after 3 real seconds.</summary>
		public static void Until(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.ElapsedMilliseconds < 3000, "timed out waiting for OSC");
				Thread.Sleep(2);
				Frames.Once();
			}
		}
	}
}
