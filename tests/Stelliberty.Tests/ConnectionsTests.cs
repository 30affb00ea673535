/*
 * Tests of the connections page. The first runs the program's own App and core end to end:
 * requests to the harness server are held unanswered, so their connections stay open while the
 * page lists, pauses and closes them. The others feed ConnectionViewModel hand-built snapshots
 * through Update, so filtering, row reuse and speed arithmetic are checked without a core.
 */
using System.Text.Json.Nodes;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Stelliberty.Desktop;
using Stelliberty.Presentation.ViewModels;
using Xunit;

namespace Stelliberty.Tests;

public class ConnectionsTests
{
    [AvaloniaFact]
    public async Task The_connections_page_shows_traffic_through_the_core_and_closes_it()
    {
        await using var harness = new CoreHarness();
        var app = await AppHarness.StartAsync(harness);
        var window = new MainWindow(app);
        window.Show();
        window.Show("connections");
        // While the background icon fades in, the toolbar and the list wait hidden for their batch.
        var page = window.Page("connections").GetLogicalDescendants().OfType<Control>().ToList();
        // Right after navigation both parts must still have opacity 0, as they wait hidden for
        // their batch.
        Assert.All(new[] { "Connections.Toolbar", "Connections.ListScroll" },
            id => Assert.Equal(0, page.Single(c => AutomationProperties.GetAutomationId(c) == id).Opacity));
        var vm = app.Connections!;

        // Not awaited: the server holds its answers until Release, so both connections remain open
        // to be listed.
        var first = harness.GetThroughProxyAsync($"http://localhost:{harness.ServerPort}/a");
        var second = harness.GetThroughProxyAsync($"http://127.0.0.1:{harness.ServerPort}/b");
        Assert.True(await AppHarness.Until(() => vm.FilteredConnections.Count == 2));
        var row = vm.FilteredConnections.Single(r => r.HostText.StartsWith("localhost"));
        Assert.Equal($"localhost:{harness.ServerPort}", row.HostText);
        Assert.Equal("Domain (localhost)", row.RuleText);
        Assert.Equal("DIRECT", row.ChainText);
        Assert.Equal(2, vm.DirectCount);

        vm.ShowDetailCommand.Execute(row.Id);
        Assert.True(vm.IsDetailDialogOpen);
        Assert.Equal("DIRECT", vm.DetailSummaryChain);
        Assert.Contains(vm.DetailGroups.SelectMany(g => g.Rows), r => r.Value == row.HostText);
        vm.CloseDetailDialogCommand.Execute(null);

        vm.TogglePauseCommand.Execute(null);
        Assert.True(vm.IsPaused);
        var third = harness.GetThroughProxyAsync($"http://127.0.0.1:{harness.ServerPort}/c");
        // A condition that never holds makes Until a plain two-second wait that keeps running the
        // UI thread. While paused, the third connection must not reach the list.
        await AppHarness.Until(() => false, 2);
        Assert.Equal(2, vm.FilteredConnections.Count);
        vm.TogglePauseCommand.Execute(null);
        Assert.True(await AppHarness.Until(() => vm.FilteredConnections.Count == 3));

        // Closing through the core ends the held request before any answer, so the awaited read
        // completes with an empty string.
        await vm.CloseConnectionCommand.ExecuteAsync(row.Id);
        Assert.Equal("", await first);
        var remaining = await harness.Core.Client.GetConnectionsAsync();
        // The second and third requests are still open in the core.
        Assert.Equal(2, remaining!["connections"]!.AsArray().Count);

        await vm.CloseAllCommand.ExecuteAsync(null);
        Assert.Equal("", await second);
        Assert.Equal("", await third);
        Assert.Empty(vm.FilteredConnections);
        Assert.True(vm.EmptyStateVisible);
        window.Close();
    }

    /// <summary>
    /// Builds JSON shaped like the core's connection list: the running upload and download totals,
    /// plus one entry per tuple. Each entry has a fixed network, IP, port and start time and a
    /// chain of one name. The tree is returned as a parsed copy of its JSON text.
    /// </summary>
    private static JsonNode Snapshot(long upload, long download, params (string Id, string Host, string Chain, string Rule, string Process, long Down)[] connections) =>
        JsonNode.Parse(new JsonObject
        {
            ["uploadTotal"] = upload,
            ["downloadTotal"] = download,
            ["connections"] = new JsonArray(connections.Select(c => (JsonNode)new JsonObject
            {
                ["id"] = c.Id,
                ["metadata"] = new JsonObject { ["network"] = "tcp", ["host"] = c.Host, ["destinationIP"] = "10.0.0.1", ["destinationPort"] = "443", ["process"] = c.Process },
                ["upload"] = 0,
                ["download"] = c.Down,
                ["start"] = "2026-01-01T00:00:00Z",
                ["chains"] = new JsonArray(c.Chain),
                ["rule"] = c.Rule,
                ["rulePayload"] = "",
            }).ToArray()),
        }.ToJsonString())!;

