// Stand-in for SimpleJSON (the old API, namespace SimpleJSON): JSON.Parse reads JSON text (objects,
// arrays, strings with escapes, numbers, true/false/null) into JSONNode trees. Text that is not
// valid JSON reads as a string node holding the text, so its keys all read as missing.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		private const int MaxDepth = 512;

		public static JSONNode Parse(string text)
		{
			if (text == null)
			{
				return new JSONLazyCreator(new JSONClass(), null);
			}
			Parser parser = new Parser(text);
			try
			{
				parser.SkipSpace();
				JSONNode node = parser.ReadValue(0);
				parser.SkipSpace();
				if (!parser.AtEnd)
				{
					throw new FormatException("Unexpected text after the JSON value.");
				}
				return node;
			}
			catch (FormatException)
			{
				return new JSONData(text);
			}
		}

		private class Parser
		{
			private readonly string _text;
			private int _pos;

			public Parser(string text)
			{
				_text = text;
			}

			public bool AtEnd
			{
				get { return _pos >= _text.Length; }
			}

			public void SkipSpace()
			{
				while (_pos < _text.Length && (_text[_pos] == ' ' || _text[_pos] == '\t' || _text[_pos] == '\n' || _text[_pos] == '\r'))
				{
					_pos++;
				}
			}

			private char Peek()
			{
				if (_pos >= _text.Length)
				{
					throw new FormatException("Unexpected end of JSON text.");
				}
				return _text[_pos];
			}

			private void Expect(char c)
			{
				if (Peek() != c)
				{
					throw new FormatException(string.Format("Expected '{0}' at {1}.", c, _pos));
				}
				_pos++;
			}

			public JSONNode ReadValue(int depth)
			{
				if (depth > MaxDepth)
				{
					throw new FormatException("JSON nests too deeply.");
				}
				char c = Peek();
				switch (c)
				{
					case '{':
						return ReadObject(depth);
					case '[':
						return ReadArray(depth);
					case '"':
						return new JSONData(ReadString());
					case 't':
						ReadWord("true");
						return new JSONData(true);
					case 'f':
						ReadWord("false");
						return new JSONData(false);
					case 'n':
						ReadWord("null");
						return JSONData.Null();
					default:
						if (c == '-' || (c >= '0' && c <= '9'))
						{
							return ReadNumber();
						}
						throw new FormatException(string.Format("Unexpected '{0}' at {1}.", c, _pos));
				}
			}

			private void ReadWord(string word)
			{
				if (string.CompareOrdinal(_text, _pos, word, 0, word.Length) != 0)
				{
					throw new FormatException(string.Format("Unexpected text at {0}.", _pos));
				}
				_pos += word.Length;
			}

			private JSONNode ReadObject(int depth)
			{
				JSONClass node = new JSONClass();
				Expect('{');
				SkipSpace();
				if (Peek() == '}')
				{
					_pos++;
					return node;
				}
				while (true)
				{
					SkipSpace();
					string key = ReadString();
					SkipSpace();
					Expect(':');
					SkipSpace();
					node.Add(key, ReadValue(depth + 1));
					SkipSpace();
					if (Peek() == ',')
					{
						_pos++;
						continue;
					}
					Expect('}');
					return node;
				}
			}

			private JSONNode ReadArray(int depth)
			{
				JSONArray node = new JSONArray();
				Expect('[');
				SkipSpace();
				if (Peek() == ']')
				{
					_pos++;
					return node;
				}
				while (true)
				{
					SkipSpace();
					node.Add(ReadValue(depth + 1));
					SkipSpace();
					if (Peek() == ',')
					{
						_pos++;
						continue;
					}
					Expect(']');
					return node;
				}
			}

			private string ReadString()
			{
				Expect('"');
				StringBuilder builder = new StringBuilder();
				while (true)
				{
					char c = Peek();
					_pos++;
					if (c == '"')
					{
						return builder.ToString();
					}
					if (c < ' ')
					{
						throw new FormatException("Control character in a JSON string.");
					}
					if (c != '\\')
					{
						builder.Append(c);
						continue;
					}
					char escape = Peek();
					_pos++;
					switch (escape)
					{
						case '"':
						case '\\':
						case '/':
							builder.Append(escape);
							break;
						case 'b':
							builder.Append('\b');
							break;
						case 'f':
							builder.Append('\f');
							break;
						case 'n':
							builder.Append('\n');
							break;
						case 'r':
							builder.Append('\r');
							break;
						case 't':
							builder.Append('\t');
							break;
						case 'u':
							{
								int code;
								if (_pos + 4 > _text.Length || !int.TryParse(_text.Substring(_pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
								{
									throw new FormatException("Bad \\u escape in a JSON string.");
								}
								_pos += 4;
								builder.Append((char)code);
								break;
							}
						default:
							throw new FormatException(string.Format("Bad escape '\\{0}' in a JSON string.", escape));
					}
				}
			}

			private JSONNode ReadNumber()
			{
				int start = _pos;
				if (Peek() == '-')
				{
					_pos++;
				}
				int digits = ReadDigits();
				if (digits == 0 || (digits > 1 && _text[_pos - digits] == '0'))
				{
					throw new FormatException(string.Format("Bad number at {0}.", start));
				}
				if (_pos < _text.Length && _text[_pos] == '.')
				{
					_pos++;
					if (ReadDigits() == 0)
					{
						throw new FormatException(string.Format("Bad number at {0}.", start));
					}
				}
				if (_pos < _text.Length && (_text[_pos] == 'e' || _text[_pos] == 'E'))
				{
					_pos++;
					if (_pos < _text.Length && (_text[_pos] == '+' || _text[_pos] == '-'))
					{
						_pos++;
					}
					if (ReadDigits() == 0)
					{
						throw new FormatException(string.Format("Bad number at {0}.", start));
					}
				}
				return new JSONData(_text.Substring(start, _pos - start), JSONData.Kind.Number);
			}

			private int ReadDigits()
			{
				int count = 0;
				while (_pos < _text.Length && _text[_pos] >= '0' && _text[_pos] <= '9')
				{
					_pos++;
					count++;
				}
				return count;
			}
		}
	}
}
