using LyricSpeaker.Core;

namespace LyricSpeaker.Rendering
{
	/// <summary>
	/// A layer that plays lyric data in time with the player.
	/// </summary>
	public class LyricLayer : Layer
	{
		/// <summary>
		/// Pausing stops event timing only.
		/// </summary>
		protected bool _pausing;

		public virtual void Init(LyricData data)
		{
			Init();
		}

		/// <summary>
		/// Playback position in seconds.
		/// </summary>
		public virtual float CurrentTime
		{
			set { }
		}

		public void Pause()
		{
			_pausing = true;
		}

		public void Unpause()
		{
			_pausing = false;
		}
	}
}
