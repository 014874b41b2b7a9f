/*
 * Plain line motion: one row, each word sliding in by itself as it starts.
 */
namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// 単語ごとに流し込む
	/// </summary>
	class Motion1C : MotionGroups
	{
		public Motion1C() : base(1, true, false) {}
	}
}
