/*
 * Turns a MessagePack dictionary that describes one song into a LyricData object. Its Lines form a
 * tree of LyricElement lines, words and characters, with each node linked to its neighbours
 * through Previous and Next and to its owner through Parent. FromMessagePackObject reads the
 * metadata and chooses one of three unpackers by the lyric type number. It then reads beats and
 * repeated segments when they are present, marks chorus lines, and picks one motion script at
 * random. After loading, RemoveEmptyLines and CombineLines can reshape Lines and relink the
 * neighbours. Times arrive as integer milliseconds and are stored as float seconds, except segment
 * frames, which are hundredths of a second.
 */
#pragma warning disable 219

using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using MsgPack;

namespace LyricSpeaker.Core {
	public class LyricData {
		/// <summary>
		/// In the code shown, only RemoveEmptyLines writes to this logger.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger (typeof(LyricData));

		public string Artist { get; protected set; }
		public string Title { get; protected set; }
		public string Album { get; protected set; }
		/// <summary>
		/// Stored in seconds. FromMessagePackObject divides the millisecond input by 1000, and
		/// callers may overwrite it.
		/// </summary>
		public float Duration { get; set; }
		public string Writer { get; protected set; }
		public string Publisher { get; protected set; }
		public string License { get; protected set; }
		public string Language { get; protected set; }
		public string PetitLyricsId { get; protected set; }
		public string SongleId { get; protected set; }
		public LyricType Type { get; protected set; }
		public MotionInfo Motion { get; protected set; }
		public LyricElement[] Lines { get; protected set; }
		public BeatInfo[] Beats { get; protected set; }
		public SegmentInfo[] Segments { get; protected set; }

		/// <summary>
		/// Concatenates every line's text with no separator, so Lines must already be set.
		/// </summary>
		public string AllText {
			get {
				return string.Join (string.Empty, Lines.Select (l => l.Data).ToArray ());
			}
		}

		/// <summary>
		/// One shared generator, used only to choose among the available motion scripts.
		/// </summary>
		private static readonly Random random = new Random ();

		/// <summary>
		/// The keys artist, title, album, duration, lyrics, structure and motion_script are read
		/// with the indexer without a presence check, so all of them must exist. The keys
		/// petitlyrics_id, songle_id, writer, publisher, license and lyrics.lang are optional.
		/// </summary>
		public static LyricData FromMessagePackObject (MessagePackObjectDictionary obj)
		{
			// Only the artist, title and album strings are Unicode-normalized. For example, a
			// duration of 215000 becomes 215.0 seconds.
			LyricData ret = new LyricData () {
				Artist = obj ["artist"].AsString ().Normalize (), 
				Title = obj ["title"].AsString ().Normalize (), 
				Album = obj ["album"].AsString ().Normalize (), 
				Duration = obj ["duration"].AsInt32 () / 1000f, 
			};
			if (obj.ContainsKey ("petitlyrics_id"))
				ret.PetitLyricsId = obj ["petitlyrics_id"].AsString ();
			if (obj.ContainsKey ("songle_id"))
				ret.SongleId = obj ["songle_id"].AsString ();
			if (obj.ContainsKey ("writer"))
				ret.Writer = obj ["writer"].AsString ();
			if (obj.ContainsKey ("publisher"))
				ret.Publisher = obj ["publisher"].AsString ();
			if (obj.ContainsKey ("license"))
				ret.License = obj ["license"].AsString ();

			var lyricData = obj ["lyrics"].AsDictionary ();
			ret.Language = !lyricData.ContainsKey ("lang") ? null : lyricData ["lang"].AsString ();
			// Casting an integer to an enum does not validate it, so an unknown number reaches the
			// default branch and throws.
			ret.Type = (LyricType)lyricData ["type"].AsInt32 ();
			switch (ret.Type) {
			case LyricType.Text :
				ret.Lines = UnpackType1Elements (lyricData);
				break;
			case LyricType.LineSync :
				ret.Lines = UnpackType2Elements (lyricData);
				break;
			case LyricType.CharacterSync :
				ret.Lines = UnpackType3Elements (lyricData);
				break;
			default :
				throw new Exception (string.Format ("Format type {0}({1}) is not supported.", ret.Type, (int)ret.Type));
			}

			// A nil structure means the song has no beat or segment data. Inside it, the beats and
			// repetitive_segment keys must exist but may each be nil.
			if (!obj ["structure"].IsNil) {
				var structureData = obj ["structure"].AsDictionary ();
				if (!structureData ["beats"].IsNil) {
					ret.Beats = UnpackBeats (structureData ["beats"]);
				}
				if (!structureData ["repetitive_segment"].IsNil) {
					ret.Segments = UnpackSegments (structureData ["repetitive_segment"]);
					// Line-sync and text data are excluded here; in text data, lines have no times or
					// children, so chorus marking only fits character-timed data.
					if (ret.Type == LyricType.CharacterSync)
						MarkChorusElements (ret);
				}
			}

			// Each entry is chosen with equal chance. When the list is empty, Motion is left
			// unset.
			MotionInfo[] motions = UnpackMotions (obj ["motion_script"]);
			if (motions.Length > 0) {
				ret.Motion = motions [random.Next (motions.Length)];
			}

			return ret;
		}

