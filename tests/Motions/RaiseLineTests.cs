/*
 * Plays RaiseLine over eight line-synced lines. It checks that each line first shows up to 1 s
 * before its start, and that one wait screen faces the camera in the middle of the long gap but is
 * gone during the next line.
 */
using System.Linq;
using LyricSpeaker.Motions.RaiseLine;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class RaiseLineTests
	{
		public RaiseLineTests()
		{
			EngineLoop.Reset();
			Random.InitState(7);
		}

		[Fact]
		public void ShowsEachLineAsItStartsAndFillsALongGapWithAWaitScreenTheCameraFaces()
		{
			var data = Lyrics.Load(Lyrics.LineSync(Song.Lines(8)));
			// Song.Lines leaves 7 s after line 3.
			var gap = data.Lines[3];
			bool waitFaced = false, waitAfter = false;
			var first = Song.FirstShown(typeof(RaiseLine), data, MotionRun.Texts, (run, t) =>
			{
				var waits = run.Layer.GetComponentsInChildren<WaitMotion>().Where(w => w.gameObject.activeInHierarchy).ToList();
				// Only one frame tests the gap's midpoint: the frame whose time lies within half a
				// step of it.
				if (Mathf.Abs(t - (gap.End + gap.Next.Start) / 2) < Frames.Step / 2)
					waitFaced = waits.Count == 1 && Vector3.Angle(waits[0].transform.forward, run.Layer.Camera.transform.forward) < 1;
				if (t > gap.Next.Start && t < gap.Next.End)
					waitAfter |= waits.Count > 0;
			});

			Song.AssertShownAsLinesStart(data, first, 1f);
			Assert.True(waitFaced);
			Assert.False(waitAfter);
		}
	}
}
