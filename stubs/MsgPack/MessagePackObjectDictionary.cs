// Stand-in for MsgPack-CLI (namespace MsgPack): the map value of a MessagePackObject, keyed by
// MessagePackObject (strings convert implicitly). Keeps the order the keys were read in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MsgPack
{
	public class MessagePackObjectDictionary : IDictionary<MessagePackObject, MessagePackObject>
	{
		private readonly Dictionary<MessagePackObject, MessagePackObject> _items;

		public MessagePackObjectDictionary()
		{
			_items = new Dictionary<MessagePackObject, MessagePackObject>();
		}

		public MessagePackObjectDictionary(int capacity)
		{
			_items = new Dictionary<MessagePackObject, MessagePackObject>(capacity);
		}

		/// <summary>A missing key throws KeyNotFoundException.</summary>
		public MessagePackObject this[MessagePackObject key]
		{
			get
			{
				MessagePackObject value;
				if (!_items.TryGetValue(key, out value))
				{
					throw new KeyNotFoundException(string.Format("Key '{0}' does not exist.", key));
				}
				return value;
			}
			set
			{
				_items[key] = value;
			}
		}

		public MessagePackObject this[string key]
		{
			get { return this[new MessagePackObject(key)]; }
			set { this[new MessagePackObject(key)] = value; }
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public ICollection<MessagePackObject> Keys
		{
			get { return _items.Keys; }
		}

		public ICollection<MessagePackObject> Values
		{
			get { return _items.Values; }
		}

		public bool ContainsKey(MessagePackObject key)
		{
			return _items.ContainsKey(key);
		}

		public bool ContainsKey(string key)
		{
			return _items.ContainsKey(new MessagePackObject(key));
		}

		public bool TryGetValue(MessagePackObject key, out MessagePackObject value)
		{
			return _items.TryGetValue(key, out value);
		}

		public void Add(MessagePackObject key, MessagePackObject value)
		{
			_items.Add(key, value);
		}

		public bool Remove(MessagePackObject key)
		{
			return _items.Remove(key);
		}

		public void Clear()
		{
			_items.Clear();
		}

		public Dictionary<MessagePackObject, MessagePackObject>.Enumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		void ICollection<KeyValuePair<MessagePackObject, MessagePackObject>>.Add(KeyValuePair<MessagePackObject, MessagePackObject> item)
		{
			_items.Add(item.Key, item.Value);
		}

		bool ICollection<KeyValuePair<MessagePackObject, MessagePackObject>>.Contains(KeyValuePair<MessagePackObject, MessagePackObject> item)
		{
			return ((ICollection<KeyValuePair<MessagePackObject, MessagePackObject>>)_items).Contains(item);
		}

		void ICollection<KeyValuePair<MessagePackObject, MessagePackObject>>.CopyTo(KeyValuePair<MessagePackObject, MessagePackObject>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<MessagePackObject, MessagePackObject>>)_items).CopyTo(array, arrayIndex);
		}

		bool ICollection<KeyValuePair<MessagePackObject, MessagePackObject>>.Remove(KeyValuePair<MessagePackObject, MessagePackObject> item)
		{
			return ((ICollection<KeyValuePair<MessagePackObject, MessagePackObject>>)_items).Remove(item);
		}

		IEnumerator<KeyValuePair<MessagePackObject, MessagePackObject>> IEnumerable<KeyValuePair<MessagePackObject, MessagePackObject>>.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		public override string ToString()
		{
			return new MessagePackObject(this).ToString();
		}
	}
}
