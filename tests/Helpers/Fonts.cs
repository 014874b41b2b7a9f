using System;
using System.IO;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Tests
{
	/// <summary>
	/// Loads the shipped config from the repository root (its font_directory_path, LS-Fonts, is
	/// relative to the current directory, as the player runs it) and the font headers, once.
	/// </summary>
	public static class Fonts
	{
		static bool s_initialized;

		public static void Init()
		{
			if (s_initialized)
				return;
			Environment.CurrentDirectory = Path.GetDirectoryName(Application.dataPath);
			Config.Load(Path.Combine(Application.streamingAssetsPath, "config/mac.yaml"));
			SDFFontCache.Init();
			s_initialized = true;
		}

		/// <summary>Loads an atlas the way motions do and steps frames until the loader's callback runs.</summary>
		public static SDFFontSubsetAtlas Atlas(string text, string fontName = null)
		{
			Init();
			SDFFontSubsetAtlas atlas = null;
			SDFFontLoader.Load(fontName ?? FontNames.A_OTF_GOTHIC_MB101_PRO_B, text, a => atlas = a);
			for (int i = 0; atlas == null && i < 300; i++)
			{
				System.Threading.Thread.Sleep(5);
				Frames.Once();
			}
			return atlas;
		}
	}
}
