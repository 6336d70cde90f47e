using System.Runtime.InteropServices;

namespace ControlLibrary;

/// <summary>
/// モニターのDPI情報
/// </summary>
public static class DpiHelper
{
    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);

    /// <summary>
    /// ウィンドウのあるモニターの拡大率(96DPI = 1.0)
    /// </summary>
    /// <param name="hwnd">ウィンドウハンドル</param>
    public static float GetDisplayScaleFactor(nint hwnd) => GetDpiForWindow(hwnd) / 96f;
}