    [AvaloniaFact]
    public void Chips_and_search_decide_the_list_and_the_empty_text()
    {
        // With no client, the view model changes only through the Update calls below.
        var vm = new ConnectionViewModel(null);
        Assert.Equal("No connections", vm.EmptyText);
        vm.Update(Snapshot(0, 0,
            ("1", "alpha.example.com", "DIRECT", "DomainSuffix", "firefox", 0),
            ("2", "beta.test", "Proxy", "Match", "curl", 0)), DateTime.UtcNow);
        // Two rows are shown: one whose chain is DIRECT and one whose chain is Proxy.
        Assert.Equal((2, 1, 1), (vm.FilteredCount, vm.DirectCount, vm.ProxyCount));

        vm.SetProxyFilterCommand.Execute(null);
        Assert.Equal(new[] { "2" }, vm.FilteredConnections.Select(r => r.Id));
        Assert.True(vm.IsProxyFilterSelected && !vm.IsAllFilterSelected);
        vm.SetDirectFilterCommand.Execute(null);
        Assert.Equal(new[] { "1" }, vm.FilteredConnections.Select(r => r.Id));

        vm.SetAllFilterCommand.Execute(null);
        // Search ignores case and matches the process name here, and the rule name on the next
        // search.
        vm.SearchText = "CURL";
        Assert.Equal(new[] { "2" }, vm.FilteredConnections.Select(r => r.Id));
        vm.SearchText = "domainsuffix";
        Assert.Equal(new[] { "1" }, vm.FilteredConnections.Select(r => r.Id));
        // Once a search hides every row, the empty text changes from "No connections" to "No
        // connection matches".
        vm.SearchText = "nothing-like-this";
        Assert.True(vm.EmptyStateVisible);
        Assert.Equal("No connection matches", vm.EmptyText);
        vm.SearchText = "";
        Assert.Equal(2, vm.FilteredCount);

        // A connection that is gone leaves; one that stays keeps its row.
        var kept = vm.FilteredConnections.Single(r => r.Id == "1");
        // A snapshot without id 2 drops that row, and Assert.Same shows that the row for id 1 is
        // the same object, not rebuilt.
        vm.Update(Snapshot(0, 0, ("1", "alpha.example.com", "DIRECT", "DomainSuffix", "firefox", 0)), DateTime.UtcNow);
        Assert.Same(kept, Assert.Single(vm.FilteredConnections));
    }

    [AvaloniaFact]
    public void Speeds_are_the_byte_deltas_between_two_polls()
    {
        var vm = new ConnectionViewModel(null);
        var start = new DateTime(2026, 1, 1, 0, 0, 10, DateTimeKind.Utc);
        // The first poll has nothing earlier to compare with, so its speed is 0 B/s.
        vm.Update(Snapshot(1000, 5000, ("1", "a.test", "DIRECT", "Match", "", 5000)), start);
        Assert.Equal("0 B/s", vm.TotalDownloadSpeedText);
        // Two seconds later, upload grew 512 bytes, giving 256 B/s. Download grew 3 MiB, giving
        // 1.5 MB/s, so the MB shown is 1024 × 1024 bytes.
        vm.Update(Snapshot(1512, 5000 + 3 * 1024 * 1024, ("1", "a.test", "DIRECT", "Match", "", 5000 + 3 * 1024 * 1024)), start.AddSeconds(2));
        Assert.Equal("256 B/s", vm.TotalUploadSpeedText);
        Assert.Equal("1.5 MB/s", vm.TotalDownloadSpeedText);
        var row = Assert.Single(vm.FilteredConnections);
        Assert.Equal("3.0 MB · 1.5 MB/s", row.DownloadText);
        // The snapshot's fixed start time lies twelve seconds before the second poll's time. So
        // the duration is counted against the time passed to Update, not the clock.
        Assert.Equal("00:00:12", row.DurationText);
        Assert.Equal("2.0 KB", ConnectionViewModel.FormatBytes(2048));
    }
}
