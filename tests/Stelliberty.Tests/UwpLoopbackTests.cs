/*
 * Tests the loopback exemption dialog of the system integration settings section. WithStandIn
 * writes three app containers to a temporary JSON file, one of them exempt, and swaps the
 * section's LoopbackExemptions for a JsonAppContainers reading that file. NoAppContainers covers
 * the empty case. Saved reads the file back as a SID-to-exempt map, so saves are checked on disk.
 */
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Stelliberty.Application.Platform;
using Stelliberty.Presentation.ViewModels;
using Stelliberty.Stubs;
using Xunit;

namespace Stelliberty.Tests;

public class UwpLoopbackTests
{
    private static (SystemIntegrationSection Dialog, string File) WithStandIn()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("stelliberty-uwp-").FullName, "containers.json");
        File.WriteAllText(file, JsonSerializer.Serialize(new[]
        {
            new AppContainer("S-1-15-2-1", "Mail and Calendar", "microsoft.windowscommunicationsapps", false),
            new AppContainer("S-1-15-2-2", "Microsoft Store", "Microsoft.WindowsStore", true),
            new AppContainer("S-1-15-2-3", "Weather", "Microsoft.BingWeather", false),
        }));
        // The section belongs to the shared App, so each test replaces its LoopbackExemptions
        // before opening the dialog.
        var dialog = TestApp.Started().Settings!.SystemIntegration;
        dialog.LoopbackExemptions = new JsonAppContainers(file);
        return (dialog, file);
    }

    private static Dictionary<string, bool> Saved(string file) =>
        JsonSerializer.Deserialize<List<AppContainer>>(File.ReadAllText(file))!.ToDictionary(c => c.Sid, c => c.IsExempt);

    [AvaloniaFact]
    public void The_dialog_lists_searches_selects_inverts_saves_and_cancels()
    {
        var (dialog, file) = WithStandIn();
        dialog.ShowSystemIntegrationUwpLoopbackCommand.Execute(null);
        Assert.True(dialog.ShowUwpLoopbackDialog);
        Assert.Equal(3, dialog.FilteredUwpLoopbackItems.Count);
        Assert.Equal("3 app containers", dialog.UwpLoopbackStatus);

        // The search ignores case and matches the package names; two of the three start with that
        // text.
        dialog.UwpLoopbackSearchText = "microsoft.w";
        Assert.Equal(2, dialog.FilteredUwpLoopbackItems.Count);
        dialog.UwpLoopbackSearchText = "WEATHER";
        dialog.SelectAllUwpLoopbackItemsCommand.Execute(null);
        dialog.UwpLoopbackSearchText = "";
        // Worked through: the search left only the third item, and select-all made it exempt. With
        // the search cleared, invert flips all three: the first becomes exempt and the other two
        // not. That gives the saved map below.
        dialog.InvertUwpLoopbackItemsCommand.Execute(null);
        dialog.SaveUwpLoopbackDialogCommand.Execute(null);
        Assert.False(dialog.ShowUwpLoopbackDialog);
        Assert.Equal(new Dictionary<string, bool> { ["S-1-15-2-1"] = true, ["S-1-15-2-2"] = false, ["S-1-15-2-3"] = false }, Saved(file));

        dialog.ShowSystemIntegrationUwpLoopbackCommand.Execute(null);
        dialog.SelectAllUwpLoopbackItemsCommand.Execute(null);
        // Hiding discards the select-all, so the file still holds one exempt entry.
        dialog.HideUwpLoopbackDialogCommand.Execute(null);
        Assert.False(dialog.ShowUwpLoopbackDialog);
        Assert.Equal(1, Saved(file).Count(e => e.Value));
    }

    [AvaloniaFact]
    public void Invert_acts_only_on_the_items_shown()
    {
        var (dialog, _) = WithStandIn();
        dialog.ShowSystemIntegrationUwpLoopbackCommand.Execute(null);
        dialog.UwpLoopbackSearchText = "store";
        // Only the one exempt item is shown, and invert clears it while the hidden ones stay as
        // they were, so all three end unexempt.
        dialog.InvertUwpLoopbackItemsCommand.Execute(null);
        dialog.UwpLoopbackSearchText = "";
        Assert.Equal(new[] { false, false, false }, dialog.FilteredUwpLoopbackItems.Select(i => i.IsExempt));
    }

    [AvaloniaFact]
    public void Without_app_containers_the_status_says_so()
    {
        var dialog = TestApp.Started().Settings!.SystemIntegration;
        dialog.LoopbackExemptions = new NoAppContainers();
        dialog.ShowSystemIntegrationUwpLoopbackCommand.Execute(null);
        Assert.True(dialog.ShowUwpLoopbackDialog);
        Assert.Empty(dialog.FilteredUwpLoopbackItems);
        Assert.Equal("This system has no app containers.", dialog.UwpLoopbackStatus);
        dialog.HideUwpLoopbackDialogCommand.Execute(null);
        Assert.False(dialog.ShowUwpLoopbackDialog);
    }
}
