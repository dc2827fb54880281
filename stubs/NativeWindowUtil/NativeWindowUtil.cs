// Stand-in for the NativeWindowUtil plugin (not part of this build): there is no window; the last values asked for are kept.
public static class NativeWindowUtil {
    public static bool IsVisible { get; private set; } = true;
    public static int X { get; private set; }
    public static int Y { get; private set; }
    public static int Width { get; private set; }
    public static int Height { get; private set; }

    public static void Visible(bool visible) {
        IsVisible = visible;
    }

    public static void SetWindowPosition(int x, int y, int width, int height) {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }
}
