/*
 * Avalonia user control whose constructor does nothing beyond loading its XAML layout.
 */
using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings {
  public sealed partial class SettingsDnsView : UserControl {
    public SettingsDnsView() {
      InitializeComponent();
    }
  }
}
