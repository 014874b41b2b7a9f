/*
 * Plain line motion: up to two rows, each sliding in whole from the same side.
 */
namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// 二段に分けて流し込む
	/// </summary>
	class Motion2A : MotionGroups
	{
		public Motion2A() : base(2, false, false) {}
	}
}
