/*
 * Tests Timer against frames stepped in game time from a reset engine loop. Timeouts fire once
 * when due unless cleared first. Intervals repeat until cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests
{
	public class TimerTests
	{
		public TimerTests()
		{
			EngineLoop.Reset();
		}

		[Fact]
		public void TimeoutsFireOnceWhenDueUnlessCleared()
		{
			var fired = new List<string>();
			int a = Timer.SetTimeout(0.2f, () => fired.Add("a"));
			int b = Timer.SetTimeout(0.1f, () => fired.Add("b"));
			int c = Timer.SetTimeout(0.1f, () => fired.Add("c"));
			Timer.ClearTimeout(c);
			// Clearing an ID that was never issued, or one already fired, has no effect.
			Timer.ClearTimeout(-1);
			Frames.Run(0.05f);
			Assert.Empty(fired);
			Frames.Run(0.1f);
			Assert.Equal(new[] { "b" }, fired);
			Timer.ClearTimeout(b);
			Frames.Run(0.5f);
			Assert.Equal(new[] { "b", "a" }, fired);
		}

		[Fact]
		public void IntervalsRepeatUntilCleared()
		{
			int count = 0;
			int id = Timer.SetInterval(0.1f, () => count++);
			// Over 0.35 s a 0.1 s interval fires at 0.1, 0.2 and 0.3, giving 3 calls.
			Frames.Run(0.35f);
			Assert.Equal(3, count);
			Timer.ClearInterval(id);
			Frames.Run(0.5f);
			Assert.Equal(3, count);
		}
	}
}
