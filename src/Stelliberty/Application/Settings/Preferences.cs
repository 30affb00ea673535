using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Stelliberty.Application.Diagnostics;

namespace Stelliberty.Application.Settings;

/// <summary>All preferences, kept in settings.json in the data folder.</summary>
public sealed class Preferences
{
    /// <summary>
    /// settings.json uses camelCase keys and writes null values too. Keys missing from the file
    /// keep the property defaults.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
    };

    public string Language { get; set; } = "en";
    public string ThemeMode { get; set; } = "System";
    public string AccentMode { get; set; } = "Blue";
    public string CustomAccentHex { get; set; } = "#3B82F6";
    public string WindowEffect { get; set; } = "None";
    public string CorePath { get; set; } = "";
    public string UpdateFeedUrl { get; set; } = "";
    public string CoreLogLevel { get; set; } = "info";

    // Network
    public bool UnifiedDelay { get; set; }
    public bool AllowLan { get; set; }
    public string LanAuthenticationUserName { get; set; } = "";
    public string LanAuthenticationPassword { get; set; } = "";
    public string LanAllowedIps { get; set; } = "";
    public string LanDisallowedIps { get; set; } = "";
    public string SkipAuthPrefixes { get; set; } = "";
    public bool Ipv6 { get; set; }
    public bool TcpConcurrent { get; set; }
    public string DelayTestUrl { get; set; } = "https://www.gstatic.com/generate_204";

    // Port control
    public int MixedPort { get; set; } = 7890;
    public int SocksPort { get; set; }
    public int HttpPort { get; set; }
    public bool IsExternalControllerEnabled { get; set; }
    public string ExternalControllerAddress { get; set; } = "127.0.0.1:9090";
    public string ExternalControllerSecret { get; set; } = "";

    // Performance
    public string GeoDataLoader { get; set; } = "memconservative";
    public string FindProcessMode { get; set; } = "strict";
    public bool TcpKeepAlive { get; set; } = true;
    public int KeepAliveInterval { get; set; } = 30;

    // System integration
    public string SystemProxyHostMode { get; set; } = "127.0.0.1";
    public bool SystemProxyPacMode { get; set; }
    public string? SystemProxyBypass { get; set; }
    public string? SystemProxyPacScript { get; set; }
    public string TunStack { get; set; } = "mixed";
    public string TunDeviceName { get; set; } = "";
    public bool TunAutoRoute { get; set; } = true;
    public bool TunAutoRedirect { get; set; }
    public bool TunAutoDetectInterface { get; set; } = true;
    public bool TunStrictRoute { get; set; }
    public string TunDnsHijack { get; set; } = "any:53";
    public string TunRouteExcludeAddresses { get; set; } = "";
    public bool TunDisableIcmpForwarding { get; set; }
    public int TunMtu { get; set; } = 9000;

    // DNS
    public DnsPreferences Dns { get; set; } = new();

    // Update
    public bool AutoCheckUpdates { get; set; } = true;
    public string UpdateInterval { get; set; } = "1d";
    public string UpdateChannel { get; set; } = "stable";
    public DateTime? LastUpdateCheck { get; set; }
    public string IgnoredVersion { get; set; } = "";

    /// <summary>
    /// Each access creates the data folder if needed.
    /// </summary>
    public static string FilePath => DataFolder.File("settings.json");

    /// <summary>Reads settings.json, or writes it with the defaults when it is missing or unreadable.</summary>
    public static Preferences Load()
    {
        try
        {
            // A file holding the JSON literal null gives defaults without saving them. Read errors
            // other than JsonException reach the caller.
            if (File.Exists(FilePath))
                return JsonSerializer.Deserialize<Preferences>(File.ReadAllText(FilePath), Options) ?? new Preferences();
        }
        catch (JsonException ex)
        {
            AppLogger.Warning("settings.json could not be read, defaults used: " + ex.Message);
        }
        // Reached when the file is missing or its JSON is invalid; the save overwrites the
        // unreadable file with the defaults.
        var preferences = new Preferences();
        preferences.Save();
        return preferences;
    }

    /// <summary>
    /// Serialises the whole object, the nested Dns section included, replacing the file.
    /// </summary>
    public void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(this, Options));
}

/// <summary>
/// Stored as the nested "dns" object inside settings.json.
/// </summary>
public sealed class DnsPreferences
{
    public bool Override { get; set; }
    public bool Enable { get; set; } = true;
    public string Listen { get; set; } = "0.0.0.0:1053";
    public string EnhancedMode { get; set; } = "fake-ip";
    public string FakeIpRange { get; set; } = "198.18.0.1/16";
    public bool RespectRules { get; set; }
    public string NameServers { get; set; } = "https://doh.pub/dns-query";
    public string Fallback { get; set; } = "";
    public string ProxyServerNameServers { get; set; } = "";
    public string DefaultNameServers { get; set; } = "223.5.5.5";
    public string FakeIpFilter { get; set; } = "*.lan";
    public string FakeIpFilterMode { get; set; } = "blacklist";
    public bool FallbackFilterGeoIp { get; set; } = true;
    public string FallbackFilterGeoIpCode { get; set; } = "CN";
    public string FallbackFilterIpCidrs { get; set; } = "";
    public string FallbackFilterDomains { get; set; } = "";
    public bool Ipv6 { get; set; }
    public bool UseHosts { get; set; } = true;
    public bool UseSystemHosts { get; set; } = true;
    public string DirectNameServers { get; set; } = "";
    public bool DirectNameServerFollowPolicy { get; set; }
    public string NameServerPolicy { get; set; } = "";
    public bool PreferH3 { get; set; }
    public string Hosts { get; set; } = "";
}
