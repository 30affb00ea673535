/*
 * Produces the core's configuration as a string-keyed map and writes it as YAML. Build starts from
 * the profile's top-level keys, or from a single MATCH,DIRECT rule when there is no usable
 * profile. It then overwrites the listener, LAN, controller, process and keep-alive keys from the
 * preferences, merges the tun section, and replaces dns and hosts only when the DNS override is
 * on. Write reads profile.yaml if present, builds, serializes with YamlDotNet and returns the
 * secret it wrote. Lines and Pairs turn multi-line preference text into lists and maps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stelliberty.Application.Settings;
using YamlDotNet.Serialization;

namespace Stelliberty.Application.Core;

/// <summary>
/// Writes config.yaml for the core: the user's profile.yaml (or a minimal base whose only rule is
/// MATCH,DIRECT) with the preferences' keys laid over it.
/// </summary>
public static class CoreConfig
{
    /// <summary>
    /// All three paths sit in the data folder; SocketPath is also the path ClashClient dials.
    /// </summary>
    public static string ConfigPath => DataFolder.File("config.yaml");
    public static string ProfilePath => DataFolder.File("profile.yaml");
    public static string SocketPath => DataFolder.File("core.sock");

    public static Dictionary<string, object?> Build(Preferences p, string? profileYaml)
    {
        var config = new Dictionary<string, object?>();
        // A blank or whitespace-only profile, or one that deserializes to null, is treated as no
        // profile.
        if (!string.IsNullOrWhiteSpace(profileYaml)
            && new Deserializer().Deserialize<Dictionary<object, object?>>(profileYaml) is { } profile)
        {
            foreach (var (key, value) in profile)
                config[key.ToString()!] = value;
        }
        else
        {
            config["rules"] = new List<object> { "MATCH,DIRECT" };
        }

        // From here on, assignments replace any key of the same name that came from the profile.
        config["mixed-port"] = p.MixedPort;
        config["socks-port"] = p.SocksPort;
        config["port"] = p.HttpPort;
        config["allow-lan"] = p.AllowLan;
        // The list holds one "user:password" entry only when both parts are non-empty; otherwise
        // an empty list is written, which still replaces a profile's list.
        config["authentication"] = p.LanAuthenticationUserName.Length > 0 && p.LanAuthenticationPassword.Length > 0
            ? new List<object> { $"{p.LanAuthenticationUserName}:{p.LanAuthenticationPassword}" }
            : new List<object>();
        config["lan-allowed-ips"] = Lines(p.LanAllowedIps);
        config["lan-disallowed-ips"] = Lines(p.LanDisallowedIps);
        config["skip-auth-prefixes"] = Lines(p.SkipAuthPrefixes);
        config["ipv6"] = p.Ipv6;
        config["tcp-concurrent"] = p.TcpConcurrent;
        config["unified-delay"] = p.UnifiedDelay;
        config["log-level"] = p.CoreLogLevel;
        // Removing first drops a profile's external-controller when the preference is off or the
        // address is empty.
        config.Remove("external-controller");
        if (p.IsExternalControllerEnabled && p.ExternalControllerAddress.Length > 0)
            config["external-controller"] = p.ExternalControllerAddress;
        // The secret is always written, even when empty, and Write hands it back.
        config["secret"] = p.ExternalControllerSecret;
        config["external-controller-unix"] = SocketPath;
        config["geodata-loader"] = p.GeoDataLoader;
        config["find-process-mode"] = p.FindProcessMode;
        config["keep-alive-interval"] = p.KeepAliveInterval;
        // The flag is inverted: TcpKeepAlive true writes disable-keep-alive false.
        config["disable-keep-alive"] = !p.TcpKeepAlive;

        // A profile tun map is copied with string keys, so keys set nowhere below, such as enable,
        // keep the profile's values. For example, a profile tun {enable: true, stack: system}
        // keeps enable true but gets stack from TunStack. Without a tun map, enable starts as
        // false.
        var tun = config.TryGetValue("tun", out var existing) && existing is Dictionary<object, object?> t
            ? t.ToDictionary(e => e.Key.ToString()!, e => e.Value)
            : new Dictionary<string, object?> { ["enable"] = false };
        tun["stack"] = p.TunStack;
        // The device is written only for a non-empty name; otherwise a profile's device is kept or
        // the key stays absent.
        if (p.TunDeviceName.Length > 0)
            tun["device"] = p.TunDeviceName;
        tun["auto-route"] = p.TunAutoRoute;
        tun["auto-redirect"] = p.TunAutoRedirect;
        tun["auto-detect-interface"] = p.TunAutoDetectInterface;
        tun["strict-route"] = p.TunStrictRoute;
        tun["dns-hijack"] = Lines(p.TunDnsHijack);
        tun["route-exclude-address"] = Lines(p.TunRouteExcludeAddresses);
        tun["disable-icmp-forwarding"] = p.TunDisableIcmpForwarding;
        tun["mtu"] = p.TunMtu;
        config["tun"] = tun;

        // With the override off, the profile's dns and hosts pass through unchanged.
        if (p.Dns.Override)
        {
            var d = p.Dns;
            config["dns"] = new Dictionary<string, object?>
            {
                ["enable"] = d.Enable,
                ["listen"] = d.Listen,
                ["enhanced-mode"] = d.EnhancedMode,
                ["fake-ip-range"] = d.FakeIpRange,
                ["respect-rules"] = d.RespectRules,
                ["nameserver"] = Lines(d.NameServers),
                ["fallback"] = Lines(d.Fallback),
                ["proxy-server-nameserver"] = Lines(d.ProxyServerNameServers),
                ["default-nameserver"] = Lines(d.DefaultNameServers),
                ["fake-ip-filter"] = Lines(d.FakeIpFilter),
                ["fake-ip-filter-mode"] = d.FakeIpFilterMode,
                ["fallback-filter"] = new Dictionary<string, object?>
                {
                    ["geoip"] = d.FallbackFilterGeoIp,
                    ["geoip-code"] = d.FallbackFilterGeoIpCode,
                    ["ipcidr"] = Lines(d.FallbackFilterIpCidrs),
                    ["domain"] = Lines(d.FallbackFilterDomains),
                },
                ["ipv6"] = d.Ipv6,
                ["use-hosts"] = d.UseHosts,
                ["use-system-hosts"] = d.UseSystemHosts,
                ["direct-nameserver"] = Lines(d.DirectNameServers),
                ["direct-nameserver-follow-policy"] = d.DirectNameServerFollowPolicy,
                ["nameserver-policy"] = Pairs(d.NameServerPolicy),
                ["prefer-h3"] = d.PreferH3,
            };
            // Hosts are replaced together with dns, so an empty Hosts text clears the profile's
            // hosts.
            config["hosts"] = Pairs(d.Hosts);
        }
        return config;
    }

    /// <summary>Rewrites config.yaml from the preferences and profile.yaml; returns the secret it wrote.</summary>
    public static string Write(Preferences preferences)
    {
        var profile = File.Exists(ProfilePath) ? File.ReadAllText(ProfilePath) : null;
        var config = Build(preferences, profile);
        // The whole file is overwritten with the serialized map on each call.
        File.WriteAllText(ConfigPath, new Serializer().Serialize(config));
        return (string)config["secret"]!;
    }

    /// <summary>One entry a line, blank lines left out.</summary>
    public static List<object> Lines(string? text) =>
        (text ?? "").Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).Cast<object>().ToList();

    private static Dictionary<string, object?> Pairs(string text)
    {
        var pairs = new Dictionary<string, object?>();
        foreach (string line in Lines(text))
        {
            var split = line.IndexOf('=');
            if (split > 0)
                pairs[line[..split].Trim()] = line[(split + 1)..].Trim();
        }
        return pairs;
    }
}
