/*
 * Line-synced lyrics have no word events, so each line start replays its words: once the base has
 * set up the line, each child word is passed to OnWordStart by a delayed call, 0.2 s apart.
 */
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Relax
{
    /// <summary>
    /// RELAX MODE for line-synced lyrics, which have no word events.
    /// </summary>
    public class RelaxLine : RelaxBase
    {
        protected override void OnLineStart(object sender, LyricEventArgs ev)
        {
            // Runs first so the SubMotion and the line's mesh exist before any word reaches them.
            base.OnLineStart(sender, ev);

            var delay = 0f;
            foreach (var word in ev.Element.Children)
            {
                DelayedOnWordStart(sender, word, delay);
                // With words a, b and c, the calls fall 0, 0.2 and 0.4 seconds after the line
                // start.
                delay += 0.2f;
            }
        }

        void DelayedOnWordStart(object sender, LyricElement word, float delay)
        {
            LeanTween.delayedCall(gameObject, delay, () => OnWordStart(sender, new LyricEventArgs { Element = word }));
        }
    }
}
