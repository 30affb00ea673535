/*
 * Tests of settings pages that act outside the program: the autostart entry written under
 * XDG_CONFIG_HOME, and the data folder handed to whichever xdg-open comes first on PATH.
 * Environment variables are process-wide, so each test restores the ones it changed in finally.
 */
using Avalonia.Headless.XUnit;
using Stelliberty.Application.Settings;
using Xunit;

namespace Stelliberty.Tests;

public class GeneralPagesTests
{
    /// <summary>
    /// This climbs from the test output folder to the first ancestor that contains a folder named
    /// stubs, and returns the named folder under it.
    /// </summary>
    private static string RepositoryFolder(string name)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir!.FullName, "stubs")))
            dir = dir.Parent;
        return Path.Combine(dir.FullName, name);
    }

    [AvaloniaFact]
    public void App_behaviour_toggle_writes_and_removes_the_autostart_entry()
    {
        var config = Directory.CreateTempSubdirectory("stelliberty-xdg-").FullName;
        var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        try
        {
            // AppBehavior has a single item here, and its status text names the entry's path.
            var item = TestApp.Started().Settings!.AppBehavior.Items.Single();
            var entry = Path.Combine(config, "autostart", "stelliberty.desktop");
            Assert.False(item.IsEnabled);
            Assert.Contains(entry, item.StatusText);
            item.IsEnabled = true;
            Assert.True(item.IsEnabled);
            // Turning the toggle on writes a desktop entry with an Exec= line, and turning it off
            // deletes the file.
            Assert.Contains("Exec=", File.ReadAllText(entry));
            item.IsEnabled = false;
            Assert.False(File.Exists(entry));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
        }
    }

    [AvaloniaFact]
    public void A_toggle_that_cannot_write_the_entry_warns_and_stays_off()
    {
        var config = Directory.CreateTempSubdirectory("stelliberty-xdg-").FullName;
        // A plain file where the autostart folder belongs makes writing the entry fail, so the
        // toggle must fall back to off and show a warning.
        File.WriteAllText(Path.Combine(config, "autostart"), "a file where the folder should be");
        var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        try
        {
            var item = TestApp.Started().Settings!.AppBehavior.Items.Single();
            item.IsEnabled = true;
            Assert.False(item.IsEnabled);
            Assert.True(item.HasWarningText);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
        }
    }

    [AvaloniaFact]
    public async Task Data_page_shows_the_data_folder_and_hands_it_to_the_opener()
    {
        var log = Path.Combine(Directory.CreateTempSubdirectory("stelliberty-open-").FullName, "opened.log");
        var path = Environment.GetEnvironmentVariable("PATH");
        // Putting this folder first on PATH makes its xdg-open run, and XDG_OPEN_LOG names the
        // file where it records what it was given.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(RepositoryFolder("stubs"), "xdg-open") + ":" + path);
        Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
        try
        {
            var data = TestApp.Started().Settings!.Data;
            Assert.Equal(DataFolder.Path, data.FolderPath);
            data.OpenFolderCommand.Execute(null);
            // The opener runs as a separate process, so the test waits for its log to name the
            // data folder.
            Assert.True(await AppHarness.Until(() => File.Exists(log) && File.ReadAllText(log).Trim() == DataFolder.Path));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", null);
        }
    }
}
