using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Tests
{
	/// <summary>
	/// Makes a motion as MainController.StartMotionLayer does (Compositor.Add, Init, CurrentTime), waits
	/// without song time passing until its fonts are built (a worker thread, in real time), then plays it
	/// frame by frame, handing it the song time each frame and gathering logged exceptions.
	/// </summary>
	public sealed class MotionRun : IDisposable
	{
		public LyricLayer Layer { get; private set; }
		public List<string> Exceptions { get; } = new List<string>();
		public float SongTime { get; private set; }

		public MotionRun(Type type, LyricData data, float startTime = 0f)
		{
			Fonts.Init();
			Application.logMessageReceived += OnLog;
			var compositor = new GameObject("Main").AddComponent<Compositor>();
			Layer = (LyricLayer)compositor.Add(type, string.Format("Lyric ({0})", data.Title));
			Layer.Init(data);
			SongTime = startTime;
			Layer.CurrentTime = SongTime;
			for (int i = 0; i < 1000 && UnityEngine.Object.FindObjectsOfType<SDFFontLoader>().Length > 0; i++)
			{
				Thread.Sleep(5);
				EngineLoop.Step(0f);
			}
		}

		public void Play(float seconds, Action<float> eachFrame = null)
		{
			Frames.Run(seconds, () =>
			{
				SongTime += Frames.Step;
				Layer.CurrentTime = SongTime;
				eachFrame?.Invoke(SongTime);
			});
		}

		/// <summary>The Data of every live LyricTextMesh element (lines, words, characters): the lyric text shown now.</summary>
		public static List<string> Texts()
		{
			return UnityEngine.Object.FindObjectsOfType<LyricTextMeshElement>().Where(e => e.Element != null).Select(e => e.Element.Data).ToList();
		}

		private void OnLog(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception)
				Exceptions.Add(condition + "\n" + stackTrace);
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			EngineLoop.Reset();
		}
	}
}
