/*
 * Plain line motion: all words in one row, sliding in together when the first word starts.
 */
namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// 歌詞を一行のまま流し込む
	/// </summary>
	class Motion1B : MotionGroups
	{
		public Motion1B() : base(1, false, false) {}
	}
}
