// Stand-in for the NativeWindowUtil native window plug-in (static class, global namespace).
// There is no window here: the calls only record the values they were given.
public static class NativeWindowUtil
{
	public static bool IsVisible { get; private set; } = true;
	public static int X { get; private set; }
	public static int Y { get; private set; }
	public static int Width { get; private set; }
	public static int Height { get; private set; }

	public static void Visible(bool visible)
	{
		IsVisible = visible;
	}

	public static void SetWindowPosition(int x, int y, int w, int h)
	{
		X = x;
		Y = y;
		Width = w;
		Height = h;
	}
}
