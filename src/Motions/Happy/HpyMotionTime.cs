namespace LyricSpeaker.Motions.Happy
{
	/// <summary>
	/// Staggers count items inside time: each item's tween lasts anm (time × rate) and starts delay
	/// after the previous one, so the last one ends at total.
	/// </summary>
	internal class HpyMotionTime
	{
		public float total;
		public float anm;
		public float delay;

		public HpyMotionTime (float time, float rate, int count)
		{
			total = time;
			anm = time * rate;
			delay = count > 1 ? (time - anm) / (count - 1) : 0f;
		}
	}
}
