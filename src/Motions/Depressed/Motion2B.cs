/*
 * Plain line motion: up to two rows, the second row sliding in from the opposite side.
 */
namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// 二段を左右（上下）から流し込む
	/// </summary>
	class Motion2B : MotionGroups
	{
		public Motion2B() : base(2, false, true) {}
	}
}
