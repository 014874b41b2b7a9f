/*
 * Holds the event offset that Happy assigns to its Sequencer.
 */
namespace LyricSpeaker.Motions.Happy
{
	public class HpyConf
	{
		public HpyConf ()
		{
		}

		public static float eventOffset = 0.5f;
	}
}
