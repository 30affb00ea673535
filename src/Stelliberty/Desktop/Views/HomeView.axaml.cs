using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Stelliberty.Desktop.Presentation.Controls.Base;
using Stelliberty.Desktop.Presentation.Widgets.Rule;
using Stelliberty.Desktop.Presentation.Widgets.Settings;
using Stelliberty.Desktop.Presentation.Widgets.SubModule.Proxy;
using Stelliberty.Desktop.Ui.Imports;
using Stelliberty.Desktop.ViewModels.Network;
using Stelliberty.Services.Import;
using Stelliberty.Services.Proxy;
using Stelliberty.Services.Proxy.Models;

namespace Stelliberty.Desktop.Views;

public sealed partial class HomeView : UserControl
{
    /// <summary>
    /// The view holds no logic of its own; all page content comes from the XAML layout, so only the
    /// constructor is needed.
    /// </summary>
    public HomeView()
    {
        // Loads the XAML layout; named controls stay null until this runs.
        InitializeComponent();
    }
}
