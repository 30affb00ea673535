/*
 * Code-behind for a settings control whose content is defined in markup.
 */
using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings;

public sealed partial class SettingsThemeView : UserControl
{
    public SettingsThemeView()
    {
        // Loads the paired markup and builds the control's content.
        InitializeComponent();
    }
}
