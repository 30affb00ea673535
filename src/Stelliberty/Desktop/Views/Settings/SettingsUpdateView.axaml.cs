/*
 * Code-behind for the update settings view; construction only loads its XAML-defined controls.
 */
using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings;

/// <summary>
/// 设置-更新页面
/// </summary>
public sealed partial class SettingsUpdateView : UserControl {
    public SettingsUpdateView() {
        InitializeComponent();
    }
}
