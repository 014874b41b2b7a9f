namespace LyricSpeaker.Audio
{
	/*
		Frequency band layouts; each value indexes a row of MicrophoneInput's band tables
		(4, 4, 8, 10, 26 and 31 bands).
	*/
	public enum BandType
	{
		/// <summary>
		/// Order matters: moving a value changes which band table row it selects.
		/// </summary>
		FourBand,
		FourBandVisual,
		EightBand,
		TenBand,
		TwentySixBand,
		ThirtyOneBand
	}
}
