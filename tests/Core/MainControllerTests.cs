using System;
using System.Linq;
using LyricSpeaker.Core;
using Xunit;

namespace LyricSpeaker.Tests.Core
{
	/// <summary>
	/// The program run by the player stand-in with the shipped config, driven as rekordbox drives it and
	/// watched through its replies, its log and the object tree the D key writes there.
	/// </summary>
	public class MainControllerTests : IDisposable
	{
		readonly Player _player = new Player();

		public MainControllerTests()
		{
			_player.Until(() => _player.Received.Contains("/ls/ready"));
		}

		public void Dispose()
		{
			_player.Dispose();
		}

		[Fact]
		public void StartsWithItsStatusAndDumpsTheObjectTreeOnD()
		{
			_player.Until(() => _player.Log.Contains("running command ShowStatus Starting Lyric speaker..."));
			var dump = _player.Dump();
			Assert.StartsWith("Main [layer 0]: Transform, AudioListener, AudioSource, MicrophoneInput, MainController, RekordboxConnector, Compositor\n", dump);
			Assert.Contains("\nWaytingLayer [layer 8]", dump);
		}

		[Fact]
		public void RekordboxStartsMovesAndStopsTheMotionLayer()
		{
			var data = Lyrics.CharacterSync(new Lyrics.Line(1000, 2000, "first line"), new Lyrics.Line(200000, 5000, "much later line")).WithMotion("raise-line");
			_player.Send("/rb/start", "raise-line", _player.DataFile(data), 300000);
			_player.Until(() => _player.Log.Contains("Start built-in motion RaiseLine"));
			_player.Until(() => _player.Log.Contains("Show: Title"));
			_player.Until(() => _player.Dump().Contains("WaytingLayer (inactive)"));
			Assert.Contains("Lyric (Title)", _player.Dump());
			Assert.DoesNotContain("much later line", _player.Dump());

			// A seek: the line shows long before the motion's own clock could reach it (the wait fails after 20 s).
			_player.Send("/rb/current-time", 199800);
			_player.Until(() => _player.Dump().Contains("much later line"));

			_player.Send("/rb/stop");
			_player.Until(() => !_player.Dump().Contains("Lyric (Title)"));
			Assert.Contains("WaytingLayer [layer 8]", _player.Dump());
			Assert.Empty(_player.Exceptions);
		}

		[Fact]
		public void StartWithoutDataOrWithAnUnknownTypeStartsTheVisualizer()
		{
			_player.Send("/rb/start", "raise-line", "", 30000);
			_player.Until(() => _player.Dump().Contains("Inst1(Clone)"));
			// A time with no data file read yet takes the duration from the (empty) current track.
			_player.Send("/rb/current-time", 1000);
			_player.Until(() => _player.Log.Contains("First timestamp"));
			// The dump comes on a later frame than the time, so a throw after its log line is in by then.
			_player.Dump();
			Assert.Empty(_player.Exceptions);

			_player.Send("/rb/start", "no-such-motion", _player.DataFile(Lyrics.CharacterSync(new Lyrics.Line(1000, 2000, "a line")).WithMotion("x")), 30000);
			_player.Until(() => _player.Log.Contains("Show: Title"));
			var dump = _player.Dump();
			Assert.Single(dump.Split('\n'), l => l.Contains("Inst1(Clone)"));
			Assert.DoesNotContain("Lyric (Title)", dump);
			Assert.Empty(_player.Exceptions);
		}

		[Fact]
		public void KeysToggleTheDebugOverlaySetAndClearTheMotionOverrideAndEndThePlayer()
		{
			Assert.Contains(" DebugInfo (inactive) [layer 5]", _player.Dump());
			_player.Press("Space");
			Assert.Contains(" DebugInfo [layer 5]", _player.Dump());
			_player.Press("Space");
			Assert.Contains(" DebugInfo (inactive) [layer 5]", _player.Dump());

			// The override is logged as LyricLoader holds it once set.
			_player.Press("Alpha5");
			_player.Until(() => _player.Log.Contains("Override motion type to [MotionInfo Version=, TypeName=sad, Uri=]"));
			_player.Press("Alpha0");
			_player.Until(() => _player.Log.Contains("Disable overriding motion type"));

			_player.Press("Escape");
			Assert.True(_player.Ended());
		}
	}
}
