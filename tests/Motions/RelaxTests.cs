/*
 * Runs the Relax motions with a microphone input object in the scene and checks that their words
 * show as lines start. Each frame, it collects every word element at full alpha; one test also
 * samples the invert effect and the particle scale. The last test reads the private _motion field
 * by reflection to pin the chosen motion, and counts how often the invert effect toggles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LyricSpeaker.Audio;
using LyricSpeaker.Core;
using LyricSpeaker.Motions.Relax;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Motions
{
	public class RelaxTests
	{
		public RelaxTests()
		{
			EngineLoop.Reset();
			Random.InitState(3);
			// MainController carries the microphone input the particles follow.
			new GameObject("Audio").AddComponent<MicrophoneInput>();
		}

		/// <summary>Plays the motion and returns the words that were ever fully shown.</summary>
		static HashSet<string> Play(System.Type motion, LyricData data, float lead, System.Action<RelaxBase> eachFrame = null)
		{
			var shown = new HashSet<string>();
			var first = Song.FirstShown(motion, data, MotionRun.Texts, (run, t) =>
			{
				// Only word-type elements count, and their text is trimmed so it compares with
				// Words.
				shown.UnionWith(Object.FindObjectsOfType<LyricTextMeshElement>()
					.Where(e => e.Element.Type == LyricElementType.Word && e.Alpha >= 0.99f).Select(e => e.Element.Data.Trim()));
				eachFrame?.Invoke((RelaxBase)run.Layer);
			});
			Song.AssertShownAsLinesStart(data, first, lead);
			return shown;
		}

		static string[] Words(LyricData data)
		{
			return data.Lines.SelectMany(l => l.Children).Select(w => w.Data.Trim()).ToArray();
		}

		[Fact]
		public void RelaxBringsInEachWordOnItsWordEventInGroupsThatInvertWithParticlesOnTheBeat()
		{
			var data = Lyrics.Load(Lyrics.CharacterSync(Song.Lines(12)).WithStructure(500, 200, new[] { 20000, 15000 }));
			var inverted = new HashSet<bool>();
			// Starts at 1, so pulse > 1 holds only if some frame scaled the particles above 1.
			float pulse = 1;
			var shown = Play(typeof(Relax), data, 0.5f, relax =>
			{
				inverted.Add(relax.InvertEffect.enabled);
				pulse = Mathf.Max(pulse, relax.GetComponentInChildren<ParticleSystem>().transform.localScale.x);
			});

			Assert.Subset(shown, new HashSet<string>(Words(data)));
			// Two entries mean the effect was seen both enabled and disabled.
			Assert.Equal(2, inverted.Count);
			Assert.True(pulse > 1);
		}

		[Fact]
		public void RelaxLineBringsInTheWordsOfLineSyncedLyricsOneAfterAnother()
		{
			var data = Lyrics.Load(Lyrics.LineSync(Song.Lines(12)));
			var shown = Play(typeof(RelaxLine), data, 0.5f);

			Assert.Subset(shown, new HashSet<string>(Words(data)));
		}

		[Fact]
		public void MotionUpFlipsTheInvertEffectForEachLineThatStartsAfterTheOneBeforeHasFadedOut()
		{
			// One group (gaps under 3 s); each line has faded 1 s after its end, before the next starts.
			var data = Lyrics.Load(Lyrics.CharacterSync(new Lyrics.Line(2000, 1500, "One two"), new Lyrics.Line(5500, 1500, "Three four"),
				new Lyrics.Line(9000, 1500, "Five six")));
			Random.InitState(4); // the group plays MotionUp
			int flips = 0;
			using (var run = new MotionRun(typeof(Relax), data))
			{
				var invert = ((RelaxBase)run.Layer).InvertEffect;
				bool enabled = invert.enabled;
				// A flip is counted whenever the enabled state differs from the last one seen,
				// starting from the state read before play.
				run.Play(12f, t => { if (invert.enabled != enabled) { flips++; enabled = invert.enabled; } });
				Assert.IsType<MotionUp>(typeof(RelaxBase).GetField("_motion", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(run.Layer));
				Assert.Empty(run.Exceptions);
			}
			Assert.Equal(3, flips);
		}
	}
}
