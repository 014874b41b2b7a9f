// Stand-in for SimpleJSON (the old API, namespace SimpleJSON): a small JSON tree. JSON.Parse reads
// text into nodes; JSONClass (object), JSONArray and JSONData (string, number, boolean or null)
// build and print it as compact JSON. Reading a missing key gives a placeholder node that reads as
// empty (its string conversion is null, its Value "") and that joins its parent once a value is
// assigned through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public abstract class JSONNode
	{
		/// <summary>The child under key; a placeholder when missing.</summary>
		public virtual JSONNode this[string key]
		{
			get { return new JSONLazyCreator(this, key); }
			set { }
		}

		/// <summary>The child at index; a placeholder when out of range.</summary>
		public virtual JSONNode this[int index]
		{
			get { return new JSONLazyCreator(this, null); }
			set { }
		}

		/// <summary>The text of a value node; "" for containers and placeholders.</summary>
		public virtual string Value
		{
			get { return string.Empty; }
			set { }
		}

		public virtual int Count
		{
			get { return 0; }
		}

		public virtual IEnumerable<JSONNode> Children
		{
			get { yield break; }
		}

		public virtual void Add(JSONNode item)
		{
		}

		public virtual void Add(string key, JSONNode item)
		{
		}

		public virtual JSONNode Remove(string key)
		{
			return null;
		}

		public virtual int AsInt
		{
			get
			{
				double number = AsDouble;
				if (number >= int.MaxValue)
				{
					return int.MaxValue;
				}
				if (number <= int.MinValue)
				{
					return int.MinValue;
				}
				return (int)number;
			}
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}

		public virtual float AsFloat
		{
			get { return (float)AsDouble; }
			set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
		}

		public virtual double AsDouble
		{
			get
			{
				double number;
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				{
					return number;
				}
				return 0.0;
			}
			set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
		}

		public virtual bool AsBool
		{
			get
			{
				bool flag;
				if (bool.TryParse(Value, out flag))
				{
					return flag;
				}
				return AsDouble != 0.0;
			}
			set { Value = value ? "true" : "false"; }
		}

		public JSONArray AsArray
		{
			get { return this as JSONArray; }
		}

		public JSONClass AsObject
		{
			get { return this as JSONClass; }
		}

		/// <summary>True for placeholders and JSON null, which compare equal to null.</summary>
		internal virtual bool IsEmpty
		{
			get { return false; }
		}

		public static implicit operator JSONNode(string value)
		{
			return value == null ? JSONData.Null() : new JSONData(value);
		}

		/// <summary>The node's Value, or null for a missing node, a placeholder or JSON null.</summary>
		public static implicit operator string(JSONNode node)
		{
			return node is null || node.IsEmpty ? null : node.Value;
		}

		public static bool operator ==(JSONNode a, object b)
		{
			if (b is null)
			{
				return a is null || a.IsEmpty;
			}
			if (a is null)
			{
				return b is JSONNode && ((JSONNode)b).IsEmpty;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>Compact JSON.</summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			Write(builder);
			return builder.ToString();
		}

		internal abstract void Write(StringBuilder builder);

		internal static void WriteString(StringBuilder builder, string text)
		{
			builder.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"':
						builder.Append("\\\"");
						break;
					case '\\':
						builder.Append("\\\\");
						break;
					case '\n':
						builder.Append("\\n");
						break;
					case '\r':
						builder.Append("\\r");
						break;
					case '\t':
						builder.Append("\\t");
						break;
					case '\b':
						builder.Append("\\b");
						break;
					case '\f':
						builder.Append("\\f");
						break;
					default:
						if (c < ' ' || c == '\u2028' || c == '\u2029')
						{
							builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						}
						else
						{
							builder.Append(c);
						}
						break;
				}
			}
			builder.Append('"');
		}
	}

	/// <summary>An object node: keys in the order they were added.</summary>
	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		private readonly List<string> _keys = new List<string>();
		private readonly Dictionary<string, JSONNode> _items = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key]
		{
			get
			{
				JSONNode item;
				if (key != null && _items.TryGetValue(key, out item))
				{
					return item;
				}
				return new JSONLazyCreator(this, key);
			}
			set
			{
				Add(key, value);
			}
		}

		public override JSONNode this[int index]
		{
			get
			{
				if (index < 0 || index >= _keys.Count)
				{
					return new JSONLazyCreator(this, null);
				}
				return _items[_keys[index]];
			}
			set
			{
				if (index >= 0 && index < _keys.Count)
				{
					_items[_keys[index]] = value ?? JSONData.Null();
				}
				else
				{
					Add(value);
				}
			}
		}

		public override int Count
		{
			get { return _keys.Count; }
		}

		public IEnumerable<string> Keys
		{
			get { return _keys; }
		}

		public override IEnumerable<JSONNode> Children
		{
			get
			{
				foreach (string key in _keys)
				{
					yield return _items[key];
				}
			}
		}

		public bool HasKey(string key)
		{
			return key != null && _items.ContainsKey(key);
		}

		/// <summary>Adds under a fresh generated key (as the old API does with no key).</summary>
		public override void Add(JSONNode item)
		{
			Add(Guid.NewGuid().ToString("N"), item);
		}

		/// <summary>Adds, or replaces the value under an existing key.</summary>
		public override void Add(string key, JSONNode item)
		{
			if (key == null)
			{
				Add(item);
				return;
			}
			if (!_items.ContainsKey(key))
			{
				_keys.Add(key);
			}
			_items[key] = item ?? JSONData.Null();
		}

		public override JSONNode Remove(string key)
		{
			JSONNode item;
			if (key == null || !_items.TryGetValue(key, out item))
			{
				return null;
			}
			_items.Remove(key);
			_keys.Remove(key);
			return item;
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			foreach (string key in _keys)
			{
				yield return new KeyValuePair<string, JSONNode>(key, _items[key]);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal override void Write(StringBuilder builder)
		{
			builder.Append('{');
			for (int i = 0; i < _keys.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}
				WriteString(builder, _keys[i]);
				builder.Append(':');
				_items[_keys[i]].Write(builder);
			}
			builder.Append('}');
		}
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		private readonly List<JSONNode> _items = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			get
			{
				if (index < 0 || index >= _items.Count)
				{
					return new JSONLazyCreator(this, null);
				}
				return _items[index];
			}
			set
			{
				if (index >= 0 && index < _items.Count)
				{
					_items[index] = value ?? JSONData.Null();
				}
				else
				{
					Add(value);
				}
			}
		}

		/// <summary>Arrays have no keys: reading gives a placeholder, setting appends.</summary>
		public override JSONNode this[string key]
		{
			get { return new JSONLazyCreator(this, null); }
			set { Add(value); }
		}

		public override int Count
		{
			get { return _items.Count; }
		}

		public override IEnumerable<JSONNode> Children
		{
			get { return _items; }
		}

		public override void Add(JSONNode item)
		{
			_items.Add(item ?? JSONData.Null());
		}

		public override void Add(string key, JSONNode item)
		{
			Add(item);
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal override void Write(StringBuilder builder)
		{
			builder.Append('[');
			for (int i = 0; i < _items.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}
				_items[i].Write(builder);
			}
			builder.Append(']');
		}
	}

	/// <summary>A value node: a string, a number, true/false or null.</summary>
	public class JSONData : JSONNode
	{
		internal enum Kind
		{
			String,
			Number,
			Boolean,
			Null
		}

		private string _value;
		private Kind _kind;

		public JSONData(string value)
		{
			_value = value ?? string.Empty;
			_kind = Kind.String;
		}

		public JSONData(int value)
		{
			AsInt = value;
		}

		public JSONData(float value)
		{
			AsFloat = value;
		}

		public JSONData(double value)
		{
			AsDouble = value;
		}

		public JSONData(bool value)
		{
			AsBool = value;
		}

		internal JSONData(string text, Kind kind)
		{
			_value = text;
			_kind = kind;
		}

		internal static JSONData Null()
		{
			return new JSONData("null", Kind.Null);
		}

		/// <summary>Setting Value makes the node a string.</summary>
		public override string Value
		{
			get { return _value; }
			set
			{
				_value = value ?? string.Empty;
				_kind = Kind.String;
			}
		}

		public override int AsInt
		{
			get { return base.AsInt; }
			set
			{
				_value = value.ToString(CultureInfo.InvariantCulture);
				_kind = Kind.Number;
			}
		}

		public override float AsFloat
		{
			get { return base.AsFloat; }
			set { SetNumber(value); }
		}

		public override double AsDouble
		{
			get { return base.AsDouble; }
			set { SetNumber(value); }
		}

		public override bool AsBool
		{
			get { return base.AsBool; }
			set
			{
				_value = value ? "true" : "false";
				_kind = Kind.Boolean;
			}
		}

		internal override bool IsEmpty
		{
			get { return _kind == Kind.Null; }
		}

		private void SetNumber(double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
			{
				// JSON has no such numbers.
				_value = "null";
				_kind = Kind.Null;
				return;
			}
			_value = value.ToString("R", CultureInfo.InvariantCulture);
			_kind = Kind.Number;
		}

		internal override void Write(StringBuilder builder)
		{
			if (_kind == Kind.String)
			{
				WriteString(builder, _value);
			}
			else
			{
				builder.Append(_value);
			}
		}
	}

	/// <summary>What reading a missing key or index gives: empty until something is assigned
	/// through it, which creates the real node and adds it to the parent.</summary>
	internal class JSONLazyCreator : JSONNode
	{
		private readonly JSONNode _parent;
		private readonly string _key;
		private JSONNode _created;

		public JSONLazyCreator(JSONNode parent, string key)
		{
			_parent = parent;
			_key = key;
		}

		internal override bool IsEmpty
		{
			get { return _created is null || _created.IsEmpty; }
		}

		private T Create<T>(T node) where T : JSONNode
		{
			if (!(_created is null))
			{
				return _created as T;
			}
			_created = node;
			if (_key == null)
			{
				_parent.Add(node);
			}
			else
			{
				_parent[_key] = node;
			}
			return node;
		}

		private JSONNode Data()
		{
			return _created ?? Create(new JSONData(string.Empty));
		}

		public override JSONNode this[string key]
		{
			get
			{
				if (!(_created is null))
				{
					return _created[key];
				}
				return new JSONLazyCreator(this, key);
			}
			set
			{
				JSONNode target = _created ?? Create(new JSONClass());
				target[key] = value;
			}
		}

		public override JSONNode this[int index]
		{
			get
			{
				if (!(_created is null))
				{
					return _created[index];
				}
				return new JSONLazyCreator(this, null);
			}
			set
			{
				JSONNode target = _created ?? Create(new JSONArray());
				target[index] = value;
			}
		}

		public override void Add(JSONNode item)
		{
			JSONNode target = _created ?? Create(new JSONArray());
			target.Add(item);
		}

		public override void Add(string key, JSONNode item)
		{
			JSONNode target = _created ?? Create(new JSONClass());
			target.Add(key, item);
		}

		public override JSONNode Remove(string key)
		{
			return _created is null ? null : _created.Remove(key);
		}

		public override int Count
		{
			get { return _created is null ? 0 : _created.Count; }
		}

		public override IEnumerable<JSONNode> Children
		{
			get { return _created is null ? base.Children : _created.Children; }
		}

		public override string Value
		{
			get { return _created is null ? string.Empty : _created.Value; }
			set { Data().Value = value; }
		}

		public override int AsInt
		{
			get { return _created is null ? 0 : _created.AsInt; }
			set { Data().AsInt = value; }
		}

		public override float AsFloat
		{
			get { return _created is null ? 0f : _created.AsFloat; }
			set { Data().AsFloat = value; }
		}

		public override double AsDouble
		{
			get { return _created is null ? 0.0 : _created.AsDouble; }
			set { Data().AsDouble = value; }
		}

		public override bool AsBool
		{
			get { return _created is null ? false : _created.AsBool; }
			set { Data().AsBool = value; }
		}

		internal override void Write(StringBuilder builder)
		{
			if (_created is null)
			{
				builder.Append("null");
			}
			else
			{
				_created.Write(builder);
			}
		}
	}
}
