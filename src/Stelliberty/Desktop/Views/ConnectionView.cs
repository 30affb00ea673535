using Avalonia.Controls;

namespace Stelliberty.Desktop.Views;

public sealed partial class ConnectionView : UserControl
{
    // The controls the entrance animation fades; Build sets them on the controls it creates.
    private Control? BackgroundIcon;
    private Control? SummaryCard;
    private Control? UploadCard;
    private Control? DownloadCard;
    private Control? ConnectionListScroller;

    /// <summary>
    /// Builds the connections page; its layout is built in code by Build when constructed.
    /// </summary>
    public ConnectionView()
    {
        // Must run first so the named root grid exists before any code uses it.
        InitializeComponent();
    }
}
