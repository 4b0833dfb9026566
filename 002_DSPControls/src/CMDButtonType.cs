using System.Windows;
using System.Windows.Controls;

/// <summary>
/// 按钮类型，隐藏，可见
/// </summary>
public enum CMDButtonType
{
    /// <summary>
    /// 隐藏
    /// </summary>
    Hidden,
    /// <summary>
    /// 可见
    /// </summary>
    Visible
}
