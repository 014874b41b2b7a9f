using System;
using System.IO;
using UnityEngine;


namespace LyricSpeaker.Audio
{   

	/*
		Provides a spectrum for visualization from preloaded spectrum and loudness data.
		Gives audio levels and volume information for each freq range with different fall speed.
	*/
	[RequireComponent(typeof(AudioSource))]
	public class MicrophoneInput : MonoBehaviour
	{	
		const float TARGET_BPM = 71.99f;
		const int NUM_FRAMES = 1151;

		static MicrophoneInput instance;

		private int numberOfSamples = 1024; 		//size of the spectrum data, choose among Unity power of 2 sample values
		private BandType bandType = BandType.ThirtyOneBand; //Frequency repartition on a log scale, see BandType enum for details
		private float fallSpeed = 0.08f; 	//The fall speed for the audio peak value. level - fallspeed is the new lowered level then. should be < 0.3
		private float sensibility = 12f; 	//sensibility for the Mean function, The lower it is, the slower the spectrum level is decreasing. should be < 20

		private float[] rawOutput; 	        // Output spectrum buffer

		private float[] rawSpectrum; 		// Spectrum data buffer

		private float[] rawSpectrumRecorded; // Preloaded spectrum data

		private float[] levels; 			  // Levels for each freq. range buffer

		private float[] peakLevels; 		  // PeakValues for each freq. range buffer

		private float[] meanLevels; 		  // MeanValues for each freq. range buffer

		private float loudness 	= 0f;		  // Approximation of perceived loudness
		
		private AudioSource	audio;		  // Audio

		private float[] loudnessRecorded; // Rreloaded approximation of perceived loudness

		private float time;

		private float bpm = TARGET_BPM;

		// Properties

		public static int NumberOfSamples { 
			get {
				return instance.numberOfSamples;				
			}
			set {
				instance.numberOfSamples = value;				
			}
		}

		public static BandType BandType { 
			get {
				return instance.bandType;				
			}
			set {
				instance.bandType = value;				
			}
		}

		public static float FallSpeed { 
			get {
				return instance.fallSpeed;				
			}
			set {
				instance.fallSpeed = value;				
			}
		}

		public static float Sensibility { 
			get {
				return instance.sensibility;				
			}
			set {
				instance.sensibility = value;				
			}
		}
		
		// Return new unfiltred buffer of output spectrum
		public static float[] RawOutput {
			get {
				return instance.rawOutput;				
			}
		}
		
		// Return new unfiltred buffer of spectrum
		public static float[] RawSpectrum {
			get {
				return instance.rawSpectrum;				
			}
		}

		// return levels frequency repartition
		public static float[] Levels {
			get {
				return instance.levels;				
			}
		}

		// return levels with fall down  
		public static float[] PeakLevels {
			get {
				return instance.peakLevels;				
			}
		}
		
		// return levels with sensibility filter
		public static float[] MeanLevels {
			get {
				return instance.meanLevels;				
			}
		}

		public static float Loudness {
			get {
				return instance.loudness;				
			}
		}

		public static float BPM { 
			get {
				return instance.bpm;				
			}
			set {
				instance.bpm = value;				
			}
		}
		// Fin class properties

		private void CheckBuffers()
		{
			// Buffers are reallocated only when NumberOfSamples or BandType changed, so earlier
			// peak and mean values are dropped on a change.
			if (rawSpectrum == null || rawSpectrum.Length != numberOfSamples) 
			{
				rawSpectrum = new float[numberOfSamples]; 
				rawOutput = new float[numberOfSamples];
			}

			// The band count follows the selected table row, so BandType must index a row of
			// middleFrequenciesForBands and bandwidthForBands.
			int numFreqBands = middleFrequenciesForBands[(int)bandType].Length;

			if (levels == null || levels.Length != numFreqBands)
			{
				levels = new float[numFreqBands];
				peakLevels = new float[numFreqBands];
				meanLevels = new float[numFreqBands];
			}
		}

		int FrequencyToSpectrumIndex(float f)
		{
			// Maps a frequency to a bin, assuming the spectrum spans 0 to half the output rate: at
			// 48000 Hz with 1024 bins, 1000 Hz gives floor(1000 / 48000 * 2 * 1024) = 42.
			var i = Mathf.FloorToInt( f / AudioSettings.outputSampleRate * 2f * rawSpectrum.Length );
			// Clamped so band edges above the top frequency, such as 20000 * 1.122, still read the
			// last bin.
			return Mathf.Clamp(i, 0, rawSpectrum.Length - 1);
		}
		
