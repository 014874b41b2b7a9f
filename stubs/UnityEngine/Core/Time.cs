// Stand-in for the Unity engine: Time (advanced only by EngineLoop.Step, never by the wall clock).
namespace UnityEngine
{
	public static class Time
	{
		static double s_time, s_unscaledTime;
		static float s_deltaTime, s_timeScale = 1f;
		static int s_frameCount;

		public static float time => (float)s_time;
		public static float deltaTime => s_deltaTime;
		public static float unscaledTime => (float)s_unscaledTime;
		/// <summary>
		/// This equals unscaledTime and changes only when Advance runs; Unity's value follows the
		/// real clock, even within a frame.
		/// </summary>
		public static float realtimeSinceStartup => (float)s_unscaledTime;
		public static int frameCount => s_frameCount;

		public static float timeScale
		{
			get => s_timeScale;
			set
			{
				if (value < 0f)
				{
					Debug.LogError("Time.timeScale can't be negative; it stays " + s_timeScale + ".");
					return;
				}
				s_timeScale = value;
			}
		}

		internal static double timeExact => s_time;

		internal static void Advance(float unscaledDelta)
		{
			s_frameCount++;
			s_unscaledTime += unscaledDelta;
			s_deltaTime = unscaledDelta * s_timeScale;
			s_time += s_deltaTime;
		}
	}
}
