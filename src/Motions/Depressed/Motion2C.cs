/*
 * Plain line motion: up to two rows, each word sliding in separately as it starts.
 */
namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// 二段に分けて単語ごとに流し込む
	/// </summary>
	class Motion2C : MotionGroups
	{
		public Motion2C() : base(2, true, false) {}
	}
}
