using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlLibrary;

/// <summary>
/// 共通処理
/// </summary>
public static class Libs
{
    /// <summary>
    /// [送る]のショートカット情報
    /// </summary>
    public class ShortData
    {
        public string appName = string.Empty;
        public string linkFile = string.Empty;
        public string batchFile = string.Empty;
        public string description = string.Empty;
        public string argment = string.Empty;
        public bool japan;
        public int iconNo;
    }

    /// <summary>
    /// ストアアプリの起動情報
    /// </summary>
    public class StoreData
    {
        public string protocol = string.Empty;
        public string moduleIcon = string.Empty;
        public string files = string.Empty;
        public string cmd = string.Empty;
    }

    [DllImport("user32.dll")]
    private static extern uint GetDpiForSystem();

    /// <summary>
    /// ストアアプリとして起動されたか
    /// </summary>
    /// <param name="exe">実行ファイルのパス</param>
    /// <param name="id">パッケージID</param>
    /// <param name="execPath">ストアアプリならパッケージのLocalStateフォルダ、それ以外は空</param>
    public static bool GetStoreLocal(string exe, string id, out string execPath)
    {
        bool store = exe.Split('\\', '/').Contains("WindowsApps", StringComparer.OrdinalIgnoreCase);
        execPath = store
                 ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", id, "LocalState")
                 : string.Empty;
        return store;
    }

    /// <summary>
    /// プロトコルで起動された引数を分解する
    /// </summary>
    /// <param name="args">コマンドライン引数</param>
    /// <param name="url">プロトコル(例 "app-args:")</param>
    /// <param name="saveArg">[...]の中の '*' 区切りのファイル一覧</param>
    /// <returns>ファイル一覧以外の引数</returns>
    public static string[] ArgumentSplit(string[] args, string url, out string saveArg)
    {
        saveArg = string.Empty;
        if (0 == args.Length || !args[0].StartsWith(url, StringComparison.OrdinalIgnoreCase))
        {
            return args;
        }
        string rest = Uri.UnescapeDataString(args[0][url.Length..]);
        int start = rest.IndexOf('[');
        int end = rest.LastIndexOf(']');
        if (0 <= start && start < end)
        {
            saveArg = rest[(start + 1)..end].Replace("\"", "");
            rest = rest.Remove(start, end - start + 1);
        }
        return rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// リソースのアイコンをファイルに書き出す
    /// </summary>
    /// <param name="file">書き出すファイル</param>
    /// <param name="uri">packリソースのURI</param>
    /// <param name="overwrite">既にあっても上書きする</param>
    public static void CopyModuleIcon(string file, string uri, bool overwrite)
    {
        if (File.Exists(file) && !overwrite)
        {
            return;
        }
        using Stream stream = Application.GetResourceStream(new Uri(uri)).Stream;
        using FileStream fs = File.Create(file);
        stream.CopyTo(fs);
    }

    /// <summary>
    /// [送る]にバッチファイルとショートカットを作成(削除)する
    /// </summary>
    /// <param name="lib">ショートカット情報</param>
    /// <param name="store">ストアアプリの起動情報(ストアアプリ以外は null)</param>
    /// <param name="del">true = 削除</param>
    /// <param name="win">メッセージの親ウィンドウ</param>
    public static void SendToFile(ShortData lib, StoreData? store, bool del, Window win)
    {
        string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), lib.linkFile);
        try
        {
            string msg;
            if (del)
            {
                File.Delete(lib.batchFile);
                File.Delete(link);
                msg = lib.japan ? $"[送る]から {lib.appName} を削除しました。" : $"{lib.appName} was removed from Send To.";
            }
            else
            {
                string exe = Environment.ProcessPath ?? string.Empty;
                string command = (null == store)
                               ? $"\"{exe}\" {lib.argment} %*"
                               : $"{(string.IsNullOrEmpty(store.cmd) ? "start \"\"" : store.cmd)} \"{store.protocol}{lib.argment} {store.files}\"";
                File.WriteAllText(lib.batchFile, $"@echo off\r\nchcp 65001 > nul\r\n{command}\r\n", new UTF8Encoding(false));

                Type shellType = Type.GetTypeFromProgID("WScript.Shell") ?? throw new COMException("WScript.Shell");
                dynamic shell = Activator.CreateInstance(shellType)!;
                dynamic shortcut = shell.CreateShortcut(link);
                shortcut.TargetPath = lib.batchFile;
                shortcut.Description = lib.description;
                shortcut.IconLocation = (null == store) ? $"{exe},{lib.iconNo}" : $"{store.moduleIcon},0";
                shortcut.WindowStyle = 7;   // 最小化
                shortcut.Save();
                msg = lib.japan ? $"[送る]に {lib.appName} を登録しました。" : $"{lib.appName} was added to Send To.";
            }
            MsgBox.Show(win, msg, lib.appName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            string msg = lib.japan ? "[送る]の設定に失敗しました。" : "Send To could not be set.";
            MsgBox.Show(win, $"{msg}\n{ex.Message}", lib.appName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// ウィンドウのDPIスケール(ハンドルが無ければシステムのDPI)
    /// </summary>
    public static DpiScale GetDpi(nint hwnd)
    {
        double scale = (0 == hwnd) ? GetDpiForSystem() / 96.0 : DpiHelper.GetDisplayScaleFactor(hwnd);
        return new DpiScale(scale, scale);
    }

    /// <summary>
    /// Shift+ホイールで横スクロールする
    /// </summary>
    /// <param name="sv">スクロールビューア</param>
    /// <param name="rate">スクロール量の倍率</param>
    /// <param name="win">ウィンドウ</param>
    /// <param name="e">ホイールイベント</param>
    /// <returns>true = 横スクロールした</returns>
    public static bool SVWheel(ScrollViewer? sv, double rate, Window win, MouseWheelEventArgs e)
    {
        if (null == sv || !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            return false;
        }
        sv.ScrollToHorizontalOffset(sv.HorizontalOffset - e.Delta * rate);
        return true;
    }

    /// <summary>
    /// 設定値を変換する(変換できなければ既定値)
    /// </summary>
    /// <param name="value">設定値の文字列</param>
    /// <param name="def">既定値</param>
    public static T CheckValue<T>(string value, T def)
    {
        if (string.IsNullOrEmpty(value))
        {
            return def;
        }
        try
        {
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.CurrentCulture);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            return def;
        }
    }
}
