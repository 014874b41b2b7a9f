/*
 * Plain line motion: up to three rows, the middle row sliding in from the opposite side.
 */
namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// 三段を交互に両側から流し込む
	/// </summary>
	class Motion3B : MotionGroups
	{
		public Motion3B() : base(3, false, true) {}
	}
}
