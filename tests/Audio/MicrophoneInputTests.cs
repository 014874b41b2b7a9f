using System;
using System.IO;
using LyricSpeaker.Audio;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Audio
{
	public class MicrophoneInputTests
	{
		[Fact]
		public void LevelsAndLoudnessComeFromTheSameRecordedFrame()
		{
			EngineLoop.Reset();
			var bytes = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "spectrum.bin"));
			var spectrum = new float[bytes.Length / 4];
			Buffer.BlockCopy(bytes, 0, spectrum, 0, bytes.Length);
			new GameObject("Audio").AddComponent<MicrophoneInput>();

			// 0.075 s at 60 recorded frames a second is frame 4 (4.5), the only one whose first bin is 1.
			EngineLoop.Step(0.075f);

			// The lowest of the 31 bands reads the first bin of the current frame alone.
			Assert.Equal(31, MicrophoneInput.Levels.Length);
			Assert.Equal(spectrum[4 * 1024], MicrophoneInput.Levels[0]);
			// Frame 4 of the shipped loudness.bin is its peak, 1.
			Assert.Equal(1f, MicrophoneInput.Loudness);
		}
	}
}
