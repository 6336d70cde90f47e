using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace ControlLibrary;

/// <summary>
/// バージョン情報ダイアログ
/// </summary>
public partial class AboutDialog : Window
{
    private readonly ColorTheme _theme = new();

    public AboutDialog(VersionInfo info)
    {
        InitializeComponent();
        Title = info.Title;
        imgIcon.Source = info.IconImage;
        txtTitle.Text = info.Title;
        txtCopyright.Text = info.Copyright;
        runUrl.Text = info.VectorUrl;
        lnkUrl.NavigateUri = new Uri(info.VectorUrl);
        SourceInitialized += (s, e) => _theme.Setup(this, info.DarkMode, info.AutoMode);
    }

    /// <summary>
    /// モーダルで表示する
    /// </summary>
    /// <param name="owner">親ウィンドウのハンドル</param>
    /// <param name="pos">表示位置(null = 親ウィンドウの中央)</param>
    public void Show3(nint owner, Point? pos)
    {
        new WindowInteropHelper(this).Owner = owner;
        if (pos is Point point)
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = point.X;
            Top = point.Y;
        }
        else
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        _ = ShowDialog();
    }

    // リンクを既定のブラウザで開く
    private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true })?.Dispose();
        e.Handled = true;
    }
}
