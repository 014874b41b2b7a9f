// Stand-in for SimpleJSON (the old API, namespace SimpleJSON): JSON.Parse reads JSON text into a
// JSONNode, and JSONClass (object) and JSONArray build JSON that ToString prints compact. Both are
// handed on to System.Text.Json: parsed nodes read a JsonElement (a key given twice reads as its
// last value), built ones are JsonNodes. Text that is not valid JSON reads as a string node holding
// the text, so its keys all read as missing. A missing key reads as a node whose string conversion
// is null, Value "" and AsInt 0.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			try
			{
				return new JSONNode(JsonSerializer.Deserialize<JsonElement>(text));
			}
			catch (JsonException)
			{
				return new JSONNode(JsonSerializer.SerializeToElement(text));
			}
		}
	}

	public class JSONNode
	{
		// Parsed: the element read (Undefined for a missing key).
		private readonly JsonElement _element;
		// Built: the JSON node; with a key, the object the node is read from by that key.
		internal readonly JsonNode _node;
		private readonly string _key;

		internal JSONNode(JsonElement element)
		{
			_element = element;
		}

		internal JSONNode(JsonNode node, string key = null)
		{
			_node = node;
			_key = key;
		}

		/// <summary>The child under key; a missing node when there is none or this is no object.
		/// On a built object, a node whose AsBool sets the key.</summary>
		public JSONNode this[string key]
		{
			get
			{
				JsonElement child;
				if (_node is JsonObject)
				{
					return new JSONNode(_node, key);
				}
				if (_element.ValueKind == JsonValueKind.Object && _element.TryGetProperty(key, out child))
				{
					return new JSONNode(child);
				}
				return new JSONNode(default(JsonElement));
			}
			set { _node[key] = value._node; }
		}

		/// <summary>A string's text, or the JSON text of a number or boolean; "" otherwise.</summary>
		public string Value
		{
			get
			{
				switch (_element.ValueKind)
				{
					case JsonValueKind.String:
						return _element.GetString();
					case JsonValueKind.Number:
					case JsonValueKind.True:
					case JsonValueKind.False:
						return _element.GetRawText();
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>Value read as a number (truncated, clamped to int); 0 when it is none.</summary>
		public int AsInt
		{
			get
			{
				double number;
				if (!double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				{
					return 0;
				}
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
		}

		public bool AsBool
		{
			set { _node[_key] = value; }
		}

		public static implicit operator JSONNode(string value)
		{
			return new JSONNode(JsonValue.Create(value));
		}

		/// <summary>A parsed node's Value, or null for a missing node or JSON null.</summary>
		public static implicit operator string(JSONNode node)
		{
			return node._element.ValueKind == JsonValueKind.Undefined || node._element.ValueKind == JsonValueKind.Null ? null : node.Value;
		}
	}

	public class JSONClass : JSONNode
	{
		// Only what JSON requires is escaped, as SimpleJSON writes it.
		private static readonly JsonSerializerOptions Compact = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public JSONClass() : base(new JsonObject())
		{
		}

		/// <summary>Compact JSON.</summary>
		public override string ToString()
		{
			return _node.ToJsonString(Compact);
		}
	}

	public class JSONArray : JSONNode
	{
		public JSONArray() : base(new JsonArray())
		{
		}

		public void Add(JSONNode item)
		{
			((JsonArray)_node).Add(item._node);
		}
	}
}
