using UnityEngine;

namespace LyricSpeaker.Motions.Sad
{
	/// <summary>
	/// Values shared by this mood's motions and shapes.
	/// </summary>
	internal static class Param
	{
		public struct SpeakerUnit
		{
			/// <summary>Centre in screen pixels, origin at the screen centre.</summary>
			public Vector2 position;
			/// <summary>Radius in pixels.</summary>
			public float size;
		}

		public const LeanTweenType EaseBasic = LeanTweenType.easeOutCubic;

		public static readonly float[] LineDash = { 8, 8 };

		/// <summary>
		/// The speaker drivers seen through the screen: the woofer on the left, the tweeter above
		/// the middle and the woofer on the right.
		/// </summary>
		public static readonly SpeakerUnit[] SpeakerUnits = {
			new SpeakerUnit { position = new Vector2(-560, -120), size = 280 },
			new SpeakerUnit { position = new Vector2(0, 300), size = 90 },
			new SpeakerUnit { position = new Vector2(560, -120), size = 280 },
		};
	}

} // namespace LyricSpeaker.Motions.Sad
