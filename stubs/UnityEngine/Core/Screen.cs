// Stand-in for the Unity engine: Screen (the output size, 1920x1080).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; } = 1920;
		public static int height { get; } = 1080;
	}
}
