// Stand-in for the Unity engine: TextAsset (the text of a file under Assets/Resources, from Resources.LoadAll), and the
// engine's assembly name: code that looks engine types up as "UnityEngine.<type>, UnityEngine" (MoonSharp's Unity script
// loader does, once it sees UnityEngine types) is pointed at this assembly.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; }
	}

	static class EngineAssembly
	{
		// Runs when this assembly is first used, so before anything can look the engine's types up by name.
#pragma warning disable CA2255
		[ModuleInitializer]
#pragma warning restore CA2255
		internal static void Register()
		{
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
				new AssemblyName(e.Name).Name == "UnityEngine" ? typeof(TextAsset).Assembly : null;
		}
	}
}
