using System.Globalization;

namespace ControlLibrary;

/// <summary>
/// 表示言語
/// </summary>
public static class Lang
{
    /// <summary>
    /// UIカルチャを設定する
    /// </summary>
    /// <param name="name">カルチャ名(空なら現在のUIカルチャのまま)</param>
    /// <returns>設定したUIカルチャ</returns>
    public static CultureInfo SetCultureInfo(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return CultureInfo.CurrentUICulture;
        }
        CultureInfo culture = CultureInfo.GetCultureInfo(name);
        CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
        return culture;
    }
}
