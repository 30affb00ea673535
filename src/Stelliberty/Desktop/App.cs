using System;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using CompiledAvaloniaXaml;
using Stelliberty.Application.Core;
using Stelliberty.Application.Diagnostics;
using Stelliberty.Application.Settings;
using Stelliberty.Desktop.Localization;
using Stelliberty.Presentation.ViewModels;

namespace Stelliberty.Desktop;

/// <summary>
/// The application: theme, colours and every style of the program; then the preferences, the
/// core, the view models and the main window.
/// </summary>
public sealed class App : Avalonia.Application
{
    private PosixSignalRegistration? _terminate;

    public CoreManager? Core { get; private set; }
    public SettingsViewModel? Settings { get; private set; }
    public ConnectionViewModel? Connections { get; private set; }
    public RuleViewModel? Rules { get; private set; }
    public CoreLogsViewModel? CoreLogs { get; private set; }

    public override void Initialize()
    {
        // Fluent comes first and the program's styles last, so the later styles win where they set
        // the same properties.
        Styles.Add(new FluentTheme());
        Resources.MergedDictionaries.Add((ResourceDictionary)AvaloniaXamlLoader.Load(new Uri("avares://stelliberty/Styles/Theme.axaml")));
        var styles = new Styles();
        // All program style sets are filled into one Styles collection, which is added once.
        var context = XamlIlContext.ForStyles(styles);
        AvaloniaResources.PopulatePrimitivesStyles(context, styles);
        AvaloniaResources.PopulateProxyStyles(context, styles);
        AvaloniaResources.PopulateMenuStyles(context, styles);
        AvaloniaResources.PopulateDialogStyles(context, styles);
        AvaloniaResources.PopulateSettingsStyles(context, styles);
        AvaloniaResources.PopulateListPageStyles(context, styles);
        HomeStylesBuilder.Populate(context, styles);
        Styles.Add(styles);
    }

    /// <summary>Creates the preferences, the core and the view models, as the program starts with them.</summary>
    public void CreateServices()
    {
        var preferences = Preferences.Load();
        // The language is set before any view model below is created.
        Localizer.Instance.SetLanguage(preferences.Language);
        Core = new CoreManager(preferences);
        Settings = new SettingsViewModel(Core);
        Connections = new ConnectionViewModel(Core.Client);
        Rules = new RuleViewModel(Core.Client);
        CoreLogs = new CoreLogsViewModel(Core.Client);
        Settings.AppearanceChanged += ApplyAppearance;
        // A new log level reopens the core log stream with that level.
        Settings.CoreLogLevelChanged += level => CoreLogs.StartStream(level);
        // Reloaded is raised on whatever thread ApplyAsync continues on, so the rule refresh is
        // posted to the UI thread.
        Core.Reloaded += () => Avalonia.Threading.Dispatcher.UIThread.Post(() => Rules.RefreshListCommand.Execute(null));
        // With no main window yet, this sets the theme and brushes only. The call after the window
        // is set also applies the transparency hint.
        ApplyAppearance();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            CreateServices();
            var window = new MainWindow(this);
            desktop.MainWindow = window;
            ApplyAppearance();
            // The core is stopped on normal exit and on SIGTERM. The SIGTERM handler does not
            // cancel, so termination still goes ahead after Stop.
            desktop.Exit += (_, _) => Core!.Stop();
            // Held in a field so the registration stays in force for the app's lifetime.
            _terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, _ => Core!.Stop());
            // The core starts once the window is shown, so the UI is up before the wait for the
            // socket.
            window.Opened += async (_, _) => await StartCoreAsync();
        }
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>Starts the core, opens its log stream and the update schedule; a failure is a notice.</summary>
    public async System.Threading.Tasks.Task StartCoreAsync()
    {
        var error = await Core!.StartAsync();
        if (error != null)
            Notices.Show(Localizer.Instance["Notice.CoreFailed.Title"], error, NoticeKind.Error);
        else
            CoreLogs!.StartStream(Core.Preferences.CoreLogLevel);
        // The update schedule runs even when the core failed to start.
        Settings!.Update.Schedule();
    }

    /// <summary>Theme mode, accent colour and window effect, from the preferences.</summary>
    public void ApplyAppearance()
    {
        var p = Core!.Preferences;
        // Any value other than Light or Dark follows the system theme.
        RequestedThemeVariant = p.ThemeMode switch { "Light" => ThemeVariant.Light, "Dark" => ThemeVariant.Dark, _ => ThemeVariant.Default };
        // An accent text that Color.Parse cannot read throws here.
        var accent = Color.Parse(Settings!.Theme.AccentHex);
        Resources["AppAccentBrush"] = new SolidColorBrush(accent);
        Resources["AppSpinnerForegroundBrush"] = new SolidColorBrush(accent);
        // The tints reuse the accent at 15 %, 50 % and 10 % opacity.
        Resources["AppAccentSubtleBrush"] = new SolidColorBrush(accent, 0.15);
        Resources["AppAccentBorderBrush"] = new SolidColorBrush(accent, 0.5);
        Resources["AppAccentTintBrush"] = new SolidColorBrush(accent, 0.1);
        Resources["SystemAccentColor"] = accent;
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
            window.TransparencyLevelHint = p.WindowEffect switch
            {
                "Mica" => new[] { WindowTransparencyLevel.Mica },
                "Acrylic" => new[] { WindowTransparencyLevel.AcrylicBlur },
                _ => new[] { WindowTransparencyLevel.None },
            };
        AppLogger.Info($"Appearance: {p.ThemeMode}, accent {Settings.Theme.AccentHex}, effect {p.WindowEffect}");
    }
}
