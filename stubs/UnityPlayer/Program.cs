// Stand-in for the engine's player: creates the MainController game object (its required components come with it), runs
// frames in real time at Application.targetFrameRate, turns each stdin line naming a KeyCode (Space, D, Alpha3, Escape)
// into that key pressed for one frame, and exits once Application.Quit is called. The command line reaches the program
// as the player's does: Environment.GetCommandLineArgs()[1] OSC port, [2] screen name, [3] heartbeat timeout.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LyricSpeaker.Core;
using UnityEngine;

static class Program
{
	static void Main()
	{
		// As in the editor, the project folder (the one holding Assets) is the current directory: config paths are relative to it.
		Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.dataPath));
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (Enum.TryParse(line.Trim(), out KeyCode key))
					EngineLoop.PressKey(key);
				else
					Console.Error.WriteLine("Not a key: " + line);
			}
		}) { IsBackground = true }.Start();

		new GameObject("Main").AddComponent<MainController>();
		var clock = Stopwatch.StartNew();
		double last = 0;
		while (!EngineLoop.QuitRequested)
		{
			double now = clock.Elapsed.TotalSeconds;
			EngineLoop.Step((float)(now - last));
			last = now;
			int fps = Application.targetFrameRate;
			double wait = now + 1.0 / (fps > 0 ? fps : 60) - clock.Elapsed.TotalSeconds;
			if (wait > 0)
				Thread.Sleep(TimeSpan.FromSeconds(wait));
		}
	}
}
