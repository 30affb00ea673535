using Avalonia.Threading;
using Stelliberty.Desktop;

namespace Stelliberty.Tests;

/// <summary>The program's own App, its services made anew from the harness's settings.json, the core started as at start.</summary>
public static class AppHarness
{
    public static async Task<App> StartAsync(CoreHarness harness)
    {
        var app = TestApp.Started();
        app.CreateServices();
        harness.AppCore = app.Core;
        await app.StartCoreAsync();
        return app;
    }

    /// <summary>Waits, letting the UI thread run, until the condition holds or the time is up.</summary>
    public static async Task<bool> Until(Func<bool> condition, int seconds = 10)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > until)
                return false;
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
        return true;
    }
}
