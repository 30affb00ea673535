/*
 * Code-behind for an Avalonia user control; its layout comes from paired markup.
 */
using Avalonia.Controls;

namespace Stelliberty.Desktop.Views;

public sealed partial class HomeView : UserControl
{
    public HomeView()
    {
        // Loads the markup-defined controls; named children exist only after this call.
        InitializeComponent();
    }
}