		/// <summary>
		/// Expects a list of dictionaries with type, version and url. The Uri constructor throws on
		/// a URL that is not a well-formed absolute URI.
		/// </summary>
		private static MotionInfo[] UnpackMotions (MessagePackObject motionData)
		{
			var result = new List<MotionInfo> ();
			IList<MessagePackObject> mData = motionData.AsList ();
			foreach (var m in mData.Select (m => m.AsDictionary ()).ToArray()) {
				result.Add (new MotionInfo () {
					TypeName = m ["type"].AsString (),
					Version = m ["version"].AsString (),
					Uri = new Uri (m ["url"].AsString ())
				});
			}
			return result.ToArray ();
		}

		/// <summary>
		/// The events list is a flat token stream in which each marker string is followed by its
		/// integer operands. The markers are L (one operand, skipped), l (line end), W (character
		/// index, length, start), w (word end), C (character index, start) and c (character end).
		/// Every time is an offset in milliseconds from the line start.
		/// </summary>
		private static LyricElement[] UnpackType3Elements (MessagePackObjectDictionary lyricData)
		{
			var result = new List<LyricElement> ();
			IList<MessagePackObject> lines = lyricData ["lines"].AsList ();
			foreach (var line in lines.Select (l => l.AsDictionary ()).ToArray()) {
				var lyricLineElement = new LyricElement () {
					Type = LyricElementType.Line,
					Index = result.Count,
					Start = line ["start"].AsInt32 () / 1000f,
					Data = line ["text"].AsString ()
				};
				// Lines are linked across the whole song, while words are linked only within their
				// line, because the words list is reset at each l.
				if (result.Count > 0) {
					lyricLineElement.Previous = result.Last ();
					result.Last ().Next = lyricLineElement;
				}
				result.Add (lyricLineElement);

				var words = new List<LyricElement>();
				var characters = new List<LyricElement>();
				// Each case consumes its operands with extra MoveNext calls, so the switch only
				// ever sees marker tokens. Tokens that match no case are passed over.
				using (var enumerator = line["events"].AsList().GetEnumerator()) {
					while (enumerator.MoveNext ()) {
						switch (enumerator.Current.AsString ()) {
						case "L":
							enumerator.MoveNext ();
							continue;
						case "l":
							enumerator.MoveNext ();
							// Closing a line hands it all words collected since the previous l.
							// For example, a line starting at 12000 ms with l 4500 ends at 16.5 s.
							lyricLineElement.End = lyricLineElement.Start + ((int)enumerator.Current) / 1000f;
							lyricLineElement.Children = words.ToArray();
							words = new List<LyricElement>();
							continue;
						case "W":
							enumerator.MoveNext ();
							// With line start 12.0 s, the tokens W 0 5 300 make a word holding the
							// first five characters of the line text and starting at 12.3 s.
							int wCharIndex = (int)enumerator.Current;
							enumerator.MoveNext ();
							int wLength = (int)enumerator.Current;
							enumerator.MoveNext ();
							float wStart = ((int)enumerator.Current) / 1000f;
							LyricElement word = new LyricElement() {
								Type = LyricElementType.Word,
								Index = words.Count,
								Start = lyricLineElement.Start + wStart,
								Data = lyricLineElement.Data.Substring(wCharIndex, wLength),
								Parent = lyricLineElement
							};
							if (words.Count > 0) {
								word.Previous = words.Last ();
								words.Last ().Next = word;
							}
							words.Add (word);
							continue;
						// A word receives its characters only when its w arrives, so each C must
						// come after its W and before the matching w.
						case "w":
							enumerator.MoveNext ();
							float wEnd = ((int)enumerator.Current) / 1000f;
							var lastWord = words.Last ();
							lastWord.End = lyricLineElement.Start + wEnd;
							lastWord.Children = characters.ToArray ();
							characters = new List<LyricElement>();
							continue;
						case "C":
							enumerator.MoveNext ();
							// The character's Parent is whichever word was opened last, so a C
							// with no preceding W throws from Last().
							int charIndex = (int)enumerator.Current;
							enumerator.MoveNext ();
							float cStart = ((int)enumerator.Current) / 1000f;
							var character = new LyricElement () {
								Type = LyricElementType.Character,
								Index = characters.Count,
								Start = lyricLineElement.Start + cStart,
								Data = lyricLineElement.Data.Substring (charIndex, 1),
								Parent = words.Last()
							};
							if (characters.Count > 0) {
								character.Previous = characters.Last ();
								characters.Last ().Next = character;
							}
							characters.Add (character);
							continue;
						case "c":
							// Sets the end time of the most recently opened character.
							enumerator.MoveNext ();
							float cEnd = ((int)enumerator.Current) / 1000f;
							var lastCharacter = characters.Last ();
							lastCharacter.End = lyricLineElement.Start + cEnd;
							continue;
						}
					}
				}
			}
			return result.ToArray ();
		}

