using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Shell;

namespace ControlLibrary;

/// <summary>
/// ジャンプリスト
/// </summary>
public static class JumpAPI
{
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SetCurrentProcessExplicitAppUserModelID(string appID);

    /// <summary>
    /// AppUserModelIDを設定し、最近使ったファイルを表示するジャンプリストを作成する
    /// </summary>
    /// <param name="appId">AppUserModelID</param>
    public static void CreateJumpList(string appId)
    {
        _ = SetCurrentProcessExplicitAppUserModelID(appId);
        JumpList jumpList = new() { ShowRecentCategory = true };
        JumpList.SetJumpList(Application.Current, jumpList);
        jumpList.Apply();
    }
}
