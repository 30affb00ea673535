/*
 * View-model for the DNS settings page, with every value read from and written to the preferences
 * object reached through P.Dns. The two selection properties map stored mode strings onto fixed
 * option lists. The bool and text properties each map to one preference field, and the label
 * properties fetch localized text by key. Every setter goes through Set, which applies the change
 * and then calls Changed with the setting property's own name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Stelliberty.Application.Settings;

namespace Stelliberty.Presentation.ViewModels;

/// <summary>The DNS page: the dns: section of the config, used while the override is on.</summary>
public sealed class SettingsDnsViewModel(SettingsViewModel owner) : SettingsSection(owner)
{
    /// <summary>
    /// Re-read on each access rather than cached, so the properties always act on whatever object
    /// P.Dns returns at that moment.
    /// </summary>
    private DnsPreferences D => P.Dns;

    /// <summary>
    /// The change runs before Changed, so anything Changed triggers already sees the new value.
    /// CallerMemberName fills in the calling property, so a write to IsDnsEnabled passes
    /// "IsDnsEnabled". The lambda is only an argument and does not alter that name.
    /// </summary>
    private void Set(System.Action change, [CallerMemberName] string? name = null)
    {
        change();
        Changed(name);
    }

    public bool IsDnsFeatureEnabled => Is("dns");

    /// <summary>
    /// Each option's Value is matched against the stored string in the getters below, so these
    /// values must match what the preferences hold.
    /// </summary>
    public IReadOnlyList<ISelectionOption> DnsModeOptions { get; } = SelectionOption.List("Settings.Dns.Mode.", "fake-ip", "redir-host");
    public IReadOnlyList<ISelectionOption> FakeIpFilterModeOptions { get; } = SelectionOption.List("Settings.Dns.FilterMode.", "blacklist", "whitelist");

    public ISelectionOption? SelectedDnsModeOption
    {
        // If the stored mode matches no option, the getter returns null and nothing is shown as
        // selected.
        get => DnsModeOptions.FirstOrDefault(o => o.Value == D.EnhancedMode);
        // A null selection is ignored, so clearing the selector leaves the stored mode as it was.
        set { if (value != null) Set(() => D.EnhancedMode = value.Value); }
    }

    public ISelectionOption? SelectedFakeIpFilterModeOption
    {
        get => FakeIpFilterModeOptions.FirstOrDefault(o => o.Value == D.FakeIpFilterMode);
        set { if (value != null) Set(() => D.FakeIpFilterMode = value.Value); }
    }

    public bool IsInternalDnsOverrideEnabled { get => D.Override; set => Set(() => D.Override = value); }
    public bool IsDnsEnabled { get => D.Enable; set => Set(() => D.Enable = value); }
    public bool IsDnsIpv6Enabled { get => D.Ipv6; set => Set(() => D.Ipv6 = value); }
    public bool IsDnsPreferH3Enabled { get => D.PreferH3; set => Set(() => D.PreferH3 = value); }
    public bool IsDnsRespectRulesEnabled { get => D.RespectRules; set => Set(() => D.RespectRules = value); }
    public bool IsDnsUseHostsEnabled { get => D.UseHosts; set => Set(() => D.UseHosts = value); }
    public bool IsDnsUseSystemHostsEnabled { get => D.UseSystemHosts; set => Set(() => D.UseSystemHosts = value); }
    public bool IsFallbackFilterGeoIpEnabled { get => D.FallbackFilterGeoIp; set => Set(() => D.FallbackFilterGeoIp = value); }
    public bool IsDirectNameServerFollowPolicyEnabled { get => D.DirectNameServerFollowPolicy; set => Set(() => D.DirectNameServerFollowPolicy = value); }
    /// <summary>
    /// The text setters turn null into an empty string, so none of these preference fields becomes
    /// null through this view-model.
    /// </summary>
    public string DnsListenText { get => D.Listen; set => Set(() => D.Listen = value ?? ""); }
    public string DnsFakeIpRangeText { get => D.FakeIpRange; set => Set(() => D.FakeIpRange = value ?? ""); }
    public string DnsNameServersText { get => D.NameServers; set => Set(() => D.NameServers = value ?? ""); }
    public string DnsFallbackNameServersText { get => D.Fallback; set => Set(() => D.Fallback = value ?? ""); }
    public string DnsProxyServerNameServersText { get => D.ProxyServerNameServers; set => Set(() => D.ProxyServerNameServers = value ?? ""); }
    public string DnsDefaultNameServersText { get => D.DefaultNameServers; set => Set(() => D.DefaultNameServers = value ?? ""); }
    public string DnsFakeIpFiltersText { get => D.FakeIpFilter; set => Set(() => D.FakeIpFilter = value ?? ""); }
    public string DnsFallbackFilterGeoIpCodeText { get => D.FallbackFilterGeoIpCode; set => Set(() => D.FallbackFilterGeoIpCode = value ?? ""); }
    public string DnsFallbackFilterIpCidrsText { get => D.FallbackFilterIpCidrs; set => Set(() => D.FallbackFilterIpCidrs = value ?? ""); }
    public string DnsFallbackFilterDomainsText { get => D.FallbackFilterDomains; set => Set(() => D.FallbackFilterDomains = value ?? ""); }
    public string DnsDirectNameServersText { get => D.DirectNameServers; set => Set(() => D.DirectNameServers = value ?? ""); }
    public string DnsNameServerPolicyText { get => D.NameServerPolicy; set => Set(() => D.NameServerPolicy = value ?? ""); }
    public string DnsHostsText { get => D.Hosts; set => Set(() => D.Hosts = value ?? ""); }

    /// <summary>
    /// Label keys are plain strings, so a mistyped key is not caught at compile time.
    /// </summary>
    public string DnsLabel => L("Settings.Page.dns");
    public string InternalDnsOverrideLabel => L("Settings.Dns.Override");
    public string DnsEnableLabel => L("Settings.Dns.Enable");
    public string DnsListenLabel => L("Settings.Dns.Listen");
    public string DnsEnhancedModeLabel => L("Settings.Dns.EnhancedMode");
    public string DnsFakeIpRangeLabel => L("Settings.Dns.FakeIpRange");
    public string DnsRespectRulesLabel => L("Settings.Dns.RespectRules");
    public string DnsNameServersLabel => L("Settings.Dns.NameServers");
    public string DnsFallbackNameServersLabel => L("Settings.Dns.Fallback");
    public string DnsProxyServerNameServersLabel => L("Settings.Dns.ProxyServerNameServers");
    public string DnsDefaultNameServersLabel => L("Settings.Dns.DefaultNameServers");
    public string DnsFakeIpFiltersLabel => L("Settings.Dns.FakeIpFilter");
    public string DnsFakeIpFilterModeLabel => L("Settings.Dns.FakeIpFilterMode");
    public string DnsFallbackFilterGeoIpLabel => L("Settings.Dns.FallbackFilterGeoIp");
    public string DnsFallbackFilterGeoIpCodeLabel => L("Settings.Dns.FallbackFilterGeoIpCode");
    public string DnsFallbackFilterIpCidrsLabel => L("Settings.Dns.FallbackFilterIpCidrs");
    public string DnsFallbackFilterDomainsLabel => L("Settings.Dns.FallbackFilterDomains");
    public string DnsIpv6Label => L("Settings.Dns.Ipv6");
    public string DnsUseHostsLabel => L("Settings.Dns.UseHosts");
    public string DnsUseSystemHostsLabel => L("Settings.Dns.UseSystemHosts");
    public string DnsDirectNameServersLabel => L("Settings.Dns.DirectNameServers");
    public string DirectNameServerFollowPolicyLabel => L("Settings.Dns.DirectNameServerFollowPolicy");
    public string DnsNameServerPolicyLabel => L("Settings.Dns.NameServerPolicy");
    public string DnsPreferH3Label => L("Settings.Dns.PreferH3");
    public string DnsHostsLabel => L("Settings.Dns.Hosts");
}
