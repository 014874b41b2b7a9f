/*
 * Wraps the Sequencer passed to the constructor, forwarding reads and writes of Offset and reads
 * of CurrentTime to it.
 */
using UnityEngine;
using LyricSpeaker.Core;

public class SequencerFacade
{
    protected Sequencer _sequencer;

    public SequencerFacade(Sequencer sequencer)
    {
        _sequencer = sequencer;
    }

    public float Offset
    {
        get { return _sequencer.Offset; }
        set { _sequencer.Offset = value; }
    }

    public float CurrentTime
    {
        get { return _sequencer.CurrentTime; }
    }
}
