using System;
using System.IO;
using System.Reflection;

namespace ControlLibrary;

/// <summary>
/// アセンブリ情報
/// </summary>
public static class AssemblyData
{
    /// <summary>
    /// 作業フォルダを取得する(無ければ作成する)
    /// </summary>
    /// <param name="asm">プログラムのアセンブリ</param>
    /// <param name="execPath">ストアアプリのフォルダ(空なら %APPDATA%\アセンブリ名)</param>
    public static string GetFilePath(Assembly asm, string execPath)
    {
        string path = string.IsNullOrEmpty(execPath)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), asm.GetName().Name ?? string.Empty)
                    : execPath;
        Directory.CreateDirectory(path);
        return path;
    }
}
