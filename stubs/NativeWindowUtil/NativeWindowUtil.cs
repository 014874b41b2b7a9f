// Stand-in for the NativeWindowUtil native window plug-in (static class, global namespace).
// There is no window here: the calls do nothing.
public static class NativeWindowUtil
{
	public static void Visible(bool visible)
	{
	}

	public static void SetWindowPosition(int x, int y, int w, int h)
	{
	}
}
