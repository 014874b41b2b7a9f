// Stand-in for the iTunesHelper native plug-in (static class, global namespace) that watched a
// desktop media player. There is no such player here: nothing is ever playing, the status event is
// never raised and the track fields stay empty.
using System;

public static class iTunesHelper
{
	/// <summary>Raised with "Playing" or "Paused" by the real plug-in; never raised here.</summary>
	public static event Action<string> OnStatusChanged;

	public static string CurrentArtist
	{
		get { return string.Empty; }
	}

	public static string CurrentAlbum
	{
		get { return string.Empty; }
	}

	public static string CurrentTitle
	{
		get { return string.Empty; }
	}

	/// <summary>Track length in seconds.</summary>
	public static float Duration
	{
		get { return 0f; }
	}

	/// <summary>Play position in seconds.</summary>
	public static float PlayerPosition
	{
		get { return 0f; }
	}

	public static void Init()
	{
	}

	public static void Cleanup()
	{
	}
}
