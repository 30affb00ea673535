using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings {
  public sealed partial class SettingsCoreLogView : UserControl {
    public SettingsCoreLogView() { InitializeComponent(); }
  }
}
