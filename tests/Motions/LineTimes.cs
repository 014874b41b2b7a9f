using System.Collections.Generic;
using System.Linq;
using LyricSpeaker.Core;
using UnityEngine;

namespace LyricSpeaker.Tests.Motions
{
	public static class LineTimes
	{
		/// <summary>
		/// Plays the whole song; for each line, the song times its text was first and last shown, the
		/// names of the objects the layer made, and the layers the overlay cameras cull.
		/// </summary>
		public static (float[] first, float[] last, List<string> exceptions) Play(System.Type type, LyricData data, HashSet<string> made = null, HashSet<int> overlayLayers = null, System.Action<MotionRun, float> eachFrame = null)
		{
			EngineLoop.Reset();
			using (var run = new MotionRun(type, data))
			{
				var lines = data.Lines;
				float[] first = lines.Select(l => float.NaN).ToArray(), last = (float[])first.Clone();
				run.Play(data.Duration + 3f, t =>
				{
					var texts = MotionRun.Texts().Select(s => s.Trim()).ToList();
					for (int i = 0; i < lines.Length; i++)
						if (texts.Contains(lines[i].Data.Trim()))
						{
							if (float.IsNaN(first[i]))
								first[i] = t;
							last[i] = t;
						}
					foreach (Transform child in run.Layer.transform)
						made?.Add(child.name);
					foreach (var camera in Object.FindObjectsOfType<Camera>().Where(c => c != run.Layer.Camera))
						overlayLayers?.Add(camera.cullingMask);
					eachFrame?.Invoke(run, t);
				});
				return (first, last, run.Exceptions);
			}
		}
	}
}
