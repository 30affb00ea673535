using System.Collections.Generic;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Stelliberty.Desktop.Localization;
using Stelliberty.Desktop.Views;
using Stelliberty.Presentation.ViewModels;

namespace Stelliberty.Desktop;

/// <summary>The main window: a sidebar of pages and the host of the page that is shown.</summary>
public sealed class MainWindow : Window
{
    private readonly App _app;
    private readonly ContentControl _host = new() { Margin = new Thickness(16, 20, 0, 0) };
    private readonly Dictionary<string, Control> _pages = new();
    private readonly Dictionary<string, Button> _buttons = new();
    private WindowNotificationManager? _notifications;

    public MainWindow(App app)
    {
        _app = app;
        Title = "Stelliberty";
        Width = 1180;
        Height = 760;
        MinWidth = 900;
        MinHeight = 560;
        this.Bind(BackgroundProperty, this.GetResourceObservable("AppRootSurfaceBrush"));

        _pages["home"] = new HomeView { DataContext = app.Connections };
        _pages["connections"] = new ConnectionView { DataContext = app.Connections };
        _pages["rules"] = new RuleView { DataContext = app.Rules };
        _pages["coreLog"] = new CoreLogView { DataContext = app.CoreLogs };
        _pages["settings"] = new SettingsView(app.Settings!);

        var sidebar = new StackPanel { Spacing = 4, Margin = new Thickness(12, 20, 12, 12), Width = 180 };
        var brand = new TextBlock { Text = "Stelliberty", FontSize = 18, FontWeight = FontWeight.SemiBold, Margin = new Thickness(10, 0, 0, 16) };
        brand.Bind(TextBlock.ForegroundProperty, brand.GetResourceObservable("AppTextPrimaryBrush"));
        sidebar.Children.Add(brand);
        foreach (var (page, key) in new[] { ("home", "Nav.Home"), ("connections", "Nav.Connections"), ("rules", "Nav.Rules"), ("coreLog", "Nav.CoreLog"), ("settings", "Nav.Settings") })
        {
            var button = new Button
            {
                Classes = { "list-chip" },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(12, 10),
                Content = new TextBlock { [!TextBlock.TextProperty] = new LocExtension(key).ProvideValue(null!) },
            };
            AutomationProperties.SetAutomationId(button, "Nav." + page);
            button.Click += (_, _) => Show(page);
            _buttons[page] = button;
            sidebar.Children.Add(button);
        }

        var side = new Border { Child = sidebar };
        side.Bind(Border.BackgroundProperty, side.GetResourceObservable("AppSurfaceBrush"));
        Grid.SetColumn(_host, 1);
        Content = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Children = { side, _host } };

        Notices.Shown += (title, message, kind) => Dispatcher.UIThread.Post(() =>
            _notifications?.Show(new Notification(title, message, kind switch
            {
                NoticeKind.Success => NotificationType.Success,
                NoticeKind.Warning => NotificationType.Warning,
                NoticeKind.Error => NotificationType.Error,
                _ => NotificationType.Information,
            })));
        Show("home");
    }

    public string CurrentPage { get; private set; } = "";

    public Control Page(string page) => _pages[page];

    protected override void OnLoaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnLoaded(e);
        _notifications = new WindowNotificationManager(this) { Position = NotificationPosition.BottomRight, MaxItems = 3 };
    }

    /// <summary>Shows a sidebar page; the connections poll runs while Home or Connections shows.</summary>
    public void Show(string page)
    {
        CurrentPage = page;
        _host.Content = _pages[page];
        foreach (var (name, button) in _buttons)
            button.Classes.Set("selected", name == page);
        _app.Connections!.IsActive = page is "home" or "connections";
        if (page == "connections")
            _ = ((ConnectionView)_pages[page]).PlayEntranceAnimationAsync();
        if (page == "rules")
            _ = _app.Rules!.ActivateAsync();
    }
}
