using UnityEngine;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Tough
{
	public class ToughLine : Tough
	{
		/// <summary>
		/// Each word starts 0.2 after the previous one: the first at 0, the third at 0.4.
		/// </summary>
		protected override void OnLineStart(object sender, LyricEventArgs ev)
		{
			base.OnLineStart(sender, ev);

			var delay = 0f;
			foreach (var word in ev.Element.Children)
			{
				DelayedOnWordStart(sender, word, delay);
				delay += 0.2f;
			}
		}

		/// <summary>
		/// The delayed calls above start the words, so the sequencer's word starts are not used.
		/// </summary>
		protected override void OnWordStart(object sender, LyricEventArgs ev)
		{
		}

		void DelayedOnWordStart(object sender, LyricElement word, float delay)
		{
			LeanTween.delayedCall(gameObject, delay, () => base.OnWordStart(sender, new LyricEventArgs { Element = word }));
		}
	}
}
