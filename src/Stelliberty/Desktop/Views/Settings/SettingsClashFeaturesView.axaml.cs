/*
 * Avalonia user control whose content is defined by its paired markup file.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Stelliberty.Desktop.Views.Settings;
public sealed partial class SettingsClashFeaturesView : UserControl
{
    public SettingsClashFeaturesView()
    {
        // Loads the controls declared in the markup into this view.
        InitializeComponent();
    }
}
