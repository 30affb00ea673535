using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Stelliberty.Desktop;
using Stelliberty.Desktop.Views;
using Xunit;

namespace Stelliberty.Tests;

public class ViewsTests
{
    [AvaloniaFact]
    public void Every_page_view_loads_with_its_view_model_without_binding_errors()
    {
        var app = TestApp.Started();
        TestApp.BindingErrors.Clear();
        var window = new MainWindow(app);
        window.Show();
        foreach (var page in new[] { "home", "connections", "rules", "coreLog", "settings" })
        {
            window.Show(page);
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        }
        foreach (var settingsPage in new[] { "root", "theme", "language", "clash", "about", "update", "network", "portControl", "systemIntegration", "dns", "performance", "coreLog" })
        {
            app.Settings!.Open(settingsPage);
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        }
        Assert.IsType<ConnectionView>(window.Page("connections"));
        Assert.True(TestApp.BindingErrors.Count == 0, string.Join("\n", TestApp.BindingErrors));
        window.Close();
    }
}
