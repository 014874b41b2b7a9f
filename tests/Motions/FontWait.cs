using System.Threading;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Tests.Motions
{
	/// <summary>
	/// Fonts are built on a worker thread in real time: waits for the motion's loaders with frames
	/// of no time, so no song time passes.
	/// </summary>
	public static class FontWait
	{
		public static void Loaded()
		{
			for (int i = 0; i < 1000 && Object.FindObjectsOfType<SDFFontLoader>().Length > 0; i++)
			{
				Thread.Sleep(5);
				EngineLoop.Step(0f);
			}
		}
	}
}
