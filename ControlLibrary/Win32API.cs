using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary;

/// <summary>
/// Win32 API
/// </summary>
public static class Win32API
{
    #region 定数
    public const int WM_SYSCOMMAND = 0x0112;
    public const int WM_COPYDATA = 0x004A;
    public const int SC_SIZE = 0xF000;
    public const int SC_MOVE = 0xF010;
    public const int SC_MINIMIZE = 0xF020;
    public const int SC_MAXIMIZE = 0xF030;
    public const int SC_RESTORE = 0xF120;
    private const int SC_MOUSEMENU = 0xF090;
    private const int SC_KEYMENU = 0xF100;
    public const uint SWP_NOSIZE = 0x1;
    public const uint SWP_NOZORDER = 0x4;
    public const uint SWP_NOACTIVATE = 0x10;
    public const nint DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4;
    private const int SW_SHOWNORMAL = 1;
    private const uint SPI_GETWORKAREA = 0x30;
    #endregion

    #region 構造体
    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X, Y;
    }
    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int Left, Top, Right, Bottom;
    }
    [StructLayout(LayoutKind.Sequential)]
    private struct WINDOWPLACEMENT
    {
        public int length, flags, showCmd;
        public POINT minPosition, maxPosition;
        public RECT normalPosition;
    }
    /// <summary>WM_COPYDATAで渡すデータ</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct COPYDATASTRUCT
    {
        public nint dwData;
        public int cbData;
        public nint lpData;
    }
    #endregion

    #region API
    [DllImport("user32.dll")]
    public static extern bool SetProcessDpiAwarenessContext(nint value);
    [DllImport("user32.dll")]
    public static extern bool SetWindowPos(nint hWnd, nint hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);
    [DllImport("user32.dll")]
    private static extern bool GetWindowPlacement(nint hWnd, ref WINDOWPLACEMENT placement);
    [DllImport("user32.dll")]
    private static extern bool SetWindowPlacement(nint hWnd, ref WINDOWPLACEMENT placement);
    [DllImport("user32.dll")]
    private static extern bool SystemParametersInfo(uint action, uint param, ref RECT rect, uint winIni);
    #endregion

    /// <summary>
    /// ウィンドウの通常時の配置を文字列にする(left,top,right,bottom,showCmd)
    /// </summary>
    public static string GetWindowPosition(Window win)
    {
        WINDOWPLACEMENT wp = new() { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
        _ = GetWindowPlacement(new WindowInteropHelper(win).Handle, ref wp);
        RECT rc = wp.normalPosition;
        return FormattableString.Invariant($"{rc.Left},{rc.Top},{rc.Right},{rc.Bottom},{wp.showCmd}");
    }

    /// <summary>
    /// GetWindowPositionの文字列からウィンドウの配置を戻す
    /// </summary>
    /// <param name="data">配置情報</param>
    /// <param name="win">ウィンドウ</param>
    /// <param name="size">サイズも戻す</param>
    /// <param name="state">表示状態も戻す(falseなら通常表示)</param>
    /// <returns>false = 配置情報が無いか壊れている</returns>
    public static bool SetWindowPosition(string data, Window win, bool size, bool state)
    {
        string[] items = data.Split(',');
        int[] val = new int[5];
        if (5 != items.Length)
        {
            return false;
        }
        for (int i = 0; i < val.Length; i++)
        {
            if (!int.TryParse(items[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out val[i]))
            {
                return false;
            }
        }
        nint hwnd = new WindowInteropHelper(win).Handle;
        WINDOWPLACEMENT wp = new() { length = Marshal.SizeOf<WINDOWPLACEMENT>() };
        _ = GetWindowPlacement(hwnd, ref wp);
        RECT rc = wp.normalPosition;
        int width = size ? val[2] - val[0] : rc.Right - rc.Left;
        int height = size ? val[3] - val[1] : rc.Bottom - rc.Top;
        wp.normalPosition = new RECT { Left = val[0], Top = val[1], Right = val[0] + width, Bottom = val[1] + height };
        wp.showCmd = state ? val[4] : SW_SHOWNORMAL;
        wp.flags = 0;
        return SetWindowPlacement(hwnd, ref wp);
    }

    /// <summary>
    /// プライマリモニターの作業領域(デバイスピクセル)
    /// </summary>
    public static Rect GetPrimaryScreen()
    {
        RECT rc = new();
        _ = SystemParametersInfo(SPI_GETWORKAREA, 0, ref rc, 0);
        return new Rect(rc.Left, rc.Top, rc.Right - rc.Left, rc.Bottom - rc.Top);
    }

    /// <summary>
    /// システムメニューの代わりにプログラムのメニューを表示する
    /// </summary>
    /// <param name="show">メニュー表示処理</param>
    public static void SystemMenu(Action show, int msg, nint wParam, ref bool handled)
    {
        if (WM_SYSCOMMAND != msg)
        {
            return;
        }
        int command = (int)wParam & 0xFFF0;
        if (SC_KEYMENU == command || SC_MOUSEMENU == command)
        {
            show();
            handled = true;
        }
    }

    /// <summary>
    /// WM_COPYDATAで受け取った文字列(UTF-16)
    /// </summary>
    /// <param name="lParam">COPYDATASTRUCTのアドレス</param>
    public static string ReceiveString(nint lParam)
    {
        COPYDATASTRUCT cds = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
        return Marshal.PtrToStringUni(cds.lpData, cds.cbData / sizeof(char));
    }
}
