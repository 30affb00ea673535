/*
 * Shows the core's rules. ActivateAsync loads them only once, and RefreshList fetches them on
 * demand. Load turns each entry into a RuleRowViewModel numbered by its position, and ApplyFilter
 * rebuilds VisibleRows from the chip filter and the search. Each row sorts its type into domain,
 * ip, ruleset or other for the chips. A missing client or a failed fetch leaves IsEnabled false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Stelliberty.Application.Core;
using Stelliberty.Application.Diagnostics;

namespace Stelliberty.Presentation.ViewModels;

/// <summary>The Rules page: the core's rules, grouped by kind, filtered by a chip and a search.</summary>
public sealed partial class RuleViewModel(ClashClient? client) : ViewModelBase
{
    private List<RuleRowViewModel> _all = new();
    private string _filter = "all";
    /// <summary>
    /// Set before the fetch, so a failed first load is not retried on the next activation; only the
    /// refresh command tries again.
    /// </summary>
    private bool _loaded;

    /// <summary>The page's root grid takes this as its DataContext.</summary>
    public RuleViewModel Rules => this;

    /// <summary>
    /// A second self-alias, so paths that begin with "DataSource." also resolve against this
    /// object.
    /// </summary>
    public RuleViewModel DataSource => this;

    public ObservableCollection<RuleRowViewModel> VisibleRows { get; } = new();

    [ObservableProperty] private bool _isEnabled;
    [ObservableProperty] private string _searchQuery = "";

    public int VisibleRowCount => VisibleRows.Count;
    public bool IsAllFilter => _filter == "all";
    public bool IsDomainFilter => _filter == "domain";
    public bool IsIpFilter => _filter == "ip";
    public bool IsRuleSetFilter => _filter == "ruleset";
    public bool IsOtherFilter => _filter == "other";
    public bool IsEmpty => VisibleRows.Count == 0;
    public string EmptyText => L(_all.Count == 0 ? "Rules.Empty.None" : "Rules.Empty.NoMatch");

    partial void OnSearchQueryChanged(string value) => ApplyFilter();

    /// <summary>Loads the rules the first time the page is shown.</summary>
    public async Task ActivateAsync()
    {
        if (!_loaded)
            await RefreshList();
    }

    [RelayCommand]
    private async Task RefreshList()
    {
        _loaded = true;
        try
        {
            // Without a client the rules are null, so Load shows an empty list and IsEnabled turns
            // false.
            var rules = client == null ? null : await client.GetRulesAsync();
            // If the fetch throws, Load is not reached, so the previously loaded rows stay
            // visible.
            Load(rules?["rules"]?.AsArray());
            IsEnabled = rules != null;
        }
        catch (Exception ex)
        {
            AppLogger.Warning("Rules could not be read: " + ex.Message);
            IsEnabled = false;
        }
    }

    public void Load(JsonArray? rules)
    {
        // The index is the rule's position in the core's list and feeds the automation ids.
        // Missing fields become empty strings.
        _all = (rules ?? new JsonArray()).Select((rule, index) => new RuleRowViewModel(index,
            rule?["type"]?.ToString() ?? "", rule?["payload"]?.ToString() ?? "", rule?["proxy"]?.ToString() ?? "")).ToList();
        ApplyFilter();
    }

    [RelayCommand] private void ToggleFilterAll() => Toggle("all");
    [RelayCommand] private void ToggleFilterDomain() => Toggle("domain");
    [RelayCommand] private void ToggleFilterIp() => Toggle("ip");
    [RelayCommand] private void ToggleFilterRuleSet() => Toggle("ruleset");
    [RelayCommand] private void ToggleFilterOther() => Toggle("other");

    /// <summary>A chip shows its group only; pressing the chip that is on goes back to All.</summary>
    private void Toggle(string filter)
    {
        // Example: with "ip" on, pressing Ip returns to "all", and pressing Domain switches to
        // "domain".
        _filter = _filter == filter ? "all" : filter;
        foreach (var name in new[] { nameof(IsAllFilter), nameof(IsDomainFilter), nameof(IsIpFilter), nameof(IsRuleSetFilter), nameof(IsOtherFilter) })
            OnPropertyChanged(name);
        ApplyFilter();
    }

    private void ApplyFilter()
    {
        var query = SearchQuery.Trim();
        VisibleRows.Clear();
        // Rebuilt from scratch, keeping the core's order.
        foreach (var row in _all.Where(r => (_filter == "all" || r.TypeKey == _filter) && r.Matches(query)))
            VisibleRows.Add(row);
        OnPropertyChanged(nameof(VisibleRowCount));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(EmptyText));
    }
}

/// <summary>One rule card.</summary>
public sealed class RuleRowViewModel(int index, string type, string payload, string proxy)
{
    /// <summary>
    /// Matching ignores case, so "GEOSITE" counts as a domain rule.
    /// </summary>
    private static readonly HashSet<string> DomainTypes = new(StringComparer.OrdinalIgnoreCase)
        { "Domain", "DomainSuffix", "DomainKeyword", "DomainRegex", "DomainWildcard", "GeoSite" };
    private static readonly HashSet<string> IpTypes = new(StringComparer.OrdinalIgnoreCase)
        { "IPCIDR", "IPCIDR6", "IPSuffix", "IPASN", "GeoIP", "SrcIPCIDR", "SrcIPSuffix", "SrcIPASN", "SrcGeoIP" };

    public string Type { get; } = type;
    /// <summary>
    /// A rule with no payload shows its type as its name.
    /// </summary>
    public string Name { get; } = payload.Length > 0 ? payload : type;
    public string Target { get; } = proxy;
    public string PayloadText { get; } = payload;
    public string ProxyDisplayName { get; } = proxy;

    /// <summary>The rule's group: domain, ip, ruleset or other.</summary>
    public string TypeKey { get; } = DomainTypes.Contains(type) ? "domain"
        : IpTypes.Contains(type) ? "ip"
        : type.Equals("RuleSet", StringComparison.OrdinalIgnoreCase) ? "ruleset"
        : "other";

    public string AutomationId => $"Rules.Card.{index}";
    public string TypeAutomationId => $"Rules.Card.{index}.Type";
    public string NameAutomationId => $"Rules.Card.{index}.Name";
    public string TargetAutomationId => $"Rules.Card.{index}.Target";
    public string PayloadAutomationId => $"Rules.Card.{index}.Payload";
    public string ProxyAutomationId => $"Rules.Card.{index}.Proxy";

    /// <summary>
    /// The query arrives trimmed from ApplyFilter. Name is not searched on its own, but it always
    /// equals the payload or the type, and both are searched.
    /// </summary>
    public bool Matches(string query) =>
        query.Length == 0 || new[] { Type, PayloadText, ProxyDisplayName }.Any(t => t.Contains(query, StringComparison.OrdinalIgnoreCase));
}
