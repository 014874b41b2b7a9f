// Stand-in for UnityOSC (namespace UnityOSC): OSCServer listens for OSC packets on a UDP port and
// raises PacketReceivedEvent for each on its own receive thread. Datagrams that are not valid OSC
// are skipped.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityOSC
{
	public delegate void PacketReceivedEventHandler(OSCServer sender, OSCPacket packet);

	public class OSCServer
	{
		private readonly UdpClient _udp;
		private readonly Thread _thread;
		private volatile bool _running;

		/// <summary>Raised on the receive thread for every packet received.</summary>
		public event PacketReceivedEventHandler PacketReceivedEvent;

		/// <summary>Binds UDP on port on every local address and starts receiving.</summary>
		public OSCServer(int port)
		{
			_udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
			_running = true;
			_thread = new Thread(Receive);
			_thread.IsBackground = true;
			_thread.Name = "OSCServer:" + port;
			_thread.Start();
		}

		private void Receive()
		{
			while (_running)
			{
				byte[] datagram;
				IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
				try
				{
					datagram = _udp.Receive(ref remote);
				}
				catch (ObjectDisposedException)
				{
					break;
				}
				catch (SocketException)
				{
					if (!_running)
					{
						break;
					}
					// For example an ICMP "port unreachable" reported on the socket; keep going.
					continue;
				}

				OSCPacket packet;
				try
				{
					packet = OSCPacket.Unpack(datagram);
				}
				catch (Exception)
				{
					continue;
				}
				packet.From = remote;
				if (packet.IsBundle())
				{
					foreach (object element in packet.Data)
					{
						((OSCPacket)element).From = remote;
					}
				}

				PacketReceivedEventHandler handler = PacketReceivedEvent;
				if (handler == null || !_running)
				{
					continue;
				}
				try
				{
					handler(this, packet);
				}
				catch (Exception e)
				{
					// A throwing listener must not end the receive thread (or the process).
					Console.Error.WriteLine("OSCServer: packet listener threw: " + e);
				}
			}
		}

		/// <summary>Stops receiving and closes the socket. Safe to call more than once and from a
		/// listener.</summary>
		public void Close()
		{
			if (!_running)
			{
				return;
			}
			_running = false;
			try
			{
				_udp.Close();
			}
			catch (Exception)
			{
			}
			if (Thread.CurrentThread != _thread)
			{
				_thread.Join(1000);
			}
		}
	}
}
