using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace Stelliberty.Desktop.Views;

public sealed partial class ConnectionView : UserControl
{
    /// <summary>
    /// Builds the connections page; its layout is loaded from the paired markup file when
    /// constructed.
    /// </summary>
    public ConnectionView()
    {
        // Must run first so the named root grid exists before any code uses it.
        InitializeComponent();
    }
}
