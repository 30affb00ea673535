using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Stelliberty.Presentation.ViewModels;

namespace Stelliberty.Desktop.Views.Settings;

/// <summary>
/// 设置-更新页面
/// </summary>
public sealed partial class SettingsUpdateView : UserControl {
    public SettingsUpdateView() {
        InitializeComponent();
    }

    public void InitializeComponent(bool loadXaml = true) {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
    }
}
