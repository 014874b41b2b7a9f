// Stand-in for UnityOSC (namespace UnityOSC): OSC 1.0 packets. OSCPacket is the common base with
// the big-endian, 4-byte-aligned encoding helpers; OSCMessage packs to and unpacks from real OSC
// bytes, OSCBundle only unpacks (bundles are received, never sent).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityOSC
{
	public abstract class OSCPacket
	{
		protected string _address;
		protected List<object> _data = new List<object>();

		/// <summary>The OSC address; "#bundle" for a bundle.</summary>
		public string Address
		{
			get { return _address; }
		}

		/// <summary>A message's arguments, or a bundle's messages.</summary>
		public List<object> Data
		{
			get { return _data; }
		}

		/// <summary>The sender; set on packets an OSCServer receives.</summary>
		public IPEndPoint From { get; internal set; }

		public abstract bool IsBundle();

		/// <summary>Decodes one OSC message or bundle; throws FormatException on malformed bytes.</summary>
		public static OSCPacket Unpack(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			return Unpack(data, 0, data.Length);
		}

		internal static OSCPacket Unpack(byte[] data, int start, int end)
		{
			if (end - start >= 8 && data[start] == (byte)'#')
			{
				return OSCBundle.Unpack(data, start, end);
			}
			return OSCMessage.Unpack(data, start, end);
		}

		internal static int Padded(int length)
		{
			return (length + 3) & ~3;
		}

		internal static void WriteInt32(List<byte> output, int value)
		{
			output.Add((byte)(value >> 24));
			output.Add((byte)(value >> 16));
			output.Add((byte)(value >> 8));
			output.Add((byte)value);
		}

		internal static void WriteInt64(List<byte> output, long value)
		{
			WriteInt32(output, (int)(value >> 32));
			WriteInt32(output, (int)value);
		}

		/// <summary>UTF-8 text, a terminating zero, then zeros to a multiple of 4.</summary>
		internal static void WriteString(List<byte> output, string value)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
			if (Array.IndexOf(bytes, (byte)0) >= 0)
			{
				throw new ArgumentException("OSC strings cannot hold a zero character.");
			}
			output.AddRange(bytes);
			int padded = Padded(bytes.Length + 1);
			for (int i = bytes.Length; i < padded; i++)
			{
				output.Add(0);
			}
		}

		internal static void WriteBlob(List<byte> output, byte[] value)
		{
			WriteInt32(output, value.Length);
			output.AddRange(value);
			for (int i = value.Length; i < Padded(value.Length); i++)
			{
				output.Add(0);
			}
		}

		internal static void Need(int position, int count, int end)
		{
			if (count < 0 || position + count > end || position + count < position)
			{
				throw new FormatException("OSC packet ends too soon.");
			}
		}

		internal static int ReadInt32(byte[] data, ref int position, int end)
		{
			Need(position, 4, end);
			int value = (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
			position += 4;
			return value;
		}

		internal static long ReadInt64(byte[] data, ref int position, int end)
		{
			long high = (uint)ReadInt32(data, ref position, end);
			long low = (uint)ReadInt32(data, ref position, end);
			return (high << 32) | low;
		}

		internal static string ReadString(byte[] data, ref int position, int end)
		{
			int zero = position;
			while (zero < end && data[zero] != 0)
			{
				zero++;
			}
			if (zero >= end)
			{
				throw new FormatException("OSC string is not terminated.");
			}
			string value = Encoding.UTF8.GetString(data, position, zero - position);
			int next = position + Padded(zero - position + 1);
			Need(position, next - position, end);
			position = next;
			return value;
		}

		internal static byte[] ReadBlob(byte[] data, ref int position, int end)
		{
			int length = ReadInt32(data, ref position, end);
			if (length < 0)
			{
				throw new FormatException("OSC blob has a negative size.");
			}
			Need(position, Padded(length), end);
			byte[] value = new byte[length];
			Buffer.BlockCopy(data, position, value, 0, length);
			position += Padded(length);
			return value;
		}
	}

	/// <summary>An OSC message: an address and typed arguments. Arguments may be int ('i'), float
	/// ('f'), string ('s'), byte[] ('b'), long ('h'), double ('d'), bool ('T'/'F'), char ('c') and
	/// null ('N').</summary>
	public class OSCMessage : OSCPacket
	{
		public OSCMessage(string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException("address");
			}
			_address = address;
		}

		public OSCMessage(string address, object value) : this(address)
		{
			Append(value);
		}

		public override bool IsBundle()
		{
			return false;
		}

		/// <summary>Adds an argument; an unsupported type throws ArgumentException.</summary>
		public void Append<T>(T value)
		{
			// UnityOSC accepts only int, long, float, double, string and byte[], and throws on any
			// other type, null included; this stub also takes bool, char and null.
			TypeTag(value);
			_data.Add(value);
		}

		private static char TypeTag(object value)
		{
			if (value == null)
			{
				return 'N';
			}
			if (value is int)
			{
				return 'i';
			}
			if (value is float)
			{
				return 'f';
			}
			if (value is string)
			{
				return 's';
			}
			if (value is byte[])
			{
				return 'b';
			}
			if (value is long)
			{
				return 'h';
			}
			if (value is double)
			{
				return 'd';
			}
			if (value is bool)
			{
				return (bool)value ? 'T' : 'F';
			}
			if (value is char)
			{
				return 'c';
			}
			throw new ArgumentException("OSC has no type for " + value.GetType() + ".");
		}

		/// <summary>The message encoded as OSC bytes.</summary>
		internal byte[] Pack()
		{
			List<byte> output = new List<byte>();
			WriteString(output, _address);
			StringBuilder tags = new StringBuilder(",");
			foreach (object value in _data)
			{
				tags.Append(TypeTag(value));
			}
			WriteString(output, tags.ToString());
			foreach (object value in _data)
			{
				switch (TypeTag(value))
				{
					case 'i':
						WriteInt32(output, (int)value);
						break;
					case 'f':
						WriteInt32(output, BitConverter.SingleToInt32Bits((float)value));
						break;
					case 's':
						WriteString(output, (string)value);
						break;
					case 'b':
						WriteBlob(output, (byte[])value);
						break;
					case 'h':
						WriteInt64(output, (long)value);
						break;
					case 'd':
						WriteInt64(output, BitConverter.DoubleToInt64Bits((double)value));
						break;
					case 'c':
						WriteInt32(output, (char)value);
						break;
				}
			}
			return output.ToArray();
		}

		internal static new OSCMessage Unpack(byte[] data, int start, int end)
		{
			int position = start;
			string address = ReadString(data, ref position, end);
			if (!address.StartsWith("/", StringComparison.Ordinal))
			{
				throw new FormatException("OSC address must start with '/'.");
			}
			OSCMessage message = new OSCMessage(address);
			if (position >= end)
			{
				// Very old senders leave out the type tags when there are no arguments.
				return message;
			}
			string tags = ReadString(data, ref position, end);
			if (!tags.StartsWith(",", StringComparison.Ordinal))
			{
				throw new FormatException("OSC type tags must start with ','.");
			}
			for (int i = 1; i < tags.Length; i++)
			{
				switch (tags[i])
				{
					case 'i':
						message._data.Add(ReadInt32(data, ref position, end));
						break;
					case 'f':
						message._data.Add(BitConverter.Int32BitsToSingle(ReadInt32(data, ref position, end)));
						break;
					case 's':
					case 'S':
						message._data.Add(ReadString(data, ref position, end));
						break;
					case 'b':
						message._data.Add(ReadBlob(data, ref position, end));
						break;
					case 'h':
					case 't':
						message._data.Add(ReadInt64(data, ref position, end));
						break;
					case 'd':
						message._data.Add(BitConverter.Int64BitsToDouble(ReadInt64(data, ref position, end)));
						break;
					case 'c':
						message._data.Add((char)ReadInt32(data, ref position, end));
						break;
					case 'r':
						message._data.Add((uint)ReadInt32(data, ref position, end));
						break;
					case 'm':
						{
							Need(position, 4, end);
							byte[] midi = new byte[4];
							Buffer.BlockCopy(data, position, midi, 0, 4);
							position += 4;
							message._data.Add(midi);
							break;
						}
					case 'T':
						message._data.Add(true);
						break;
					case 'F':
						message._data.Add(false);
						break;
					case 'N':
					case 'I':
						message._data.Add(null);
						break;
					default:
						throw new FormatException("Unsupported OSC type tag '" + tags[i] + "'.");
				}
			}
			return message;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder(_address);
			foreach (object value in _data)
			{
				builder.Append(' ').Append(value == null ? "nil" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
			}
			return builder.ToString();
		}
	}

	/// <summary>A received OSC bundle: Data holds its messages, those of nested bundles in order,
	/// flattened. The time tag is not kept.</summary>
	public class OSCBundle : OSCPacket
	{
		private const string BUNDLE = "#bundle";

		private OSCBundle()
		{
			_address = BUNDLE;
		}

		public override bool IsBundle()
		{
			return true;
		}

		internal static new OSCBundle Unpack(byte[] data, int start, int end)
		{
			int position = start;
			if (ReadString(data, ref position, end) != BUNDLE)
			{
				throw new FormatException("Not an OSC bundle.");
			}
			ReadInt64(data, ref position, end);
			OSCBundle bundle = new OSCBundle();
			while (position < end)
			{
				int size = ReadInt32(data, ref position, end);
				if (size <= 0 || (size & 3) != 0)
				{
					throw new FormatException("OSC bundle element has a bad size.");
				}
				Need(position, size, end);
				OSCPacket element = OSCPacket.Unpack(data, position, position + size);
				position += size;
				if (element.IsBundle())
				{
					bundle._data.AddRange(element.Data);
				}
				else
				{
					bundle._data.Add(element);
				}
			}
			return bundle;
		}
	}
}
