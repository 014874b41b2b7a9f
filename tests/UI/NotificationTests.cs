/*
 * Tests the notification and time UI through UIManager, built on a status layer at Unity layer 5
 * with a fresh compositor. Every logged error or exception is collected into _errors, and each
 * test ends by asserting there were none. Within steps frames until a condition holds or a
 * game-time limit passes. Before each check it drains pending SDFFontLoader objects using frames
 * that advance no game time, so font loading does not shift the measured timings. StatusBox and
 * NotificationBox are found anew in the scene on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using LyricSpeaker.UI;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.UI
{
	public class NotificationTests : IDisposable
	{
		/// <summary>
		/// Filled by OnLog while subscribed; the handler is removed in Dispose so later tests do
		/// not write into this list.
		/// </summary>
		private readonly List<string> _errors = new List<string>();

		public NotificationTests()
		{
			EngineLoop.Reset();
			Fonts.Init();
			Application.logMessageReceived += OnLog;
			var compositor = new GameObject("Main").AddComponent<Compositor>();
			var statusLayer = compositor.Add<Layer>("StatusLayer", 5, float.MaxValue);
			statusLayer.Init();
			UIManager.Init(statusLayer.Camera);
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
		}

		private void OnLog(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Exception || type == LogType.Error)
				_errors.Add(condition);
		}

		private static StatusBox Status => UnityEngine.Object.FindObjectOfType<StatusBox>();

		/// <summary>
		/// The box named "NotificationBox" is picked by name, because the sound-only screen also
		/// has a NotificationBox.
		/// </summary>
		private static NotificationBox Box => UnityEngine.Object.FindObjectsOfType<NotificationBox>().First(b => b.name == "NotificationBox");

		// Steps frames until the condition holds; false after the given game time. Font loads (a thread) are
		// waited for in frames that take no game time, so the timings do not depend on the machine.
		private static bool Within(float seconds, Func<bool> condition)
		{
			for (float t = 0; ; t += Frames.Step)
			{
				// The wait is capped at 1000 one-millisecond sleeps, so a stuck loader cannot hang
				// the test.
				for (int i = 0; i < 1000 && UnityEngine.Object.FindObjectOfType<SDFFontLoader>() != null; i++)
				{
					Thread.Sleep(1);
					EngineLoop.Step(0f);
				}
				// The condition is evaluated once more on return, so it can still pass on the very
				// last step before the limit.
				if (condition() || t >= seconds)
					return condition();
				Frames.Once();
			}
		}

		[Fact]
		public void StatusIsShownReplacedAndSwappedForTheNext()
		{
			Assert.Equal(string.Empty, Status.Text);
			NotificationManager.ShowStatus("Downloading", "Please wait");
			Assert.True(Within(2f, () => NotificationManager.IsStatusShown));
			Assert.Equal("Downloading", Status.Text);

			// Replace updates the shown status text within a single frame.
			NotificationManager.Replace("Downloading (42%)");
			Frames.Once();
			Assert.Equal("Downloading (42%)", Status.Text);

			NotificationManager.ShowStatus("Connected");
			Assert.True(Within(3f, () => NotificationManager.IsStatusShown && Status.Text == "Connected"));
			Assert.Empty(_errors);
		}

		[Fact]
		public void MessageHidesItselfAfterItsTime()
		{
			NotificationManager.ShowMessage("Hello", "World", true, 3f);
			Assert.True(Within(1f, () => Box.IsShown));
			Assert.Equal("Hello", Box.Text);
			// The three-second message must stay shown for the next 2.5 s and then be gone within
			// one more second.
			Assert.False(Within(2.5f, () => !Box.IsShown));
			Assert.True(Within(1f, () => !Box.IsShown));
			Assert.Empty(_errors);
		}

		[Fact]
		public void StatusWithoutSecondLineDoesNotBlockTheNextNotification()
		{
			NotificationManager.ShowStatus("Connecting");
			Assert.True(Within(2f, () => NotificationManager.IsStatusShown));

			// Put off for the status to go; its Hide after 1 s goes with it.
			NotificationManager.ShowMessage("Next", "", false, 1f);
			Assert.True(Within(5f, () => Box.IsShown && Box.Text == "Next"));
			// The status is gone by the time the next message is shown.
			Assert.False(NotificationManager.IsStatusShown);
			Assert.True(Within(2f, () => !Box.IsShown));
			Assert.Empty(_errors);
		}

		[Fact]
		public void SoundOnlyScreenFadesInWithItsTextAndOut()
		{
			var layer = UIManager.Instance.transform.Find("SoundOnlyLayer").gameObject;
			var box = UnityEngine.Object.FindObjectsOfType<NotificationBox>().First(b => b.name == "SoundOnlyNotificationBox");
			Frames.Once();
			Assert.False(layer.activeSelf);

			UIManager.Instance.StartSoundOnlyLayer();
			// The layer's material alpha must reach exactly 1 while its box is shown.
			Assert.True(Within(1f, () => box.IsShown && layer.GetComponent<MeshRenderer>().material.color.a == 1f));
			UIManager.Instance.RemoveSoundOnlyLayer();
			Assert.True(Within(3f, () => !layer.activeSelf && !box.IsShown));
			Assert.Empty(_errors);
		}

		[Fact]
		public void TimeDisplaysRunOnFromTheLastTime()
		{
			var ui = UIManager.Instance;
			var time = ui.transform.Find("Time").GetComponent<UnityEngine.UI.Text>();
			ui.SetTime(61f, 200f);
			ui.EnableUpdateTime();
			ui.ShowTime();
			Frames.Run(2.5f);
			// Starting from 61 s, 2.5 s of frames gives 63.5 s, shown as 1:03; the total of 200 s
			// is shown as 3:20.
			Assert.Equal("1:03 / 3:20", time.text);
			ui.DisableUpdateTime();
			// With updates disabled, the text stays at the last value but remains visible.
			Frames.Run(2f);
			Assert.Equal("1:03 / 3:20", time.text);
			Assert.True(time.gameObject.activeSelf);

			// The debug overlay (hidden at start) runs its time on from the same SetTime.
			ui.ToggleDebugInfo();
			Frames.Once();
			var debug = ui.DebugInfo.transform;
			Assert.StartsWith("LS-Unity: ", debug.Find("Version").GetComponent<UnityEngine.UI.Text>().text);
			// The debug time counts on from SetTime through both runs: 61 + 2.5 + 2 plus one frame
			// comes to about 65.5.
			Assert.StartsWith("Current time: 65.", debug.Find("Time").GetComponent<UnityEngine.UI.Text>().text);
			Assert.Empty(_errors);
		}
	}
}
