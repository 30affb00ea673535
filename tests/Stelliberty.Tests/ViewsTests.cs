/*
 * Walks the main window through each sidebar page and the settings sub-pages, forward and back.
 * After every step it checks which settings view is showing, and at the end that TestApp's sink
 * logged no binding errors. VisibleSettingsView picks the one settings view that is effectively
 * visible and has visible content. When that content is a panel, at least one of its children must
 * be visible.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Stelliberty.Desktop;
using Stelliberty.Desktop.Views;
using Stelliberty.Desktop.Views.Settings;
using Xunit;

namespace Stelliberty.Tests;

public class ViewsTests
{
    private static Type? VisibleSettingsView(SettingsView host) =>
        host.GetVisualDescendants().OfType<UserControl>()
            .Where(v => v.GetType().Namespace == typeof(SettingsRootView).Namespace && v.IsEffectivelyVisible
                && v.Content is Control { IsVisible: true } content && (content is not Panel panel || panel.Children.Any(c => c.IsVisible)))
            .Select(v => v.GetType()).SingleOrDefault();

    [AvaloniaFact]
    public void The_main_window_walks_the_sidebar_and_the_settings_pages_forward_and_back_without_binding_errors()
    {
        var app = TestApp.Started();
        // The error list is shared by all tests in the process, so it is cleared before this walk.
        TestApp.BindingErrors.Clear();
        var window = new MainWindow(app);
        window.Show();
        foreach (var (page, view) in new[] { ("home", typeof(HomeView)), ("connections", typeof(ConnectionView)), ("rules", typeof(RuleView)), ("coreLog", typeof(CoreLogView)), ("settings", typeof(SettingsView)) })
        {
            window.Show(page);
            // Running queued dispatcher jobs lets bindings and page switches settle before the
            // check.
            Dispatcher.UIThread.RunJobs();
            Assert.IsType(view, ((ContentControl)window.GetVisualDescendants().OfType<ContentControl>().First(c => c.Content is Control && c.Content.GetType() == view)).Content);
        }

        var host = (SettingsView)window.Page("settings");
        var settings = app.Settings!;
        // Runs the action, lets queued work finish and asserts which settings view is then shown.
        void Step(Action act, Type expected)
        {
            act();
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(expected, VisibleSettingsView(host));
        }
        Step(() => { }, typeof(SettingsRootView));
        Step(() => settings.Root.OpenThemeCommand.Execute(null), typeof(SettingsThemeView));
        Step(() => settings.GoBackCommand.Execute(null), typeof(SettingsRootView));
        Step(() => settings.Root.OpenLanguageCommand.Execute(null), typeof(SettingsLanguageView));
        Step(() => settings.GoBackCommand.Execute(null), typeof(SettingsRootView));
        Step(() => settings.Root.OpenClashFeaturesCommand.Execute(null), typeof(SettingsClashFeaturesView));
        // Each feature page opens from ClashFeatures, and GoBack returns there, so going back
        // moves up one level at a time.
        foreach (var (open, view) in new (Action, Type)[]
        {
            (() => settings.ClashFeatures.OpenNetworkCommand.Execute(null), typeof(SettingsNetworkView)),
            (() => settings.ClashFeatures.OpenPortControlCommand.Execute(null), typeof(SettingsPortControlView)),
            (() => settings.ClashFeatures.OpenSystemIntegrationCommand.Execute(null), typeof(SettingsSystemIntegrationView)),
            (() => settings.ClashFeatures.OpenDnsCommand.Execute(null), typeof(SettingsDnsView)),
            (() => settings.ClashFeatures.OpenPerformanceCommand.Execute(null), typeof(SettingsPerformanceView)),
            (() => settings.ClashFeatures.OpenCoreLogCommand.Execute(null), typeof(SettingsCoreLogView)),
        })
        {
            Step(open, view);
            Step(() => settings.GoBackCommand.Execute(null), typeof(SettingsClashFeaturesView));
        }
        Step(() => settings.GoBackCommand.Execute(null), typeof(SettingsRootView));
        Step(() => settings.Root.OpenAppBehaviorCommand.Execute(null), typeof(SettingsAppBehaviorView));
        Step(() => settings.GoBackCommand.Execute(null), typeof(SettingsRootView));
        Step(() => settings.Root.OpenDataCommand.Execute(null), typeof(SettingsDataView));
        Step(() => settings.GoBackCommand.Execute(null), typeof(SettingsRootView));
        Step(() => settings.Root.OpenAboutCommand.Execute(null), typeof(SettingsAboutView));
        // Update opens from About, so two GoBack steps are needed to reach the root.
        Step(() => settings.About.CheckUpdateCommand.Execute(null), typeof(SettingsUpdateView));
        Step(() => settings.GoBackCommand.Execute(null), typeof(SettingsAboutView));
        Step(() => settings.GoBackCommand.Execute(null), typeof(SettingsRootView));

        // On failure the message lists every recorded binding error.
        Assert.True(TestApp.BindingErrors.Count == 0, string.Join("\n", TestApp.BindingErrors));
        window.Close();
    }
}
