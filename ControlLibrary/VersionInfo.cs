using System;
using System.Reflection;
using System.Windows.Media;

namespace ControlLibrary;

/// <summary>
/// バージョン情報(AboutDialogの表示内容)
/// </summary>
public class VersionInfo
{
    /// <summary>
    /// アセンブリのバージョンから作成する
    /// </summary>
    /// <param name="asm">プログラムのアセンブリ</param>
    public VersionInfo(Assembly asm)
    {
        Version ver = asm.GetName().Version ?? new Version();
        VersionStr = $"{ver.Major}.{ver.Minor}.{ver.Build}";
        VersionNum = ver.Major * 10 + ver.Minor;
    }

    /// <summary>バージョン文字列(major.minor.build)</summary>
    public string VersionStr { get; }
    /// <summary>バージョン番号(major * 10 + minor)</summary>
    public int VersionNum { get; }
    /// <summary>タイトル</summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>紹介ページのURL</summary>
    public string VectorUrl { get; set; } = string.Empty;
    /// <summary>著作権表示</summary>
    public string Copyright { get; set; } = string.Empty;
    /// <summary>アイコン</summary>
    public ImageSource? IconImage { get; set; }
    /// <summary>ダークモード</summary>
    public bool DarkMode { get; set; }
    /// <summary>システムのテーマに従う</summary>
    public bool AutoMode { get; set; }
}
