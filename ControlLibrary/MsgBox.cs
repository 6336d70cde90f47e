using System.Windows;

namespace ControlLibrary;

/// <summary>
/// メッセージボックス
/// </summary>
public static class MsgBox
{
    /// <summary>
    /// ownerを親としてメッセージボックスを表示する
    /// </summary>
    public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        => MessageBox.Show(owner, text, caption, button, icon);
}