		/// <summary>
		/// Handles line-timed data. A W carries only a character index and a length, so every word
		/// starts at its line's start time.
		/// </summary>
		private static LyricElement[] UnpackType2Elements (MessagePackObjectDictionary lyricData)
		{
			var result = new List<LyricElement> ();
			IList<MessagePackObject> lines = lyricData ["lines"].AsList ();
			foreach (var line in lines.Select (l => l.AsDictionary ()).ToArray()) {
				LyricElement lyricLineElement = new LyricElement () {
					Type = LyricElementType.Line,
					Index = result.Count,
					Start = line ["start"].AsInt32 () / 1000f,
					Data = line ["text"].AsString ()
				};
				if (result.Count > 0) {
					lyricLineElement.Previous = result.Last ();
					result.Last ().Next = lyricLineElement;
				}
				result.Add (lyricLineElement);

				var words = new List<LyricElement>();
				var characters = new List<LyricElement>();
				using (var enumerator = line["events"].AsList().GetEnumerator()) {
					while (enumerator.MoveNext ()) {
						switch (enumerator.Current.AsString ()) {
						case "L":
							enumerator.MoveNext ();
							continue;
						case "l":
							enumerator.MoveNext ();
							lyricLineElement.End = lyricLineElement.Start + ((int)enumerator.Current) / 1000f;
							lyricLineElement.Children = words.ToArray();
							words = new List<LyricElement>();
							continue;
						case "W":
							enumerator.MoveNext ();
							int wCharIndex = (int)enumerator.Current;
							enumerator.MoveNext ();
							int wLength = (int)enumerator.Current;
							LyricElement word = new LyricElement() {
								Type = LyricElementType.Word,
								Index = words.Count,
								Start = lyricLineElement.Start,
								Data = lyricLineElement.Data.Substring(wCharIndex, wLength),
								Parent = lyricLineElement
							};
							if (words.Count > 0) {
								word.Previous = words.Last ();
								words.Last ().Next = word;
							}
							words.Add (word);
							// Create virtual characters for no time data mode (because we can not know where is start-end without music file)
							for (int i = 0; i < wLength; i++) {
								var character = new LyricElement () {
									Type = LyricElementType.Character,
									Index = i,
									Start = 0,
									Data = lyricLineElement.Data.Substring (wCharIndex + i, 1),
									Parent = words.Last()
								};
								if (characters.Count > 0) {
									character.Previous = characters.Last ();
									characters.Last ().Next = character;
								}
								characters.Add (character);
								var lastCharacter = characters.Last ();
								lastCharacter.End = 0;
							}
							continue;
						// Words do get an end time from w, measured from the line start like the
						// other times.
						case "w":
							enumerator.MoveNext ();
							float wEnd = ((int)enumerator.Current) / 1000f;
							var lastWord = words.Last ();
							lastWord.End = lyricLineElement.Start + wEnd;
							lastWord.Children = characters.ToArray ();
							characters = new List<LyricElement>();
							continue;
						}
					}
				}
			}
			return result.ToArray ();
		}

