/*
 * Builds lyric maps for tests. CharacterSync, LineSync and Text choose lyrics type 3, 2 or 1 and
 * pass their lines to Result, which fills in fixed artist, title and album, a duration 2 s past
 * the last line's end, a null structure and an empty motion script. WithStructure and WithMotion
 * then overwrite those keys in place. Timed turns each line into an event list, and Load
 * round-trips the map through MessagePack into LyricData.
 */
using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using MessagePack;
using MessagePack.Resolvers;

namespace LyricSpeaker.Tests
{
	/// <summary>
	/// Builds lyric data maps in the shape the lyric API and the data file carry (the "result" map),
	/// packs them as MessagePack and reads them back through LyricData.
	/// </summary>
	public static class Lyrics
	{
		public class Line
		{
			/// <summary>
			/// Start and Duration are in milliseconds.
			/// </summary>
			public int Start;
			public int Duration;
			public string Text;

			public Line(int start, int duration, string text)
			{
				Start = start;
				Duration = duration;
				Text = text;
			}
		}

		/// <summary>Type 3: each word and character gets an even share of its line's time.</summary>
		public static Dictionary<string, object> CharacterSync(params Line[] lines)
		{
			return Result(3, lines.Select(l => (object)Timed(l, true)).ToList());
		}

		/// <summary>Type 2: words without times.</summary>
		public static Dictionary<string, object> LineSync(params Line[] lines)
		{
			return Result(2, lines.Select(l => (object)Timed(l, false)).ToList());
		}

		public static Dictionary<string, object> Text(params string[] lines)
		{
			return Result(1, lines.Cast<object>().ToList());
		}

		/// <summary>Adds beats (one every interval ms, four to a bar) and chorus segments (start ms, length ms).</summary>
		public static Dictionary<string, object> WithStructure(this Dictionary<string, object> result, int beatInterval, int beatCount, params int[][] chorus)
		{
			// Each beat is [seconds, 0, 4, position in bar]; with interval 500, beat i = 5 becomes
			// [2.5, 0, 4, 2].
			var beats = Enumerable.Range(0, beatCount).Select(i => (object)new List<object> { i * beatInterval / 1000f, 0, 4, i % 4 + 1 }).ToList();
			// Chorus start and length are stored in hundredths of a second: {47600, 17000} becomes
			// start_frames [4760] and segment_length 1700.
			var segments = chorus.Select(c => (object)new Dictionary<string, object>
			{
				{ "chorus", true }, { "index", 0 }, { "segment_length", c[1] / 10 }, { "start_frames", new List<object> { c[0] / 10 } }
			}).ToList();
			// The beat list is nested one level deeper. A zero beat count, or no chorus segments,
			// writes null for that key.
			result["structure"] = new Dictionary<string, object>
			{
				{ "beats", beatCount == 0 ? null : new List<object> { beats } },
				{ "repetitive_segment", segments.Count == 0 ? null : segments }
			};
			return result;
		}

		public static Dictionary<string, object> WithMotion(this Dictionary<string, object> result, string type)
		{
			result["motion_script"] = new List<object>
			{
				new Dictionary<string, object> { { "type", type }, { "version", "1" }, { "url", "http://127.0.0.1/" + type + ".zip" } }
			};
			return result;
		}

		public static byte[] Pack(object value)
		{
			return MessagePackSerializer.Serialize(value, ContractlessStandardResolver.Options);
		}

		public static LyricData Load(Dictionary<string, object> result)
		{
			return LyricData.FromMessagePackObject(MsgPack.Unpacking.UnpackObject(Pack(result)).Value.AsDictionary());
		}

		private static Dictionary<string, object> Result(int type, List<object> lines)
		{
			// Only Timed lines are maps with start and duration; plain text lines are strings and
			// are skipped. With no maps the end defaults to 60000 ms, so a Text song lasts 62 s.
			var end = lines.OfType<Dictionary<string, object>>().Select(l => (int)l["start"] + (int)l["duration"]).DefaultIfEmpty(60000).Max();
			return new Dictionary<string, object>
			{
				{ "artist", "Artist" }, { "title", "Title" }, { "album", "Album" }, { "duration", end + 2000 },
				{ "lyrics", new Dictionary<string, object> { { "type", type }, { "lang", "en" }, { "lines", lines } } },
				{ "structure", null },
				{ "motion_script", new List<object>() }
			};
		}

		private static Dictionary<string, object> Timed(Line line, bool characters)
		{
			// Times inside events are milliseconds from the line's start; "L" at 0 opens the line.
			var events = new List<object> { "L", 0 };
			var words = new List<int[]>();
			// Words are split after each space and keep it: "Hi all" gives [0, 3] for "Hi " and
			// [3, 3] for "all".
			for (int i = 0; i < line.Text.Length;)
			{
				int j = line.Text.IndexOf(' ', i);
				j = j < 0 ? line.Text.Length : j + 1;
				words.Add(new[] { i, j - i });
				i = j;
			}
			for (int w = 0; w < words.Count; w++)
			{
				// Integer division splits the line evenly: 2000 ms over 3 words gives 0–666,
				// 666–1333 and 1333–2000.
				int wStart = line.Duration * w / words.Count, wEnd = line.Duration * (w + 1) / words.Count;
				events.AddRange(new object[] { "W", words[w][0], words[w][1] });
				if (characters)
				{
					events.Add(wStart);
					for (int c = 0; c < words[w][1]; c++)
					{
						// Characters share their word's span the same way; each "C" event carries
						// the character's index in the line text and its start, and the "c" event
						// after it carries its end.
						int cStart = wStart + (wEnd - wStart) * c / words[w][1], cEnd = wStart + (wEnd - wStart) * (c + 1) / words[w][1];
						events.AddRange(new object[] { "C", words[w][0] + c, cStart, "c", cEnd });
					}
				}
				events.AddRange(new object[] { "w", wEnd });
			}
			// The line closes at its own duration.
			events.AddRange(new object[] { "l", line.Duration });
			return new Dictionary<string, object> { { "start", line.Start }, { "duration", line.Duration }, { "text", line.Text }, { "events", events } };
		}
	}
}
