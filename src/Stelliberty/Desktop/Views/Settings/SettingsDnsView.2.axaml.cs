using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings;

public sealed partial class SettingsDnsView : UserControl {
  public SettingsDnsView() {
    // Loads the paired XAML; skipping it leaves an empty control.
    InitializeComponent();
  }
}