		/// <summary>
		/// Each entry is a plain string. These lines get only text, an index and neighbour links,
		/// with no times and no children.
		/// </summary>
		private static LyricElement[] UnpackType1Elements (MessagePackObjectDictionary lyricData)
		{
			var result = new List<LyricElement> ();
			IList<MessagePackObject> lines = lyricData ["lines"].AsList ();
			foreach (string line in lines.Select (l => l.AsString ()).ToArray()) {
				var lyricLineElement = new LyricElement () {
					Type = LyricElementType.Line,
					Index = result.Count,
					Data = line
				};
				if (result.Count > 0) {
					lyricLineElement.Previous = result.Last ();
					result.Last ().Next = lyricLineElement;
				}
				result.Add (lyricLineElement);
			}
			return result.ToArray ();
		}

		/// <summary>
		/// Only the first entry of the outer list is read. Within each beat list, element 0 is the
		/// time, element 2 the counts per bar and element 3 the count, while element 1 is not read.
		/// </summary>
		private static BeatInfo[] UnpackBeats (MessagePackObject beatData)
		{
			var result = new List<BeatInfo> ();

			MessagePackObject data = beatData.AsList () [0];
			foreach (IList<MessagePackObject> b in data.AsList().Select (b => b.AsList()).ToArray()) {
				result.Add(new BeatInfo() {
					Time = b[0].AsSingle(),
					CountsInBar = b[2].AsInt32(),
					Count = b[3].AsInt32()
				});
			}
			return result.ToArray ();
		}

		private static SegmentInfo[] UnpackSegments (MessagePackObject segmentData)
		{

			var result = new List<SegmentInfo>();
			var segments = segmentData.AsList();
			// A segment with several start frames produces one SegmentInfo per frame, and all of
			// them share its chorus flag and index.
			foreach (var s in segments.Select (s => s.AsDictionary()).ToArray()) {
				bool isChorus = s["chorus"].AsBoolean();
				int index = s["index"].AsInt32();
				// For example, segment_length 800 with start frame 1200 gives Start 12.0 and End
				// 12.0 + 8.0 - 1 = 19.0.
				float length = s["segment_length"].AsInt32() * 0.01f;
				IList<MessagePackObject> startFrames = s["start_frames"].AsList();
				foreach(float startTime in startFrames.Select(f => f.AsInt32() * 0.01f).ToArray()) {
					result.Add(new SegmentInfo() {
						IsChorus = isChorus,
						Index = index,
						Start = startTime,
						End = startTime + length - 1
					});
				}
			}
			return result.ToArray ();
		}

