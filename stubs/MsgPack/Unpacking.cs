// Stand-in for MsgPack-CLI (namespace MsgPack): Unpacking.UnpackObject turns MessagePack bytes into a
// MessagePackObject. The decoding itself is handed on to the MessagePack package's
// MessagePackReader. Only the first object is read; bytes after it are ignored.
using System;
using System.Buffers;
using MessagePack;

namespace MsgPack
{
	/// <summary>Raised when the bytes are not a valid MessagePack object.</summary>
	public class UnpackException : Exception
	{
		public UnpackException(string message, Exception inner) : base(message, inner)
		{
		}
	}

	/// <summary>
	/// This result holds only Value, unlike MsgPack-CLI's UnpackingResult, which also gives
	/// ReadCount, the number of bytes the object took.
	/// </summary>
	public struct UnpackingResult<T>
	{
		public UnpackingResult(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}

	public static class Unpacking
	{
		private const int MaxDepth = 512;

		public static UnpackingResult<MessagePackObject> UnpackObject(byte[] source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			MessagePackReader reader = new MessagePackReader(source);
			try
			{
				return new UnpackingResult<MessagePackObject>(Read(ref reader, 0));
			}
			catch (UnpackException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new UnpackException("Invalid MessagePack data: " + e.Message, e);
			}
		}

		private static MessagePackObject Read(ref MessagePackReader reader, int depth)
		{
			if (depth > MaxDepth)
			{
				throw new UnpackException("MessagePack data nests too deeply.", null);
			}
			switch (reader.NextMessagePackType)
			{
				case MessagePackType.Nil:
					reader.ReadNil();
					return MessagePackObject.Nil;
				case MessagePackType.Boolean:
					return new MessagePackObject(reader.ReadBoolean());
				case MessagePackType.Integer:
					if (reader.NextCode == MessagePackCode.UInt64)
					{
						return new MessagePackObject(reader.ReadUInt64());
					}
					return new MessagePackObject(reader.ReadInt64());
				case MessagePackType.Float:
					if (reader.NextCode == MessagePackCode.Float32)
					{
						return new MessagePackObject(reader.ReadSingle());
					}
					return new MessagePackObject(reader.ReadDouble());
				case MessagePackType.String:
					return new MessagePackObject(reader.ReadString());
				case MessagePackType.Binary:
					{
						ReadOnlySequence<byte>? bytes = reader.ReadBytes();
						return new MessagePackObject(bytes.HasValue ? bytes.Value.ToArray() : null);
					}
				case MessagePackType.Array:
					{
						int count = reader.ReadArrayHeader();
						MessagePackObject[] items = new MessagePackObject[count];
						for (int i = 0; i < count; i++)
						{
							items[i] = Read(ref reader, depth + 1);
						}
						return new MessagePackObject(items);
					}
				case MessagePackType.Map:
					{
						int count = reader.ReadMapHeader();
						MessagePackObjectDictionary map = new MessagePackObjectDictionary(count);
						for (int i = 0; i < count; i++)
						{
							MessagePackObject key = Read(ref reader, depth + 1);
							map[key] = Read(ref reader, depth + 1);
						}
						return new MessagePackObject(map);
					}
				case MessagePackType.Extension:
					{
						ExtensionResult extension = reader.ReadExtensionFormat();
						return MessagePackObject.Extension(extension.TypeCode, extension.Data.ToArray());
					}
				default:
					throw new UnpackException(string.Format("Unknown MessagePack code 0x{0:X2}.", reader.NextCode), null);
			}
		}
	}
}
