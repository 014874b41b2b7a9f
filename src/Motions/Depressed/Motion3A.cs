/*
 * Plain line motion: up to three rows, each sliding in whole from one side.
 */
namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// 三段に分けて流し込む
	/// </summary>
	class Motion3A : MotionGroups
	{
		public Motion3A() : base(3, false, false) {}
	}
}
