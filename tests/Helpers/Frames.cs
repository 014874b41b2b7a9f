using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LyricSpeaker.Tests
{
	/// <summary>
	/// Drives the engine's frame loop with a fixed step, as the player does in real time.
	/// </summary>
	public static class Frames
	{
		public const float Step = 1f / 30f;

		public static void Run(float seconds, Action eachFrame = null)
		{
			for (float t = 0; t < seconds; t += Step)
			{
				EngineLoop.Step(Step);
				eachFrame?.Invoke();
			}
		}

		public static void Once()
		{
			EngineLoop.Step(Step);
		}
	}
}
