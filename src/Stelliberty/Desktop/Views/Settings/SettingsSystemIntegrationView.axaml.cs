using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings;

public sealed partial class SettingsSystemIntegrationView : UserControl
{
    /// <summary>
    /// Markup loads only through InitializeComponent, which the markup-generated partial supplies.
    /// </summary>
    public SettingsSystemIntegrationView()
    {
        InitializeComponent();
    }
}
