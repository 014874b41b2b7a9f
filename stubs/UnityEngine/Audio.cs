// Stand-in for the Unity engine: AudioSource, AudioListener and AudioSettings (no audio is played or captured).
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
	}

	public sealed class AudioListener : Behaviour
	{
	}

	public static class AudioSettings
	{
		public static int outputSampleRate => 48000;
	}
}
