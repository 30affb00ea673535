/*
 * Drives the settings screen as a tree of pages named by strings. CurrentPage holds the page
 * shown, and each section object built in the constructor keeps a reference back to this owner.
 * Setting CurrentPage, through Open or GoBack, raises PageChanged, and every section answers by
 * announcing that all its properties changed, so the visibility flags and titles bound to the view
 * are read again. Section setters write straight into the shared Preferences, then either only
 * save them or start ApplyAsync on the core. Number fields go through SetNumber, which checks the
 * range before anything is stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Stelliberty.Application.Core;
using Stelliberty.Application.Settings;
using Stelliberty.Desktop.ViewModels.Settings;

namespace Stelliberty.Presentation.ViewModels;

/// <summary>
/// The settings pages. One navigation state decides which page shows; each section reads and
/// writes the preferences, and a change that the core's config holds rewrites it and reloads.
/// </summary>
public sealed partial class SettingsViewModel : ViewModelBase
{
    /// <summary>
    /// The name at the top of the tree. It has no entry in ParentPages, and GoBack falls back to it
    /// for any page that has no entry.
    /// </summary>
    public const string RootPage = "root";

    /// <summary>
    /// Maps each page to the page GoBack returns to, giving two levels under root. For example,
    /// "dns" goes back to "clash" and "clash" goes back to "root", so two steps reach the top.
    /// Pages not listed here, including any string passed to Open, go straight back to root.
    /// </summary>
    private static readonly Dictionary<string, string> ParentPages = new()
    {
        ["theme"] = RootPage, ["language"] = RootPage, ["clash"] = RootPage, ["appBehavior"] = RootPage,
        ["about"] = RootPage, ["data"] = RootPage, ["network"] = "clash", ["portControl"] = "clash",
        ["systemIntegration"] = "clash", ["dns"] = "clash", ["performance"] = "clash", ["coreLog"] = "clash",
        ["update"] = "about",
    };

    /// <summary>
    /// The generated setter calls OnCurrentPageChanged only when the new value differs from the old
    /// one, so opening the page already shown raises nothing.
    /// </summary>
    [ObservableProperty] private string _currentPage = RootPage;

    /// <summary>
    /// Each section gets this instance before all the properties here are set. The section classes
    /// below only store it, subscribe to PageChanged and read through it later, so none of them
    /// depends on another being built first.
    /// </summary>
    public SettingsViewModel(CoreManager core)
    {
        Core = core;
        Root = new RootSection(this);
        Sections = new SectionsState(this);
        ClashFeatures = new ClashFeaturesSection(this);
        CoreLog = new PageSection(this, "coreLog", "Settings.CoreLog.Title");
        CoreLogLevel = new CoreLogLevelSection(this);
        Navigation = new NavigationState(this);
        Network = new NetworkSection(this);
        PortControl = new PortControlSection(this);
        Performance = new PerformanceSettings(this);
        PerformanceSection = new PageSection(this, "performance", "Settings.Performance.Title");
        Theme = new ThemeSection(this);
        About = new AboutSection(this);
        Update = new UpdateSection(this);
        SystemIntegration = new SystemIntegrationSection(this);
        Tun = new TunSection(this);
        Dns = new SettingsDnsViewModel(this);
        Language = new SettingsLanguageViewModel(this);
    }

    public CoreManager Core { get; }
    public Preferences Preferences => Core.Preferences;

    public RootSection Root { get; }
    public SectionsState Sections { get; }
    public ClashFeaturesSection ClashFeatures { get; }
    public PageSection CoreLog { get; }
    public CoreLogLevelSection CoreLogLevel { get; }
    public NavigationState Navigation { get; }
    public NetworkSection Network { get; }
    public PortControlSection PortControl { get; }
    public PerformanceSettings Performance { get; }
    public PageSection PerformanceSection { get; }
    public ThemeSection Theme { get; }
    public AboutSection About { get; }
    public UpdateSection Update { get; }
    public SystemIntegrationSection SystemIntegration { get; }
    public TunSection Tun { get; }
    public SettingsDnsViewModel Dns { get; }
    public SettingsLanguageViewModel Language { get; }
    /// <summary>
    /// Built inline rather than in the constructor, since neither AppInfoState nor PlatformState
    /// takes the owner or listens to page changes.
    /// </summary>
    public AppInfoState AppInfo { get; } = new();
    public PlatformState Platform { get; } = new();

    public string AppName => "Stelliberty";

    /// <summary>The header's title: the shown page's name.</summary>
    public string PageTitle => L(CurrentPage == RootPage ? "Settings.Title" : $"Settings.Page.{CurrentPage}");

    /// <summary>
    /// Computed from CurrentPage and has no change notice of its own, so OnCurrentPageChanged
    /// raises it.
    /// </summary>
    public bool CanGoBack => CurrentPage != RootPage;

    /// <summary>Raised after a change that the core's log stream follows (the log level).</summary>
    public event Action<string>? CoreLogLevelChanged;

    /// <summary>
    /// PageTitle and CanGoBack only read CurrentPage, so the generated hook raises them here;
    /// PageChanged then lets each section refresh its flags. For example, going from "clash" to
    /// "dns" changes PageTitle's key from "Settings.Page.clash" to "Settings.Page.dns".
    /// </summary>
    partial void OnCurrentPageChanged(string value)
    {
        OnPropertyChanged(nameof(PageTitle));
        OnPropertyChanged(nameof(CanGoBack));
        PageChanged?.Invoke();
    }

    /// <summary>Every page flag listens to this.</summary>
    public event Action? PageChanged;

    /// <summary>
    /// Accepts any string without checking it. An unknown name gets the title key "Settings.Page."
    /// plus that name, and GoBack from it lands on root.
    /// </summary>
    public void Open(string page) => CurrentPage = page;

    /// <summary>
    /// Generates GoBackCommand. Root has no entry in ParentPages, so going back from root sets root
    /// again, and the unchanged value raises nothing.
    /// </summary>
    [RelayCommand]
    private void GoBack() => CurrentPage = ParentPages.TryGetValue(CurrentPage, out var parent) ? parent : RootPage;

    /// <summary>Saves the preferences, rewrites config.yaml and reloads the core.</summary>
    public Task ApplyAsync() => Core.ApplyAsync();

    /// <summary>
    /// Sends the level as stored in Preferences rather than taking a parameter, so the caller must
    /// write it there first, as CoreLogLevelSection does.
    /// </summary>
    internal void RaiseCoreLogLevelChanged() => CoreLogLevelChanged?.Invoke(Preferences.CoreLogLevel);
}

/// <summary>A section that watches the navigation and raises its own page flag.</summary>
public abstract class SettingsSection : ViewModelBase
{
    protected SettingsSection(SettingsViewModel owner)
    {
        Owner = owner;
        // Sections subscribe for the owner's lifetime and never unsubscribe. An empty property
        // name tells bindings that every property changed, so on each page change every flag and
        // title of every section is read again, whichever page it belongs to.
        owner.PageChanged += () => OnPropertyChanged(string.Empty);
    }

    protected SettingsViewModel Owner { get; }
    protected Preferences P => Owner.Preferences;
    /// <summary>
    /// Compares against the owner's page at each read. A binding sees a new result only when
    /// PageChanged makes the section announce its properties.
    /// </summary>
    protected bool Is(string page) => Owner.CurrentPage == page;

    /// <summary>Stores a preference that the core's config holds: saves, rewrites and reloads.</summary>
    protected void Changed([CallerMemberName] string? name = null)
    {
        // The notice goes out first, then ApplyAsync is started and its task discarded. The setter
        // returns at once while saving and reloading go on, and the getter already reads the new
        // value from Preferences.
        OnPropertyChanged(name);
        _ = Owner.ApplyAsync();
    }

    /// <summary>Stores a preference that only the program reads.</summary>
    protected void Saved([CallerMemberName] string? name = null)
    {
        // Saves at once but does not start ApplyAsync, so the core is not reloaded for this
        // change.
        OnPropertyChanged(name);
        P.Save();
    }

    /// <summary>
    /// A number field: a whole number within the range is stored; anything else keeps the last
    /// saved value, says so, and the field shows that value again.
    /// </summary>
    protected void SetNumber(string? text, int min, int max, Func<int> get, Action<int> set, [CallerMemberName] string? name = null)
    {
        // Trims before parsing, so " 7890 " is accepted. Null, empty, non-numeric, too large for
        // an int, or outside min..max all fall through to the notice below. With MixedPort's range
        // of 1 to 65535, "0" and "65536" are refused and "65535" is stored.
        if (int.TryParse(text?.Trim(), out var number) && number >= min && number <= max)
        {
            // An equal number stores nothing and does not reload the core, so retyping the current
            // value costs nothing.
            if (number != get())
            {
                set(number);
                Changed(name);
            }
            return;
        }
        // The message gets the rejected text, the two bounds and the value still stored, as format
        // arguments 0 to 3 in that order.
        Notices.Show(L("Notice.InvalidNumber.Title"), string.Format(L("Notice.InvalidNumber.Message"), text, min, max, get()), NoticeKind.Warning);
        // Posted to the UI thread so it runs after this setter returns. The bound field then reads
        // the getter again and shows the stored value instead of the rejected text.
        Dispatcher.UIThread.Post(() => OnPropertyChanged(name));
    }
}

/// <summary>
/// One object per page that needs only a visibility flag and a title; the owner builds two of
/// these, for "coreLog" and "performance".
/// </summary>
public sealed class PageSection(SettingsViewModel owner, string page, string titleKey) : SettingsSection(owner)
{
    public bool IsVisible => Is(page);
    public string Title => L(titleKey);
}

public sealed class SectionsState(SettingsViewModel owner) : SettingsSection(owner)
{
    public bool IsThemeVisible => Is("theme");
    public string ThemeTitle => L("Settings.Page.theme");
}

public sealed class NavigationState(SettingsViewModel owner) : SettingsSection(owner)
{
    public bool IsNetworkSectionVisible => Is("network");
    public bool IsPortControlSelected => Is("portControl");
}

public sealed class RootSection : SettingsSection
{
    /// <summary>
    /// Each command only sets the owner's page. The names are the pages whose parent in ParentPages
    /// is root, so GoBack from any of them returns here.
    /// </summary>
    public RootSection(SettingsViewModel owner) : base(owner)
    {
        OpenThemeCommand = new RelayCommand(() => owner.Open("theme"));
        OpenLanguageCommand = new RelayCommand(() => owner.Open("language"));
        OpenClashFeaturesCommand = new RelayCommand(() => owner.Open("clash"));
        OpenAppBehaviorCommand = new RelayCommand(() => owner.Open("appBehavior"));
        OpenAboutCommand = new RelayCommand(() => owner.Open("about"));
        OpenDataCommand = new RelayCommand(() => owner.Open("data"));
    }

    public bool IsVisible => Is(SettingsViewModel.RootPage);
    public IRelayCommand OpenThemeCommand { get; }
    public IRelayCommand OpenLanguageCommand { get; }
    public IRelayCommand OpenClashFeaturesCommand { get; }
    public IRelayCommand OpenAppBehaviorCommand { get; }
    public IRelayCommand OpenAboutCommand { get; }
    public IRelayCommand OpenDataCommand { get; }
    public string AppearanceGroupTitle => L("Settings.Root.AppearanceGroup");
    public string ClashGroupTitle => L("Settings.Root.ClashGroup");
    public string GeneralGroupTitle => L("Settings.Root.GeneralGroup");
    public string DataGroupTitle => L("Settings.Root.DataGroup");
    public string ThemeTitle => L("Settings.Page.theme");
    public string ThemeSubtitle => L("Settings.Root.ThemeSubtitle");
    public string LanguageTitle => L("Settings.Page.language");
    public string LanguageSubtitle => L("Settings.Root.LanguageSubtitle");
    public string ClashFeaturesTitle => L("Settings.Page.clash");
    public string ClashFeaturesSubtitle => L("Settings.Root.ClashFeaturesSubtitle");
    public string AppBehaviorTitle => L("Settings.Page.appBehavior");
    public string AppBehaviorSubtitle => L("Settings.Root.AppBehaviorSubtitle");
    public string AboutTitle => L("Settings.Page.about");
    public string AboutSubtitle => L("Settings.Root.AboutSubtitle");
    public string DataTitle => L("Settings.Page.data");
    public string DataSubtitle => L("Settings.Root.DataSubtitle");
}

public sealed class ClashFeaturesSection : SettingsSection
{
    /// <summary>
    /// Opens the six pages whose parent in ParentPages is "clash", so going back from any of them
    /// returns to this list.
    /// </summary>
    public ClashFeaturesSection(SettingsViewModel owner) : base(owner)
    {
        OpenNetworkCommand = new RelayCommand(() => owner.Open("network"));
        OpenPortControlCommand = new RelayCommand(() => owner.Open("portControl"));
        OpenSystemIntegrationCommand = new RelayCommand(() => owner.Open("systemIntegration"));
        OpenDnsCommand = new RelayCommand(() => owner.Open("dns"));
        OpenPerformanceCommand = new RelayCommand(() => owner.Open("performance"));
        OpenCoreLogCommand = new RelayCommand(() => owner.Open("coreLog"));
    }

    public bool IsVisible => Is("clash");
    public string Title => L("Settings.Page.clash");
    public IRelayCommand OpenNetworkCommand { get; }
    public IRelayCommand OpenPortControlCommand { get; }
    public IRelayCommand OpenSystemIntegrationCommand { get; }
    public IRelayCommand OpenDnsCommand { get; }
    public IRelayCommand OpenPerformanceCommand { get; }
    public IRelayCommand OpenCoreLogCommand { get; }
    public string NetworkTitle => L("Settings.Page.network");
    public string PortControlTitle => L("Settings.Page.portControl");
    public string SystemIntegrationTitle => L("Settings.Page.systemIntegration");
    public string DnsTitle => L("Settings.Page.dns");
    public string PerformanceTitle => L("Settings.Page.performance");
    public string CoreLogTitle => L("Settings.Page.coreLog");
}

public sealed class CoreLogLevelSection(SettingsViewModel owner) : SettingsSection(owner)
{
    public string Title => L("Settings.CoreLog.Level");
    /// <summary>
    /// Each label key is the prefix plus the value, so "debug" reads
    /// "Settings.CoreLog.Level.debug".
    /// </summary>
    public IReadOnlyList<ISelectionOption> Options { get; } =
        SelectionOption.List("Settings.CoreLog.Level.", "silent", "error", "warning", "info", "debug");

    public ISelectionOption? SelectedOption
    {
        // Finds the option whose value equals the stored level by exact text. A stored level that
        // is not in the list, such as "warn", gives null.
        get => Options.FirstOrDefault(o => o.Value == P.CoreLogLevel);
        set
        {
            // Null and the level already stored are both ignored, so neither one saves, reloads or
            // raises CoreLogLevelChanged.
            if (value == null || value.Value == P.CoreLogLevel)
                return;
            P.CoreLogLevel = value.Value;
            // The core apply is started first, then listeners hear of the new level. They do not
            // wait for the reload to finish.
            Changed();
            Owner.RaiseCoreLogLevelChanged();
        }
    }
}

public sealed class NetworkSection(SettingsViewModel owner) : SettingsSection(owner)
{
    /// <summary>
    /// Each setter writes Preferences and applies at once, with no comparison to the old value, so
    /// setting the same value again still saves and reloads. The string setters turn null into
    /// empty text.
    /// </summary>
    public bool UnifiedDelay { get => P.UnifiedDelay; set { P.UnifiedDelay = value; Changed(); } }
    public bool AllowLan { get => P.AllowLan; set { P.AllowLan = value; Changed(); } }
    public string LanAuthenticationUserName { get => P.LanAuthenticationUserName; set { P.LanAuthenticationUserName = value ?? ""; Changed(); } }
    public string LanAuthenticationPassword { get => P.LanAuthenticationPassword; set { P.LanAuthenticationPassword = value ?? ""; Changed(); } }
    public string LanAllowedIps { get => P.LanAllowedIps; set { P.LanAllowedIps = value ?? ""; Changed(); } }
    public string LanDisallowedIps { get => P.LanDisallowedIps; set { P.LanDisallowedIps = value ?? ""; Changed(); } }
    public string SkipAuthPrefixes { get => P.SkipAuthPrefixes; set { P.SkipAuthPrefixes = value ?? ""; Changed(); } }
    public bool Ipv6 { get => P.Ipv6; set { P.Ipv6 = value; Changed(); } }
    public bool TcpConcurrent { get => P.TcpConcurrent; set { P.TcpConcurrent = value; Changed(); } }
    /// <summary>
    /// Uses Saved rather than Changed, so a new delay-test URL is stored without reloading the
    /// core.
    /// </summary>
    public string DelayTestUrl { get => P.DelayTestUrl; set { P.DelayTestUrl = value ?? ""; Saved(); } }

    public string ConnectionSectionTitle => L("Settings.Network.ConnectionSection");
    public string LanSectionTitle => L("Settings.Network.LanSection");
    public string DelayTestSectionTitle => L("Settings.Network.DelayTestSection");
    public string UnifiedDelayTitle => L("Settings.Network.UnifiedDelay");
    public string AllowLanTitle => L("Settings.Network.AllowLan");
    public string LanAuthenticationUserNameTitle => L("Settings.Network.LanUserName");
    public string LanAuthenticationPasswordTitle => L("Settings.Network.LanPassword");
    public string LanAllowedIpsTitle => L("Settings.Network.LanAllowedIps");
    public string LanDisallowedIpsTitle => L("Settings.Network.LanDisallowedIps");
    public string SkipAuthPrefixesTitle => L("Settings.Network.SkipAuthPrefixes");
    public string Ipv6Title => L("Settings.Network.Ipv6");
    public string TcpConcurrentTitle => L("Settings.Network.TcpConcurrent");
    public string DelayTestUrlTitle => L("Settings.Network.DelayTestUrl");
}

public sealed class PortControlSection(SettingsViewModel owner) : SettingsSection(owner)
{
    /// <summary>
    /// Ports are edited as text through SetNumber. The mixed port must be 1 to 65535, while the
    /// SOCKS and HTTP ports also accept 0. For example, typing "0" for the mixed port gives the
    /// warning and the field shows its stored value again.
    /// </summary>
    public string MixedPort { get => P.MixedPort.ToString(); set => SetNumber(value, 1, 65535, () => P.MixedPort, v => P.MixedPort = v); }
    public string SocksPort { get => P.SocksPort.ToString(); set => SetNumber(value, 0, 65535, () => P.SocksPort, v => P.SocksPort = v); }
    public string HttpPort { get => P.HttpPort.ToString(); set => SetNumber(value, 0, 65535, () => P.HttpPort, v => P.HttpPort = v); }
    public bool IsExternalControllerEnabled { get => P.IsExternalControllerEnabled; set { P.IsExternalControllerEnabled = value; Changed(); } }
    public string ExternalControllerAddress { get => P.ExternalControllerAddress; set { P.ExternalControllerAddress = value ?? ""; Changed(); } }
    public string ExternalControllerSecret { get => P.ExternalControllerSecret; set { P.ExternalControllerSecret = value ?? ""; Changed(); } }

    public string PortSectionTitle => L("Settings.PortControl.PortSection");
    public string MixedPortLabel => L("Settings.PortControl.MixedPort");
    public string SocksPortLabel => L("Settings.PortControl.SocksPort");
    public string HttpPortLabel => L("Settings.PortControl.HttpPort");
    public string ExternalControllerSectionTitle => L("Settings.PortControl.ExternalControllerSection");
    public string ExternalControllerLabel => L("Settings.PortControl.ExternalController");
    public string ExternalControllerAddressLabel => L("Settings.PortControl.ExternalControllerAddress");
    public string ExternalControllerSecretLabel => L("Settings.PortControl.ExternalControllerSecret");
}

public sealed class PerformanceSettings(SettingsViewModel owner) : SettingsSection(owner)
{
    /// <summary>
    /// The chosen value is stored as given, and the getters below compare it by exact text.
    /// </summary>
    public IReadOnlyList<ISelectionOption> GeoDataLoaderOptions { get; } =
        SelectionOption.List("Settings.Performance.GeoDataLoader.", "memconservative", "standard");
    public IReadOnlyList<ISelectionOption> FindProcessModeOptions { get; } =
        SelectionOption.List("Settings.Performance.FindProcessMode.", "always", "strict", "off");

    public ISelectionOption? SelectedGeoDataLoader
    {
        get => GeoDataLoaderOptions.FirstOrDefault(o => o.Value == P.GeoDataLoader);
        // Unlike the log level, an equal value is not filtered out, so reselecting the stored
        // option still applies and reloads the core. Null is ignored.
        set { if (value != null) { P.GeoDataLoader = value.Value; Changed(); } }
    }

    public ISelectionOption? SelectedFindProcessMode
    {
        get => FindProcessModeOptions.FirstOrDefault(o => o.Value == P.FindProcessMode);
        set { if (value != null) { P.FindProcessMode = value.Value; Changed(); } }
    }

    public bool IsTcpKeepAliveEnabled { get => P.TcpKeepAlive; set { P.TcpKeepAlive = value; Changed(); } }
    public string TcpKeepAliveIntervalText
    {
        get => P.KeepAliveInterval.ToString();
        // Accepts 1 to 86400. "0" or "86401" gives the warning and keeps the stored value.
        set => SetNumber(value, 1, 86400, () => P.KeepAliveInterval, v => P.KeepAliveInterval = v);
    }

    public string GeoDataLoaderLabel => L("Settings.Performance.GeoDataLoader");
    public string FindProcessModeLabel => L("Settings.Performance.FindProcessMode");
    public string TcpKeepAliveLabel => L("Settings.Performance.TcpKeepAlive");
    public string TcpKeepAliveIntervalLabel => L("Settings.Performance.TcpKeepAliveInterval");
}

public sealed class AppInfoState
{
    /// <summary>
    /// Fixed to true; nothing here checks the platform or build.
    /// </summary>
    public bool SupportsUpdates => true;
    public string Version { get; } = typeof(AppInfoState).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
}

public sealed class PlatformState
{
    /// <summary>
    /// Checked at run time on each read.
    /// </summary>
    public bool IsLinuxDesktop => OperatingSystem.IsLinux();
}
