/*
 * Test set-up for Avalonia's headless runner. The assembly attribute tells the runner to build the
 * program's App through BuildAvaloniaApp. That method points DataFolder at a temporary folder per
 * process and installs a log sink. The sink records binding, property and control warnings and
 * errors into BindingErrors, which ViewsTests expects to stay empty. Started hands tests the one
 * running App, creating its services only once.
 */
using Avalonia;
using Avalonia.Headless;
using Avalonia.Logging;
using Stelliberty.Application.Settings;

[assembly: AvaloniaTestApplication(typeof(Stelliberty.Tests.TestApp))]

namespace Stelliberty.Tests;

/// <summary>The program's own App, headless, with a data folder of its own and a log of binding errors.</summary>
public static class TestApp
{
    public static readonly List<string> BindingErrors = new();

    public static AppBuilder BuildAvaloniaApp()
    {
        // The process id keeps concurrent test runs from sharing preference and config files.
        DataFolder.Path = Path.Combine(Path.GetTempPath(), "stelliberty-tests-" + Environment.ProcessId);
        Logger.Sink = new ErrorSink();
        return AppBuilder.Configure<Desktop.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>The running App with its services made as the program makes them.</summary>
    public static Desktop.App Started()
    {
        var app = (Desktop.App)Avalonia.Application.Current!;
        // Services are created only when none exist, so later tests reuse those of earlier ones.
        if (app.Settings == null)
            app.CreateServices();
        return app;
    }

    private sealed class ErrorSink : ILogSink
    {
        public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning && area is LogArea.Binding or LogArea.Property or LogArea.Control;

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => Add(area, messageTemplate, Array.Empty<object?>());

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues) =>
            Add(area, messageTemplate + " @" + (source as Avalonia.StyledElement)?.GetType().Name + " " + string.Join(",", (source as Avalonia.StyledElement)?.Classes ?? new()), propertyValues);

        private static void Add(string area, string template, object?[] values)
        {
            // Locked so log calls arriving together cannot corrupt the list.
            lock (BindingErrors)
                BindingErrors.Add($"[{area}] {template} {string.Join(" | ", values)}");
        }
    }
}
