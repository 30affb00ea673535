/*
 * Covers system proxy and TUN settings, plus an editor for app-container loopback exemptions.
 * Proxy setters write the preference and call Saved, and a null bypass list or PAC script reads
 * back as the built-in default. The loopback dialog loads containers from LoopbackExemptions into
 * _uwpItems and shows a search-filtered view in FilteredUwpLoopbackItems. Bulk commands edit the
 * visible rows, and saving writes the exempt SIDs taken from the full list. TUN setters write the
 * preference and call Changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Stelliberty.Application.Platform;

namespace Stelliberty.Presentation.ViewModels;

public sealed partial class SystemIntegrationSection : SettingsSection
{
    /// <summary>
    /// Entries are newline-separated. This text is shown whenever no bypass list is stored, and the
    /// reset command writes it back.
    /// </summary>
    public const string DefaultBypass = "localhost\n127.*\n10.*\n172.16.*\n192.168.*\n<local>";
    /// <summary>
    /// Stored and shown as plain text with the %mixed-port% token left as written. It is used
    /// whenever no script is stored.
    /// </summary>
    public const string DefaultPacScript =
        "function FindProxyForURL(url, host) {\n  return \"PROXY 127.0.0.1:%mixed-port%; SOCKS5 127.0.0.1:%mixed-port%; DIRECT;\";\n}";

    /// <summary>
    /// The full, unfiltered list, replaced each time the dialog opens. The filtered view holds the
    /// same instances, so toggling a row there changes the item here, which is what saving reads.
    /// </summary>
    private List<UwpLoopbackItemViewModel> _uwpItems = new();

    [ObservableProperty] private bool _showUwpLoopbackDialog;
    [ObservableProperty] private string _uwpLoopbackSearchText = "";
    [ObservableProperty] private string _uwpLoopbackStatus = "";

    public SystemIntegrationSection(SettingsViewModel owner) : base(owner)
    {
    }

    /// <summary>The seam to the system's app containers: the firewall API on Windows, none elsewhere.</summary>
    public ILoopbackExemptions LoopbackExemptions { get; set; } =
        OperatingSystem.IsWindows() ? new WindowsAppContainers() : new NoAppContainers();

    public IReadOnlyList<string> SystemProxyHostModes { get; } = new[] { "127.0.0.1", "localhost" };
    public string SystemProxyHostMode { get => P.SystemProxyHostMode; set { P.SystemProxyHostMode = value ?? "127.0.0.1"; Saved(); } }
    /// <summary>
    /// The two derived properties below are each other's inverse, so both are notified whenever the
    /// mode flips.
    /// </summary>
    public bool SystemProxyPacMode
    {
        get => P.SystemProxyPacMode;
        set
        {
            P.SystemProxyPacMode = value;
            Saved();
            OnPropertyChanged(nameof(SystemProxyVisibility));
            OnPropertyChanged(nameof(SystemProxyPacModeBelow));
        }
    }
    /// <summary>
    /// The getter substitutes the default only when the stored value is null. The setter stores the
    /// value as given, so setting null makes the default show again.
    /// </summary>
    public string SystemProxyBypass { get => P.SystemProxyBypass ?? DefaultBypass; set { P.SystemProxyBypass = value; Saved(); } }
    public string SystemProxyPacScriptText { get => P.SystemProxyPacScript ?? DefaultPacScript; set { P.SystemProxyPacScript = value; Saved(); } }
    public bool SystemProxyVisibility => !P.SystemProxyPacMode;
    public bool SystemProxyPacModeBelow => P.SystemProxyPacMode;

    /// <summary>
    /// Assigns through the property so the reset is saved like any other edit.
    /// </summary>
    [RelayCommand] private void ResetSystemProxyBypass() => SystemProxyBypass = DefaultBypass;
    [RelayCommand] private void ResetSystemProxyPacScript() => SystemProxyPacScriptText = DefaultPacScript;

    public ObservableCollection<UwpLoopbackItemViewModel> FilteredUwpLoopbackItems { get; } = new();
    public bool UwpLoopbackStatusVisibility => UwpLoopbackStatus.Length > 0;

    /// <summary>
    /// Called by the generated setter, keeping the status row's visibility in step with the text.
    /// </summary>
    partial void OnUwpLoopbackStatusChanged(string value) => OnPropertyChanged(nameof(UwpLoopbackStatusVisibility));
    /// <summary>
    /// Every edit to the search box rebuilds the visible list.
    /// </summary>
    partial void OnUwpLoopbackSearchTextChanged(string value) => FilterUwpItems();

    [RelayCommand]
    private void ShowSystemIntegrationUwpLoopback()
    {
        try
        {
            // The containers are read anew each time the dialog opens.
            _uwpItems = LoopbackExemptions.Read().Select(c => new UwpLoopbackItemViewModel(c)).ToList();
            UwpLoopbackStatus = string.Format(L("SystemIntegration.UwpLoopback.Count"), _uwpItems.Count);
        }
        catch (Exception ex) when (ex is PlatformNotSupportedException or InvalidOperationException or System.IO.IOException or System.ComponentModel.Win32Exception)
        {
            // On a listed failure the list is emptied. Unsupported platforms get localized text,
            // and other failures show the exception message.
            _uwpItems = new();
            UwpLoopbackStatus = ex is PlatformNotSupportedException ? L("SystemIntegration.UwpLoopback.NotSupported") : ex.Message;
        }
        // Clearing the search only triggers a refilter if the text actually changed. The explicit
        // FilterUwpItems call covers a search that was already empty but where _uwpItems was just
        // replaced.
        UwpLoopbackSearchText = "";
        FilterUwpItems();
        ShowUwpLoopbackDialog = true;
    }

    [RelayCommand] private void HideUwpLoopbackDialog() => ShowUwpLoopbackDialog = false;

    [RelayCommand]
    private void SelectAllUwpLoopbackItems()
    {
        // Only rows visible under the current search are affected; hidden rows keep their state.
        foreach (var item in FilteredUwpLoopbackItems)
            item.IsExempt = true;
    }

    [RelayCommand]
    private void InvertUwpLoopbackItems()
    {
        foreach (var item in FilteredUwpLoopbackItems)
            item.IsExempt = !item.IsExempt;
    }

    [RelayCommand]
    private void SaveUwpLoopbackDialog()
    {
        try
        {
            // Collects SIDs from the full list, not the filtered view, so items hidden by the
            // search still keep their exemption. On failure the dialog stays open with the error
            // shown.
            LoopbackExemptions.Save(_uwpItems.Where(i => i.IsExempt).Select(i => i.Sid).ToList());
            UwpLoopbackStatus = L("SystemIntegration.UwpLoopback.Saved");
            ShowUwpLoopbackDialog = false;
        }
        catch (Exception ex) when (ex is PlatformNotSupportedException or InvalidOperationException or System.IO.IOException or System.ComponentModel.Win32Exception)
        {
            UwpLoopbackStatus = ex is PlatformNotSupportedException ? L("SystemIntegration.UwpLoopback.NotSupported") : ex.Message;
        }
    }

    /// <summary>
    /// Clears and refills the view from _uwpItems. An empty or whitespace search keeps every item.
    /// Otherwise an item stays when its DisplayName or PackageName contains the search, ignoring
    /// case, so "edge" matches "Microsoft Edge".
    /// </summary>
    private void FilterUwpItems()
    {
        var search = UwpLoopbackSearchText.Trim();
        FilteredUwpLoopbackItems.Clear();
        foreach (var item in _uwpItems.Where(i => search.Length == 0
            || i.DisplayName.Contains(search, StringComparison.OrdinalIgnoreCase)
            || i.PackageName.Contains(search, StringComparison.OrdinalIgnoreCase)))
            FilteredUwpLoopbackItems.Add(item);
    }

    public string SystemIntegration => L("SystemIntegration.SystemIntegration");
    public string SystemProxyMode => L("SystemIntegration.SystemProxyMode");
    public string SystemProxyDirectMode => L("SystemIntegration.SystemProxyDirectMode");
    public string SystemProxyUseDefaultBypass => L("SystemIntegration.SystemProxyUseDefaultBypass");
    public string SystemProxyUseDefaultBypassSubtitle => L("SystemIntegration.SystemProxyUseDefaultBypassSubtitle");
    public string SystemProxyUseDefaultPac => L("SystemIntegration.SystemProxyUseDefaultPac");
    public string SystemProxyResetText => L("SystemIntegration.SystemProxyResetText");
    public string SystemProxyPacResetText => L("SystemIntegration.SystemProxyResetText");
    public string SystemIntegrationUwpLoopbackTitle => L("SystemIntegration.SystemIntegrationUwpLoopbackTitle");
    public string SystemIntegrationUwpLoopbackSearch => L("SystemIntegration.SystemIntegrationUwpLoopbackSearch");
    public string SystemIntegrationSelectAll => L("SystemIntegration.SystemIntegrationSelectAll");
    public string SystemIntegrationInvert => L("SystemIntegration.SystemIntegrationInvert");
    public string SystemIntegrationCancel => L("Common.Cancel");
    public string SystemIntegrationSave => L("Common.Save");
}

public sealed partial class UwpLoopbackItemViewModel(AppContainer container) : ObservableObject
{
    /// <summary>
    /// Starts from the container's current state and is edited in place by the dialog's toggles and
    /// bulk commands.
    /// </summary>
    [ObservableProperty] private bool _isExempt = container.IsExempt;

    public string Sid { get; } = container.Sid;
    public string DisplayName { get; } = container.DisplayName;
    public string PackageName { get; } = container.PackageName;
}

/// <summary>
/// TUN page: each setter writes one preference and calls Changed, with null text turned into an
/// empty string.
/// </summary>
public sealed class TunSection(SettingsViewModel owner) : SettingsSection(owner)
{
    public string TunStack { get => P.TunStack; set { P.TunStack = value ?? ""; Changed(); } }
    public string TunDeviceName { get => P.TunDeviceName; set { P.TunDeviceName = value ?? ""; Changed(); } }
    public bool TunAutoRoute { get => P.TunAutoRoute; set { P.TunAutoRoute = value; Changed(); } }
    public bool TunAutoRedirect { get => P.TunAutoRedirect; set { P.TunAutoRedirect = value; Changed(); } }
    public bool TunAutoDetectInterface { get => P.TunAutoDetectInterface; set { P.TunAutoDetectInterface = value; Changed(); } }
    public bool TunStrictRoute { get => P.TunStrictRoute; set { P.TunStrictRoute = value; Changed(); } }
    public string TunDnsHijack { get => P.TunDnsHijack; set { P.TunDnsHijack = value ?? ""; Changed(); } }
    public string TunRouteExcludeAddresses { get => P.TunRouteExcludeAddresses; set { P.TunRouteExcludeAddresses = value ?? ""; Changed(); } }
    public bool TunDisableIcmpForwarding { get => P.TunDisableIcmpForwarding; set { P.TunDisableIcmpForwarding = value; Changed(); } }
    /// <summary>
    /// The stored integer is shown as text. Edits go to SetNumber along with the bounds 576 and
    /// 65535 and a getter and setter for P.TunMtu.
    /// </summary>
    public string TunMtu { get => P.TunMtu.ToString(); set => SetNumber(value, 576, 65535, () => P.TunMtu, v => P.TunMtu = v); }

    public string SystemIntegrationTunStackTitle => L("Tun.Title");
    public string SystemIntegrationTunStack => L("Tun.Stack");
    public string SystemIntegrationTunDeviceName => L("Tun.DeviceName");
    public string SystemIntegrationTunAutoRoute => L("Tun.AutoRoute");
    public string SystemIntegrationTunAutoRedirect => L("Tun.AutoRedirect");
    public string SystemIntegrationTunAutoDetectInterface => L("Tun.AutoDetectInterface");
    public string SystemIntegrationTunStrictRoute => L("Tun.StrictRoute");
    public string SystemIntegrationTunDnsHijack => L("Tun.DnsHijack");
    public string SystemIntegrationTunRouteExcludeAddresses => L("Tun.RouteExcludeAddresses");
    public string SystemIntegrationTunDisableIcmpForwarding => L("Tun.DisableIcmpForwarding");
    public string SystemIntegrationTunMtu => L("Tun.Mtu");
    public string SystemIntegrationTunMtuSubtitle => L("Tun.MtuSubtitle");
}