		void Awake() {
			instance = this;
		}
		
		// Load preloaded spectrum and loudness data
		void Start ()
		{
			CheckBuffers();
			byte[] data = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "spectrum.bin"));
			// The buffer holds NUM_FRAMES frames of numberOfSamples floats each; the copy assumes
			// spectrum.bin is no longer than that, and a shorter file leaves the tail frames zero.
			rawSpectrumRecorded = new float[numberOfSamples * NUM_FRAMES];
			Buffer.BlockCopy(data, 0, rawSpectrumRecorded, 0, data.Length);
			data = File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "loudness.bin"));
			loudnessRecorded = new float[NUM_FRAMES];
			Buffer.BlockCopy(data, 0, loudnessRecorded, 0, data.Length);
			
		}


		// Update is called once per frame
		void Update()
		{

			CheckBuffers();

			// Playback time is scaled by bpm / TARGET_BPM, so raising BPM advances through the
			// recorded frames faster, e.g. bpm 144 runs about twice as fast.
			time += Time.deltaTime * bpm / TARGET_BPM;

			// Select index in frames
			int frame = (int)(time * 60f) % NUM_FRAMES;

			Array.Copy(rawSpectrumRecorded, frame * numberOfSamples, rawSpectrum, 0, numberOfSamples);

			// Normal equalizer now split into different bands, taking account of the way humans hearing log scale sounds
			float[] middleFrequencies = middleFrequenciesForBands[(int)bandType];
			float bandwidth = bandwidthForBands[(int)bandType];
			var fallRate = fallSpeed * Time.deltaTime;  // recompute fallspeed
			var meanRate = sensibility * Time.deltaTime;

			// Loop through the frequency bands
			for (var f = 0; f < levels.Length; f++) {
				// From "Middle Frequency" to first index
				var minF = middleFrequencies[f] / bandwidth;
				var maxF = middleFrequencies[f] * bandwidth;
				var min = FrequencyToSpectrumIndex(minF);
				var max = FrequencyToSpectrumIndex(maxF);

				var levelMax = 0F; 
						
				for (var i = min; i <= max; i++) {
					var newLevel = rawSpectrum[i];
					if (newLevel > levelMax) 
						levelMax = newLevel;
				}
            
                levels[f] = levelMax; // Set the level of that frequency
           
                var levelPeak = levels[f];
                // Peaks jump up at once but drop by at most fallSpeed per second, so they trail
                // sudden drops.
                peakLevels[f] = Mathf.Max(peakLevels[f] - fallRate, levelPeak);

				var levelMean = levelPeak;
				// Exponential smoothing: with sensibility 12 and a 1/60 s frame, the old mean
				// keeps exp(-0.2), about 82 percent, of its distance to the new level.
				meanLevels[f] = levelMean - (levelMean - meanLevels[f]) * Mathf.Exp(-meanRate);
			}

			// Approximation of perceived loudness
			loudness = loudnessRecorded[frame];
		}


		// HELPERS

		// Various band types
		private static readonly float[][] middleFrequenciesForBands = new float[][] {
			new float[] { 125.0f, 500, 1000f, 2000f }, 			// Octave Bands
			new float[] { 250.0f, 400, 600, 800f },				// Third Octave Bands
			new float[] { 63.0f, 125, 500f, 1000f, 2000f, 4000f, 6000f, 8000f },	// Critical bands
			new float[] { 31.5f, 63, 125f, 250f, 500f, 1000f, 2000f, 4000f, 8000f, 16000f },	// Varying sized bands [1, 1, 1, 1, 1, 1 octave down to 1 band for 2 OR 3 octaves ]
			new float[] { 25.0f, 31.5f, 40.0f, 50f, 63, 80f, 100f, 125f, 160f, 200f, 250f, 315f, 400f, 500f, 630f, 800f, 1000,
				1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 },
			new float[] { 20.0f, 25f, 31.5f, 40f, 50f, 63, 80f, 100f, 125f, 160f, 200f, 250f, 315f, 400f, 500f, 630f, 800f, 1000,
				1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000 },
		};
		
		/// <summary>
		/// One bandwidth ratio per band table row, in the same order.
		/// </summary>
		private static readonly float[] bandwidthForBands = new float[] {
			1.414f, 1.26f, 1.414f, 1.414f, 1.122f, 1.122f
		};
	}
}
