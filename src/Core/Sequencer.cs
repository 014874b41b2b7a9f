/*
 * Turns lyric timing data into one time-ordered list of events and replays them as C# events as
 * the game clock advances. The constructor builds the list once through BuildEvents, which merges
 * line, word and character start and end events with beat and chorus-segment events. Update is
 * meant to be called repeatedly and dispatches each event whose time has passed. It tracks the
 * active line through _currentLineIndex, which CallEventHandler sets on LineStart and clears on
 * LineEnd, and after a backward jump of more than one second it finds its place again with a
 * binary search.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using log4net;
using LyricSpeaker.Core;

namespace LyricSpeaker.Core
{
	/// <summary>
	/// Only some properties are filled per event: Element for line, word and character events, Beat
	/// for beat events, Segment for segment events.
	/// </summary>
	public class LyricEventArgs : EventArgs
	{
		public LyricEventType Type { get; internal set; }
		public float Time { get; internal set; }
		public LyricElement Element { get; internal set; }
		public BeatInfo Beat { get; internal set; }
		public SegmentInfo Segment { get; internal set; }

		public override string ToString()
		{
			return string.Format("[LyricEvent Type={0}, Time={1}, Element={2}]", Type, Time, Element);
		}
	}

	public class Sequencer
	{
		public delegate void LyricEventHandler(object sender, LyricEventArgs e);

		public event LyricEventHandler SegmentStart;
		public event LyricEventHandler SegmentEnd;
		public event LyricEventHandler LineStart;
		public event LyricEventHandler LineEnd;
		public event LyricEventHandler WordStart;
		public event LyricEventHandler WordEnd;
		public event LyricEventHandler CharacterStart;
		public event LyricEventHandler CharacterEnd;
		public event LyricEventHandler Beat;

		private readonly List<LyricEventArgs> _events;

		private int _nextEventIndex;
		private float _startTime;
		private float _previousUpdateTime;
		private int _currentLineIndex;
		private bool _beatDispatched;

		public float Offset { get; set; }

		/// <summary>
		/// The getter leaves out Offset, although Update adds it.
		/// </summary>
		public float CurrentTime
		{
			get
			{
				return Time.time - _startTime;
			}
			set
			{
				// Requests within 0.1 seconds are ignored, so small corrections do not move the
				// clock; with CurrentTime at 10.0, setting 10.05 changes nothing, while setting 12
				// makes _startTime equal Time.time minus 12.
				if (Mathf.Abs(CurrentTime - value) > 0.1)
				{
					_startTime = Time.time - value;
				}
			}
		}

		public Sequencer(LyricData data)
		{
			_events = BuildEvents(data);
			Reset();
		}

		public void Reset()
		{
			_nextEventIndex = 0;
			_startTime = Time.time;
			_previousUpdateTime = 0.0f;
			// -1 means no line is active.
			_currentLineIndex = -1;
			Offset = 0.0f;
		}

		public void Update()
		{
			var currentTime = Time.time - _startTime + Offset;

			_beatDispatched = false;

			// Only a backward jump of more than one second reseeks; with 30.0 last time and 28.5
			// now, the difference is -1.5 and this runs, while smaller backward steps simply
			// dispatch nothing until time catches up.
			if (currentTime - _previousUpdateTime < -1.0f)
			{
				// Current time is too past. Abort current line
				if (_currentLineIndex != -1)
				{
					// Flushes the rest of the open line up to and including its LineEnd, whatever
					// their times, so listeners still get the end events of the interrupted line.
					while (_nextEventIndex < _events.Count)
					{
						var ev = _events[_nextEventIndex++];
						CallEventHandler(ev);
						if (ev.Type == LyricEventType.LineEnd)
							break;
					}
				}

				// Search for index of closest event and line
				_nextEventIndex = FindNextEventIndexAtTime(currentTime);
				_currentLineIndex = FindLineIndexAtTime(currentTime);

				// If the line at current time found, skip it to the end
				if (_currentLineIndex != -1)
				{
					// The line found at the new time is skipped without dispatching, up to its
					// LineEnd, so it is not started partway through.
					while (_nextEventIndex < _events.Count)
					{
						var ev = _events[_nextEventIndex++];
						if (ev.Type == LyricEventType.LineEnd)
							break;
					}
				}
			}

			// Dispatch succeeded events up to current time
			if (_currentLineIndex != -1)
			{
				// Stops after a LineEnd so the waiting search below can run before any further
				// events are sent.
				while (_nextEventIndex < _events.Count && _events[_nextEventIndex].Time <= currentTime)
				{
					var ev = _events[_nextEventIndex++];
					CallEventHandler(ev);
					if (ev.Type == LyricEventType.LineEnd)
						break;
				}
			}

			// If current line is not found yet, search for the event at current time. (for waiting)
			if (_currentLineIndex == -1)
			{
				int newLineIndex = -1;
				// Looks through due events without dispatching; when a LineStart and its matching
				// LineEnd are both already past, the index jumps beyond that LineEnd, so a line
				// that fully elapsed is skipped instead of replayed in a burst.
				for (int i = _nextEventIndex; i < _events.Count && _events[i].Time <= currentTime; i++)
				{
					var ev = _events[i];
					switch (ev.Type)
					{
						case LyricEventType.LineStart:
							newLineIndex = ev.Element.Index;
							break;
						case LyricEventType.LineEnd:
							if (ev.Element.Index == newLineIndex)
							{
								_nextEventIndex = i + 1;
							}
							break;
					}
				}
			}

			// A LineStart sent here sets _currentLineIndex through CallEventHandler, so the next
			// Update takes the active-line path.
			while (_nextEventIndex < _events.Count && _events[_nextEventIndex].Time <= currentTime)
			{
				var ev = _events[_nextEventIndex++];
				CallEventHandler(ev);
			}

			_previousUpdateTime = currentTime;
		}

		private void CallEventHandler(LyricEventArgs ev)
		{
			switch (ev.Type)
			{
				case LyricEventType.SegmentStart:
					DispatchEvent(SegmentStart, ev);
					break;
				case LyricEventType.LineStart:
					_currentLineIndex = ev.Element.Index;
					DispatchEvent(LineStart, ev);
					break;
				case LyricEventType.WordStart:
					DispatchEvent(WordStart, ev);
					break;
				case LyricEventType.CharacterStart:
					DispatchEvent(CharacterStart, ev);
					break;
				case LyricEventType.CharacterEnd:
					DispatchEvent(CharacterEnd, ev);
					break;
				case LyricEventType.WordEnd:
					DispatchEvent(WordEnd, ev);
					break;
				case LyricEventType.LineEnd:
					_currentLineIndex = -1;
					DispatchEvent(LineEnd, ev);
					break;
				case LyricEventType.SegmentEnd:
					DispatchEvent(SegmentEnd, ev);
					break;
				case LyricEventType.Beat:
					// _beatDispatched is cleared at the start of each Update, so at most one Beat
					// is raised per Update even if several beats are due.
					if (!_beatDispatched)
					{
						DispatchEvent(Beat, ev);
						_beatDispatched = true;
					}
					break;
				}
		}


		private void DispatchEvent(LyricEventHandler eventHandler, LyricEventArgs e)
		{
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		private List<LyricEventArgs> BuildEvents(LyricData data)
		{
			var lineEvents = new List<LyricEventArgs>();
			if (data.Type == LyricType.CharacterSync)
			{
				for (int i = 0; i < data.Lines.Length; i++)
				{
					var line = data.Lines[i];
					lineEvents.Add(new LyricEventArgs { Type = LyricEventType.LineStart, Time = line.Start, Element = line });
					for (int j = 0; j < line.Children.Length; j++)
					{
						var word = line.Children[j];
						lineEvents.Add(new LyricEventArgs { Type = LyricEventType.WordStart, Time = word.Start, Element = word });
						for (int k = 0; k < word.Children.Length; k++)
						{
							var character = word.Children[k];
							lineEvents.Add(new LyricEventArgs { Type = LyricEventType.CharacterStart, Time = character.Start, Element = character });
							lineEvents.Add(new LyricEventArgs { Type = LyricEventType.CharacterEnd, Time = character.End, Element = character });
						}
						lineEvents.Add(new LyricEventArgs { Type = LyricEventType.WordEnd, Time = word.End, Element = word });
					}
					lineEvents.Add(new LyricEventArgs { Type = LyricEventType.LineEnd, Time = line.End, Element = line });
				}
			}
			else if (data.Type == LyricType.LineSync)
			{
				for (int i = 0; i < data.Lines.Length; i++)
				{
					var line = data.Lines[i];
					lineEvents.Add(new LyricEventArgs { Type = LyricEventType.LineStart, Time = line.Start, Element = line });
					lineEvents.Add(new LyricEventArgs { Type = LyricEventType.LineEnd, Time = line.End, Element = line });
				}
			}

			var beatEvents = new List<LyricEventArgs>();
			if (data.Beats != null)
			{
				for (int i = 0; i < data.Beats.Length; i++)
				{
					var beat = data.Beats[i];
					beatEvents.Add(new LyricEventArgs { Type = LyricEventType.Beat, Time = beat.Time, Beat = beat });
				}
				// Segments are only read when Beats is present, and only chorus segments become
				// events.
				for (int i = 0; data.Segments != null && i < data.Segments.Length; i++)
				{
					var segment = data.Segments[i];
					if (segment.IsChorus)
					{
						beatEvents.Add(new LyricEventArgs { Type = LyricEventType.SegmentStart, Time = segment.Start, Segment = segment });
						beatEvents.Add(new LyricEventArgs { Type = LyricEventType.SegmentEnd, Time = segment.End, Segment = segment });
					}
				}
				// Equal times sort by event type order; otherwise by time.
				beatEvents.Sort((a, b) => a.Time.Equals(b.Time) ? a.Type - b.Type : a.Time.CompareTo(b.Time));
			}

			var merged = new List<LyricEventArgs>();
			// Standard two-list merge; on equal times the beat list goes first because the test is
			// strict, so a beat at 5.0 precedes a line event at 5.0.
			for (int i = 0, j = 0; i < lineEvents.Count || j < beatEvents.Count;)
			{
				if (i == lineEvents.Count)
					merged.Add(beatEvents[j++]);
				else if (j == beatEvents.Count)
					merged.Add(lineEvents[i++]);
				else if (lineEvents[i].Time < beatEvents[j].Time)
					merged.Add(lineEvents[i++]);
				else
					merged.Add(beatEvents[j++]);
			}

			return merged;
		}

		// binary search
		private int FindNextEventIndexAtTime(float time)
		{
			// Times before the first event return 0 and times after the last return Count;
			// otherwise the range narrows until i and j are adjacent. With event times 1, 2, 3, 4
			// and time 2.5, k moves 1, 2, 1 and the result is 2.
			if (time < _events[0].Time)
				return 0;
			if (time > _events.Last().Time)
				return _events.Count;
			int i = 0;
			int j = _events.Count - 1;
			int k = (i + j) / 2;
			while (j - i > 1)
			{
				if (_events[k].Time > time)
					j = k;
				else
					i = k;
				k = (i + j) / 2;
			}
			return k + 1;
		}

		private int FindLineIndexAtTime(float time)
		{
			// Walks back from the last due event: a LineStart reached first means time falls
			// inside that line, a LineEnd means it falls between lines.
			for (int i = FindNextEventIndexAtTime(time) - 1; i >= 0; i--)
			{
				var ev = _events[i];
				switch (ev.Type)
				{
					case LyricEventType.LineStart:
						return ev.Element.Index;
					case LyricEventType.LineEnd:
						return -1;
				}
			}
			return -1;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(Sequencer));

		[Conditional("UNITY_EDITOR")]
		public void Dump()
		{
			// Logs at most the first 100 events; because of the Conditional attribute, calls to
			// Dump are omitted from builds where UNITY_EDITOR is not defined.
			for (int i = 0; i < 100 && i < _events.Count; i++)
			{
				log.Debug(_events[i]);
			}
		}
	}
}
