// Stand-in for the Unity engine: Input (keys pressed through EngineLoop.PressKey) and KeyCode (Unity's values).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
		public static bool GetKey(KeyCode key) => s_Held.Contains(key);
	}

	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		D = 100,
		R = 114,
		S = 115,
		LeftAlt = 308
	}
}
