/*
 * Avalonia user control code-behind whose constructor only loads its markup.
 */
using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings;

public sealed partial class SettingsPerformanceView : UserControl
{
    public SettingsPerformanceView()
    {
        // Without this call, the controls declared in the markup are never created.
        InitializeComponent();
    }
}
