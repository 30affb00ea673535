/*
 * Tests of the core log page. One test runs the program's own App and core at info level, makes
 * one answered request and one failing request, then lowers the level to warning and checks that
 * no new info lines arrive. The other tests feed CoreLogsViewModel lines through Add, checking
 * level chips, search, pause, clear and the line limit.
 */
using Avalonia.Headless.XUnit;
using Stelliberty.Desktop;
using Stelliberty.Presentation.ViewModels;
using Xunit;

namespace Stelliberty.Tests;

public class CoreLogsTests
{
    [AvaloniaFact]
    public async Task The_core_log_page_shows_traffic_and_failures_and_follows_the_level_setting()
    {
        await using var harness = new CoreHarness(p => p.CoreLogLevel = "info");
        var app = await AppHarness.StartAsync(harness);
        var window = new MainWindow(app);
        window.Show();
        window.Show("coreLog");
        var vm = app.CoreLogs!;
        // This lets the UI thread run for a second before any traffic is sent.
        await AppHarness.Until(() => false, 1);

        // Releasing lets the server answer, so the awaited requests below complete.
        harness.Release();
        await harness.GetThroughProxyAsync($"http://localhost:{harness.ServerPort}/");
        // A port just freed has no listener, so this request fails. The next assertion expects
        // that failure to log one warning and one error.
        await harness.GetThroughProxyAsync($"http://127.0.0.1:{CoreHarness.FreePort()}/");
        Assert.True(await AppHarness.Until(() => vm.ErrorLogCount == 1 && vm.WarningLogCount == 1));
        Assert.Contains(vm.DisplayedLogs, l => l.Level == "info" && l.Module == "TCP" && l.Message.Contains("localhost"));
        Assert.True(vm.HasFilteredLogs);

        var settings = app.Settings!;
        settings.CoreLogLevel.SelectedOption = settings.CoreLogLevel.Options.Single(o => o.Value == "warning");
        // Changing the level rewrites the core's config file straight away.
        Assert.Contains("log-level: warning", File.ReadAllText(Stelliberty.Application.Core.CoreConfig.ConfigPath));
        await AppHarness.Until(() => false, 1);
        // This counts the info lines before new traffic. After the switch to warning, only the
        // second failure's warning may add to what is shown.
        var infos = vm.DisplayedLogs.Count(l => l.Level == "info");
        await harness.GetThroughProxyAsync($"http://localhost:{harness.ServerPort}/");
        await harness.GetThroughProxyAsync($"http://127.0.0.1:{CoreHarness.FreePort()}/");
        Assert.True(await AppHarness.Until(() => vm.WarningLogCount == 2));
        Assert.Equal(infos, vm.DisplayedLogs.Count(l => l.Level == "info"));
        window.Close();
    }

    [AvaloniaFact]
    public void Level_chips_search_pause_and_clear_decide_what_shows()
    {
        var vm = new CoreLogsViewModel(null);
        vm.Add("info", "[TCP] 127.0.0.1:5000 --> example.com:443");
        vm.Add("warning", "[DNS] resolve slow.test timeout");
        vm.Add("error", "plain failure");
        // The newest line comes first. A line without a leading "[Module]" gets the module "core"
        // and keeps its whole text as the message.
        Assert.Equal(("core", "plain failure"), (vm.DisplayedLogs[0].Module, vm.DisplayedLogs[0].Message));

        vm.SetFilterWarningCommand.Execute(null);
        Assert.Equal("DNS", Assert.Single(vm.DisplayedLogs).Module);
        vm.SetFilterAllCommand.Execute(null);
        // The keyword ignores case and matches the message; "dns" then matches through the module.
        vm.SearchKeyword = "EXAMPLE";
        Assert.Equal("TCP", Assert.Single(vm.DisplayedLogs).Module);
        vm.SearchKeyword = "dns";
        Assert.Equal("warning", Assert.Single(vm.DisplayedLogs).Level);
        vm.SearchKeyword = "";

        // While paused, Add still counts toward TotalLogCount, but the shown list stays at three
        // until resuming.
        vm.TogglePauseCommand.Execute(null);
        vm.Add("info", "while paused");
        Assert.Equal(3, vm.FilteredLogCount);
        Assert.Equal(4, vm.TotalLogCount);
        vm.TogglePauseCommand.Execute(null);
        Assert.Equal(4, vm.FilteredLogCount);

        vm.AsyncClearLogsCommand.Execute(null);
        Assert.Equal((0, 0, 0, false), (vm.TotalLogCount, vm.WarningLogCount, vm.ErrorLogCount, vm.HasFilteredLogs));
        Assert.Equal("No log lines yet", vm.EmptyStateMessage);
    }

    [AvaloniaFact]
    public void Only_the_newest_lines_are_kept()
    {
        var vm = new CoreLogsViewModel(null);
        for (var i = 0; i < CoreLogsViewModel.MaxLines + 5; i++)
            vm.Add("debug", "line " + i);
        Assert.Equal(CoreLogsViewModel.MaxLines, vm.FilteredLogCount);
        Assert.Equal("line " + (CoreLogsViewModel.MaxLines + 4), vm.DisplayedLogs[0].Message);
        Assert.Equal("line 5", vm.DisplayedLogs[^1].Message);
    }
}
