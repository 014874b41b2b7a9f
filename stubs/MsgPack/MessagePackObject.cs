// Stand-in for MsgPack-CLI (namespace MsgPack): the dynamic MessagePackObject value the lyric data is
// read through. Nil, booleans, integers, floats, strings (str and bin, both read as UTF-8), arrays
// and maps. Asking a value for a type it does not hold throws InvalidOperationException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace MsgPack
{
	public struct MessagePackObject : IEquatable<MessagePackObject>
	{
		private enum Kind
		{
			Nil,
			Boolean,
			Signed,
			Unsigned,
			Single,
			Double,
			String,
			Binary,
			Array,
			Map,
			Extension
		}

		public static readonly MessagePackObject Nil = default(MessagePackObject);

		private readonly Kind _kind;
		// Booleans (0/1) and integers; Unsigned holds a ulong's bits.
		private readonly long _integer;
		private readonly double _float;
		// string, byte[], IList<MessagePackObject> or MessagePackObjectDictionary.
		private readonly object _reference;

		private MessagePackObject(Kind kind, long integer, double number, object reference)
		{
			_kind = kind;
			_integer = integer;
			_float = number;
			_reference = reference;
		}

		public MessagePackObject(bool value) : this(Kind.Boolean, value ? 1 : 0, 0, null)
		{
		}

		public MessagePackObject(long value) : this(Kind.Signed, value, 0, null)
		{
		}

		public MessagePackObject(ulong value) : this(value <= long.MaxValue ? Kind.Signed : Kind.Unsigned, unchecked((long)value), 0, null)
		{
		}

		public MessagePackObject(float value) : this(Kind.Single, 0, value, null)
		{
		}

		public MessagePackObject(double value) : this(Kind.Double, 0, value, null)
		{
		}

		public MessagePackObject(string value) : this(value == null ? Kind.Nil : Kind.String, 0, 0, value)
		{
		}

		/// <summary>A bin value; it reads back as a UTF-8 string.</summary>
		public MessagePackObject(byte[] value) : this(value == null ? Kind.Nil : Kind.Binary, 0, 0, value)
		{
		}

		public MessagePackObject(IList<MessagePackObject> value) : this(value == null ? Kind.Nil : Kind.Array, 0, 0, value == null ? null : new ReadOnlyCollection<MessagePackObject>(value))
		{
		}

		public MessagePackObject(MessagePackObjectDictionary value) : this(value == null ? Kind.Nil : Kind.Map, 0, 0, value)
		{
		}

		internal static MessagePackObject Extension(sbyte typeCode, byte[] data)
		{
			return new MessagePackObject(Kind.Extension, typeCode, 0, data);
		}

		public bool IsNil
		{
			get { return _kind == Kind.Nil; }
		}

		private InvalidOperationException WrongType(string wanted)
		{
			return new InvalidOperationException(string.Format("Do not convert {0} MessagePackObject to {1}.", _kind, wanted));
		}

		public bool AsBoolean()
		{
			if (_kind != Kind.Boolean)
			{
				throw WrongType("System.Boolean");
			}
			return _integer != 0;
		}

		public int AsInt32()
		{
			if (_kind == Kind.Signed && _integer >= int.MinValue && _integer <= int.MaxValue)
			{
				return (int)_integer;
			}
			throw WrongType("System.Int32");
		}

		private double AsDouble()
		{
			switch (_kind)
			{
				case Kind.Single:
				case Kind.Double:
					return _float;
				case Kind.Signed:
					return _integer;
				case Kind.Unsigned:
					return unchecked((ulong)_integer);
				default:
					throw WrongType("System.Double");
			}
		}

		public float AsSingle()
		{
			switch (_kind)
			{
				case Kind.Single:
				case Kind.Double:
				case Kind.Signed:
				case Kind.Unsigned:
					return (float)AsDouble();
				default:
					throw WrongType("System.Single");
			}
		}

		/// <summary>The string of a str or bin value (UTF-8); null for nil.</summary>
		public string AsString()
		{
			switch (_kind)
			{
				case Kind.Nil:
					return null;
				case Kind.String:
					return (string)_reference;
				case Kind.Binary:
					// Invalid UTF-8 bytes in a bin value come back as U+FFFD here, unlike
					// MsgPack-CLI, whose AsString throws InvalidOperationException when raw bytes
					// cannot be decoded as UTF-8.
					return Encoding.UTF8.GetString((byte[])_reference);
				default:
					throw WrongType("System.String");
			}
		}

		public IList<MessagePackObject> AsList()
		{
			if (_kind != Kind.Array)
			{
				throw WrongType("System.Collections.Generic.IList<MessagePackObject>");
			}
			return (IList<MessagePackObject>)_reference;
		}

		public MessagePackObjectDictionary AsDictionary()
		{
			if (_kind != Kind.Map)
			{
				throw WrongType("MessagePackObjectDictionary");
			}
			return (MessagePackObjectDictionary)_reference;
		}

		public static explicit operator int(MessagePackObject value)
		{
			return value.AsInt32();
		}

		private bool IsRaw
		{
			get { return _kind == Kind.String || _kind == Kind.Binary; }
		}

		private bool IsNumber
		{
			get { return _kind == Kind.Signed || _kind == Kind.Unsigned || _kind == Kind.Single || _kind == Kind.Double; }
		}

		public bool Equals(MessagePackObject other)
		{
			if (IsRaw && other.IsRaw)
			{
				return string.Equals(AsString(), other.AsString(), StringComparison.Ordinal);
			}
			if (IsNumber && other.IsNumber)
			{
				bool thisInteger = _kind == Kind.Signed || _kind == Kind.Unsigned;
				bool otherInteger = other._kind == Kind.Signed || other._kind == Kind.Unsigned;
				if (thisInteger && otherInteger)
				{
					return _kind == other._kind && _integer == other._integer;
				}
				return AsDouble().Equals(other.AsDouble());
			}
			if (_kind != other._kind)
			{
				return false;
			}
			switch (_kind)
			{
				case Kind.Nil:
					return true;
				case Kind.Boolean:
					return _integer == other._integer;
				case Kind.Array:
					{
						IList<MessagePackObject> a = AsList();
						IList<MessagePackObject> b = other.AsList();
						if (a.Count != b.Count)
						{
							return false;
						}
						for (int i = 0; i < a.Count; i++)
						{
							if (!a[i].Equals(b[i]))
							{
								return false;
							}
						}
						return true;
					}
				case Kind.Map:
					{
						MessagePackObjectDictionary a = AsDictionary();
						MessagePackObjectDictionary b = other.AsDictionary();
						if (a.Count != b.Count)
						{
							return false;
						}
						foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in a)
						{
							MessagePackObject value;
							if (!b.TryGetValue(pair.Key, out value) || !value.Equals(pair.Value))
							{
								return false;
							}
						}
						return true;
					}
				case Kind.Extension:
					return _integer == other._integer && ((byte[])_reference).AsSpan().SequenceEqual((byte[])other._reference);
				default:
					return false;
			}
		}

		public override bool Equals(object obj)
		{
			return obj is MessagePackObject && Equals((MessagePackObject)obj);
		}

		public override int GetHashCode()
		{
			switch (_kind)
			{
				case Kind.Nil:
					return 0;
				case Kind.Boolean:
					return _integer.GetHashCode();
				case Kind.Signed:
				case Kind.Unsigned:
				case Kind.Single:
				case Kind.Double:
					{
						double d = AsDouble();
						return d.GetHashCode();
					}
				case Kind.String:
				case Kind.Binary:
					return StringComparer.Ordinal.GetHashCode(AsString());
				case Kind.Array:
					return AsList().Count;
				case Kind.Map:
					return AsDictionary().Count;
				default:
					return _integer.GetHashCode();
			}
		}
	}
}
