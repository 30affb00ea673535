/*
 * Avalonia user control whose constructor loads the layout from its paired XAML markup.
 */
using Avalonia.Controls;

namespace Stelliberty.Desktop.Views;
public sealed partial class CoreLogView : UserControl
{
    public CoreLogView()
    {
        InitializeComponent();
    }
}
