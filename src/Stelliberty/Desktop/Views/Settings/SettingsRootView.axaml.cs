/*
 * Avalonia user control whose constructor just loads its paired XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Stelliberty.Desktop.Views.Settings;

public sealed partial class SettingsRootView : UserControl
{
    public SettingsRootView()
    {
        InitializeComponent();
    }
}
