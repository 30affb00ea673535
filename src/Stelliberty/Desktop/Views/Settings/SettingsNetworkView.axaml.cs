/*
 * Code-behind whose constructor builds the control from its paired XAML markup.
 */
namespace Stelliberty.Desktop.Views.Settings;

using Avalonia.Controls;

// 设置页网络功能视图
public sealed partial class SettingsNetworkView : UserControl
{
    public SettingsNetworkView()
    {
        InitializeComponent();
    }
}
