using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ControlLibrary;

/// <summary>
/// 多重起動の防止
/// </summary>
public class CurrentApp
{
    private const int SW_RESTORE = 9;
    private Mutex? _mutex;

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint hWnd);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(nint hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    private static extern bool IsIconic(nint hWnd);

    /// <summary>
    /// 最初に起動されたプログラムか調べる
    /// </summary>
    /// <param name="key">ミューテックス名</param>
    /// <param name="args">先に起動しているプログラムへ渡す文字列</param>
    /// <param name="activate">先に起動しているプログラムを前面に出す</param>
    /// <returns>true = 最初のプログラム</returns>
    public bool CheckCurrent(string key, string args, bool activate)
    {
        Mutex mutex = new(true, key, out bool createdNew);
        if (createdNew)
        {
            _mutex = mutex;
            return true;
        }
        mutex.Dispose();
        using Process current = Process.GetCurrentProcess();
        Process? first = Process.GetProcessesByName(current.ProcessName)
                                .FirstOrDefault(p => p.Id != current.Id && 0 != p.MainWindowHandle);
        if (null != first)
        {
            nint hwnd = first.MainWindowHandle;
            if (!string.IsNullOrEmpty(args))
            {
                SendString(hwnd, args);
            }
            if (activate)
            {
                if (IsIconic(hwnd))
                {
                    _ = ShowWindow(hwnd, SW_RESTORE);
                }
                _ = SetForegroundWindow(hwnd);
            }
        }
        return false;
    }

    /// <summary>
    /// ミューテックスを解放する
    /// </summary>
    public void Close()
    {
        if (null == _mutex)
        {
            return;
        }
        _mutex.ReleaseMutex();
        _mutex.Dispose();
        _mutex = null;
    }

    /// <summary>
    /// WM_COPYDATAで文字列(UTF-16)を送る
    /// </summary>
    private static void SendString(nint hwnd, string text)
    {
        Win32API.COPYDATASTRUCT cds = new() { cbData = text.Length * sizeof(char), lpData = Marshal.StringToHGlobalUni(text) };
        nint ptr = Marshal.AllocHGlobal(Marshal.SizeOf<Win32API.COPYDATASTRUCT>());
        try
        {
            Marshal.StructureToPtr(cds, ptr, false);
            _ = Win32API.SendMessage(hwnd, Win32API.WM_COPYDATA, 0, ptr);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
            Marshal.FreeHGlobal(cds.lpData);
        }
    }
}
