// Stand-in for MsgPack-CLI (namespace MsgPack): the map value of a MessagePackObject, keyed by
// MessagePackObject and looked up by string.
using System.Collections.Generic;

namespace MsgPack
{
	/// <summary>
	/// Wraps a Dictionary keyed by MessagePackObject: entries are set by MessagePackObject key, and
	/// string lookups wrap the string as a MessagePackObject.
	/// </summary>
	public class MessagePackObjectDictionary
	{
		private readonly Dictionary<MessagePackObject, MessagePackObject> _items;

		public MessagePackObjectDictionary(int capacity)
		{
			_items = new Dictionary<MessagePackObject, MessagePackObject>(capacity);
		}

		public MessagePackObject this[MessagePackObject key]
		{
			set
			{
				_items[key] = value;
			}
		}

		/// <summary>A missing key throws KeyNotFoundException.</summary>
		public MessagePackObject this[string key]
		{
			get
			{
				MessagePackObject value;
				if (!_items.TryGetValue(new MessagePackObject(key), out value))
				{
					throw new KeyNotFoundException(string.Format("Key '{0}' does not exist.", key));
				}
				return value;
			}
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool ContainsKey(string key)
		{
			return _items.ContainsKey(new MessagePackObject(key));
		}

		public bool TryGetValue(MessagePackObject key, out MessagePackObject value)
		{
			return _items.TryGetValue(key, out value);
		}

		public Dictionary<MessagePackObject, MessagePackObject>.Enumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}
