// Stand-in for UnityOSC (namespace UnityOSC): OSCClient sends OSC packets as UDP datagrams to one
// address and port.
using System;
using System.Net;
using System.Net.Sockets;

namespace UnityOSC
{
	public class OSCClient
	{
		private readonly IPEndPoint _target;
		private UdpClient _udp;

		public OSCClient(IPAddress address, int port)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			_target = new IPEndPoint(address, port);
			_udp = new UdpClient(address.AddressFamily);
		}

		public IPAddress ClientIPAddress
		{
			get { return _target.Address; }
		}

		public int Port
		{
			get { return _target.Port; }
		}

		/// <summary>Sends the packet's bytes. UDP gives no delivery guarantee: network errors
		/// (nobody listening, for example) are ignored. After Close it throws
		/// ObjectDisposedException.</summary>
		public void Send(OSCPacket packet)
		{
			if (packet == null)
			{
				throw new ArgumentNullException("packet");
			}
			UdpClient udp = _udp;
			if (udp == null)
			{
				throw new ObjectDisposedException("OSCClient");
			}
			byte[] data = packet.BinaryData;
			try
			{
				udp.Send(data, data.Length, _target);
			}
			catch (SocketException)
			{
			}
		}

		public void Close()
		{
			UdpClient udp = _udp;
			_udp = null;
			if (udp != null)
			{
				udp.Close();
			}
		}
	}
}
