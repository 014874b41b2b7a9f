using System;
using System.IO;
using System.Linq;
using LyricSpeaker.Audio;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Audio
{
	public class MicrophoneInputTests
	{
		[Fact]
		public void LevelsComeFromTheShippedSpectrum()
		{
			EngineLoop.Reset();
			var bytes = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "spectrum.bin"));
			var spectrum = new float[bytes.Length / 4];
			Buffer.BlockCopy(bytes, 0, spectrum, 0, bytes.Length);
			new GameObject("Audio").AddComponent<MicrophoneInput>();

			Frames.Once();

			// The lowest of the 31 bands reads the first bin of the current frame alone.
			Assert.Equal(31, MicrophoneInput.Levels.Length);
			Assert.True(MicrophoneInput.Levels[0] > 0f);
			Assert.Contains(MicrophoneInput.Levels[0], Enumerable.Range(0, spectrum.Length / 1024).Select(f => spectrum[f * 1024]));
		}
	}
}
