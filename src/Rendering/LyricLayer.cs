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

		private float _currentTime;

		public virtual void Init(LyricData data)
		{
			Init();
		}

		/// <summary>
		/// Playback position in seconds.
		/// </summary>
		public virtual float CurrentTime
		{
			get { return _currentTime; }
			set { _currentTime = value; }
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
