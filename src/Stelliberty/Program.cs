/*
 * Starts the Avalonia desktop app with App, platform detection, the Inter font and trace logging,
 * and returns its exit code.
 */
using System;
using Avalonia;
using Stelliberty.Desktop;

namespace Stelliberty;

public static class Program
{
    [STAThread]
    public static int Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();
}
