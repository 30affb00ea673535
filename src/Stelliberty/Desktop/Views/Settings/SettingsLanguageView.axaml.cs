/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace Stelliberty.Desktop.Views.Settings;

public sealed partial class SettingsLanguageView : UserControl
{
    public SettingsLanguageView()
    {
        InitializeComponent();
    }
}
