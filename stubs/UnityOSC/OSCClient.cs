// Stand-in for UnityOSC (namespace UnityOSC): OSCClient sends OSC messages as UDP datagrams to one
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

		/// <summary>Sends the message's bytes. UDP gives no delivery guarantee: network errors
		/// (nobody listening, for example) are ignored. After Close it throws
		/// ObjectDisposedException.</summary>
		public void Send(OSCMessage message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			UdpClient udp = _udp;
			if (udp == null)
			{
				throw new ObjectDisposedException("OSCClient");
			}
			byte[] data = message.Pack();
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