		/// <summary>
		/// A line counts as chorus when its midpoint lies inside any chorus segment, with both ends
		/// inclusive. For example, a line starting at 14.0 with Duration 2.0 has midpoint 15.0,
		/// which falls inside 12.0 to 19.0.
		/// </summary>
		private static void MarkChorusElements (LyricData data)
		{
			SegmentInfo[] segments = data.Segments.Where(segment => segment.IsChorus).ToArray();
			for (int d = 0; d < data.Lines.Length; d ++) {
				var line = data.Lines [d];
				float midTime = line.Start + line.Duration * 0.5f;
				line.IsChorus = segments.Any (segment => segment.Start <= midTime && midTime <= segment.End);
				// The flag spreads to every word and character of the line, so chorus lines and
				// their words must have Children set.
				if (line.IsChorus) {
					for (int w = 0; w < line.Children.Length; w ++) {
						var word = line.Children [w];
						word.IsChorus = true;
						for (int c = 0; c < word.Children.Length; c ++) {
							word.Children [c].IsChorus = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps only lines with non-whitespace text and relinks Previous and Next among the kept
		/// lines. The kept lines keep their old Index values.
		/// </summary>
		public void RemoveEmptyLines ()
		{
			List<LyricElement> elements = new List<LyricElement> ();
			for (int d = 0; d < Lines.Length; d ++) {
				var line = Lines[d];
				if (line.Data.Trim().Length > 0) {
					if(elements.Count > 0)
						elements.Last().Next = line;
					line.Previous = elements.Count == 0 ? null : elements.Last();
					line.Next = null;
					elements.Add(line);
				}
			}
			log.DebugFormat ("RemoveEmptyLines: {0} -> {1}", Lines.Length, elements.Count);
			Lines = elements.ToArray ();
		}

		/// <summary>
		/// Uses IsLowerOrConjunctions as the merge rule.
		/// </summary>
		public void CombineLines (bool skipEmptyLine = true)
		{
			CombineLines (IsLowerOrConjunctions, skipEmptyLine);
		}

		/// <summary>
		/// Needs at least one line, because Lines[0] is read first. Each line is either appended to
		/// the last kept line, when the condition holds, or kept as a new line. Chains therefore
		/// collapse: three lines that each satisfy the condition become one.
		/// </summary>
		public void CombineLines (Func<LyricElement, LyricElement, bool> condition, bool skipEmptyLine = true)
		{
			var elements = new List<LyricElement> ();
			LyricElement lastElement = Lines[0];

			for (int i = 0; i < Lines.Length; i++) {
				LyricElement element = Lines [i];

				if (skipEmptyLine && element.Data.Trim().Length == 0) {
					continue;
				}
				if (elements.Count == 0) {
					elements.Add (element);
					lastElement = element;
					continue;
				}

				if (condition.Invoke(lastElement, element)) {
					lastElement.Data = lastElement.Data + " " + element.Data;
					lastElement.End = element.End;
					var children = new List<LyricElement> (lastElement.Children);
					var lastWord = children.Last ();
					var lastCharacter = lastWord.Children.Last ();
					// The added space character starts and ends at the previous last character's
					// end, so it takes up no time.
					var spaceElement = new LyricElement() {
						Type = LyricElementType.Character,
						Index = lastCharacter.Index + 1,
						Start = lastCharacter.End,
						End = lastCharacter.End,
						Data = " ",
						IsChorus = lastCharacter.IsChorus,
						Parent = lastWord,
						Previous = lastCharacter
					};
					lastCharacter.Next = spaceElement;
					lastWord.Children = lastWord.Children.Concat (new LyricElement[]{ spaceElement }).ToArray ();
					lastWord.Data = lastWord.Data + " ";
					// The word chain continues across the join. Moved words are renumbered to
					// follow the existing ones, while the indexes of their characters are left as
					// they were.
					lastWord.Next = element.Children [0];
					element.Children [0].Previous = lastWord;
					for (int c = 0; c < element.Children.Length; c ++) {
						var word = element.Children [c];
						word.Index = children.Count;
						word.Parent = lastElement;
						children.Add (word);
					}
					lastElement.Children = children.ToArray ();
				} else {
					elements.Add (element);
					lastElement = element;
				}
			}
			// Rebuilds the links and the zero-based Index of the surviving lines after all merges
			// are done.
			for (int i = 0; i < elements.Count; i ++) {
				var element = elements [i];
				element.Previous = i <= 0 ? null : elements [i - 1];
				element.Next = i + 1 >= elements.Count ? null : elements [i + 1];
				element.Index = i;
			}
			Lines = elements.ToArray ();
		}

		private static readonly string[] CONJUNCTIONS = new string[]{"and", "that"};
		public static bool IsLowerOrConjunctions (LyricElement prev, LyricElement next)
		{
			if (next.Children.Length <= 0 || prev.Children.Length <= 0)
				return false;
			if ((prev.Data.Length >= 40) && !(next.Children.Length == 1))
				return false;
			if (Char.IsLower(next.Data[0]))
				return true;
			if (next.Children[0].Data.Trim() == "I") {
				string lastWord = prev.Children.Last ().Data.Trim ();
				// A previous last word that is blank after trimming has no last character, so it
				// fails the comma check.
				if (Array.IndexOf (CONJUNCTIONS, lastWord) != -1 || lastWord.ToCharArray ().LastOrDefault () == ',')
					return true;
			}
			return false;
		}

		/// <summary>
		/// Applies each line's own ToUpper in turn, and ToLower below does the same with ToLower.
		/// </summary>
		public void ToUpper ()
		{
			for (int i = 0; i < Lines.Length; i ++) {
				Lines [i].ToUpper ();
			}
		}

		public void ToLower ()
		{
			for (int i = 0; i < Lines.Length; i ++) {
				Lines [i].ToLower ();
			}
		}

		/// <summary>
		/// Reads Lines.Length, so Lines must be set.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("[LyricData: Type={0}, Artist=\"{1}\", Title=\"{2}\", Album=\"{3}\", Duration={4}, Motion={5}, Language={6}, Lines.Length={7}, PetitLyricsId={8}, SongleId={9}, License={10}, Writer={11}, Publisher={12}]", 
				Type, Artist, Title, Album, Duration, Motion, Language, Lines.Length, PetitLyricsId, SongleId, License, Writer, Publisher);
		}
	}
}
