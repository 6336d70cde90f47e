using System;
using System.Windows;
using System.Windows.Controls;

namespace ControlLibrary;

/// <summary>
/// 上下ボタン付きの数値入力(0.1～99.9)
/// </summary>
public partial class SpinnerControl : UserControl
{
    private const decimal Step = 0.1m;
    private const decimal Min = 0.1m;
    private const decimal Max = 99.9m;
    private decimal _value;

    public SpinnerControl()
    {
        InitializeComponent();
        MyValue = 1.0m;
    }

    /// <summary>
    /// 数値(範囲内に収め、小数1桁に丸める)
    /// </summary>
    public decimal MyValue
    {
        get => _value;
        set
        {
            _value = Math.Round(Math.Clamp(value, Min, Max), 1);
            txtValue.Text = _value.ToString("F1");
        }
    }

    private void Up_Click(object sender, RoutedEventArgs e) => MyValue += Step;
    private void Down_Click(object sender, RoutedEventArgs e) => MyValue -= Step;

    // 範囲内の数値でなければ元の値に戻す
    private void TxtValue_LostFocus(object sender, RoutedEventArgs e)
        => MyValue = (decimal.TryParse(txtValue.Text, out decimal value) && Min <= value && value <= Max) ? value : _value;
}
