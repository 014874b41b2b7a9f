using System.Collections.Generic;
using System.Linq;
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
			float pulse = 1;
			var shown = Play(typeof(Relax), data, 0.5f, relax =>
			{
				inverted.Add(relax.InvertEffect.enabled);
				pulse = Mathf.Max(pulse, relax.GetComponentInChildren<ParticleSystem>().transform.localScale.x);
			});

			Assert.Subset(shown, new HashSet<string>(Words(data)));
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
	}
}
