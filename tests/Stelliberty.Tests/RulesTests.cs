/*
 * Tests for the rules page. The first test runs the whole program against a core started by
 * CoreHarness. It checks that the page's rows appear, follow a rewritten profile and keep their
 * count across a language switch. The second test feeds RuleViewModel a hand-built JSON array and
 * checks how rules are grouped into kind keys and narrowed by the filter chips and the search box.
 */
using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using Stelliberty.Application.Core;
using Stelliberty.Desktop;
using Stelliberty.Presentation.ViewModels;
using Xunit;

namespace Stelliberty.Tests;

public class RulesTests
{
    [AvaloniaFact]
    public async Task The_rules_page_lists_the_profile_rules_and_refreshes_after_a_reload()
    {
        await using var harness = new CoreHarness();
        var app = await AppHarness.StartAsync(harness);
        var window = new MainWindow(app);
        window.Show();
        // The parameterless Show opens the window; the string overload switches it to the named
        // page.
        window.Show("rules");
        var vm = app.Rules!;
        // Rows come from the core asynchronously, so the count is polled instead of read once.
        Assert.True(await AppHarness.Until(() => vm.VisibleRowCount == 6));
        Assert.True(vm.IsEnabled);
        Assert.Equal(new[] { "domain", "domain", "ip", "ip", "ruleset", "other" }, vm.VisibleRows.Select(r => r.TypeKey));
        Assert.Equal(("example.com", "Proxy"), (vm.VisibleRows[0].PayloadText, vm.VisibleRows[0].ProxyDisplayName));

        // The profile is rewritten to two rules, and a network setting is changed right after. The
        // test then expects the page to drop to two rows without a manual refresh.
        File.WriteAllText(CoreConfig.ProfilePath, "rules:\n  - DOMAIN-KEYWORD,ads,REJECT\n  - MATCH,Proxy\n");
        app.Settings!.Network.Ipv6 = true;
        Assert.True(await AppHarness.Until(() => vm.VisibleRowCount == 2));
        vm.RefreshListCommand.Execute(null);
        // "ads" is the payload of the DOMAIN-KEYWORD rule, which is expected to come first.
        Assert.True(await AppHarness.Until(() => vm.VisibleRows.Count == 2 && vm.VisibleRows[0].Name == "ads"));

        // The App is shared by every test in the process, and other tests assert English texts, so
        // the language is put back to "en" in the finally block even when an assertion fails.
        var language = app.Settings.Language;
        try
        {
            window.Show("home");
            language.SelectedOption = language.Options.Single(o => o.Value == "zh-CN");
            window.Show("rules");
            Assert.Equal(2, vm.VisibleRowCount);
        }
        finally
        {
            language.SelectedOption = language.Options.Single(o => o.Value == "en");
            window.Close();
        }
    }

    [AvaloniaFact]
    public void Rules_group_by_kind_and_the_chips_and_search_narrow_them()
    {
        // Built with null and fed only through Load, so its empty text before loading is the
        // no-rules message.
        var vm = new RuleViewModel(null);
        Assert.True(vm.IsEmpty);
        Assert.Equal("The core has no rules", vm.EmptyText);
        var rules = new JsonArray();
        foreach (var (type, payload, proxy) in new[] { ("DomainRegex", "^ad", "REJECT"), ("GeoSite", "cn", "DIRECT"), ("IPCIDR6", "::1/128", "DIRECT"),
                     ("SrcIPCIDR", "10.0.0.0/8", "Proxy"), ("GeoIP", "CN", "DIRECT"), ("RuleSet", "ads", "REJECT"), ("ProcessName", "curl", "Proxy"), ("Match", "", "Proxy") })
            rules.Add(new JsonObject { ["type"] = type, ["payload"] = payload, ["proxy"] = proxy });
        vm.Load(rules);
        // Order follows the input: DomainRegex and GeoSite map to domain, IPCIDR6, SrcIPCIDR and
        // GeoIP to ip, RuleSet to ruleset, and ProcessName and Match to other.
        Assert.Equal(new[] { "domain", "domain", "ip", "ip", "ip", "ruleset", "other", "other" }, vm.VisibleRows.Select(r => r.TypeKey));

        vm.ToggleFilterIpCommand.Execute(null);
        Assert.True(vm.IsIpFilter && !vm.IsAllFilter);
        Assert.Equal(3, vm.VisibleRowCount);
        // A second toggle of the same chip clears it and returns to all eight rows.
        vm.ToggleFilterIpCommand.Execute(null);
        Assert.True(vm.IsAllFilter);
        Assert.Equal(8, vm.VisibleRowCount);

        vm.ToggleFilterOtherCommand.Execute(null);
        // The search ignores case and matches the proxy column. "processname" in the next step
        // matches the type column.
        vm.SearchQuery = "PROXY";
        Assert.Equal(new[] { "ProcessName", "Match" }, vm.VisibleRows.Select(r => r.Type));
        vm.SearchQuery = "processname";
        Assert.Equal("curl", Assert.Single(vm.VisibleRows).PayloadText);
        vm.ToggleFilterDomainCommand.Execute(null);
        Assert.True(vm.IsEmpty);
        Assert.Equal("No rule matches", vm.EmptyText);
    }
}
