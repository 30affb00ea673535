/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings;

public sealed partial class SettingsPortControlView : UserControl {
    public SettingsPortControlView() {
        InitializeComponent();
    }
}
