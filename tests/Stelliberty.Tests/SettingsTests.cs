/*
 * Tests that changes on the settings pages reach both the saved preferences and the core config
 * file. The config is read back as YAML from CoreConfig.ConfigPath, and ConfigWhen re-reads it
 * until a predicate holds, because the file is written after the property change, not inside it.
 * Most tests start a real core through CoreHarness, and some check its behaviour: the proxy port
 * it serves, and the secret it demands. The last test calls CoreConfig.Build directly.
 */
using Avalonia.Headless.XUnit;
using Stelliberty.Application.Core;
using Stelliberty.Application.Settings;
using Stelliberty.Presentation.ViewModels;
using Xunit;
using YamlDotNet.Serialization;

namespace Stelliberty.Tests;

public class SettingsTests
{
    /// <summary>
    /// Deserialized into untyped dictionaries, YamlDotNet yields scalars as strings, which is why
    /// the tests compare against "true", "1500" and the like rather than typed values.
    /// </summary>
    private static Dictionary<object, object> ConfigYaml() =>
        new Deserializer().Deserialize<Dictionary<object, object>>(File.ReadAllText(CoreConfig.ConfigPath));

    private static async Task<Dictionary<object, object>> ConfigWhen(Func<Dictionary<object, object>, bool> done)
    {
        Dictionary<object, object> config = new();
        // The config is reassigned inside the predicate so the caller gets the same parse that
        // satisfied it.
        await AppHarness.Until(() => done(config = ConfigYaml()));
        return config;
    }

    /// <summary>
    /// Loads from disk on each call, so asserts see what was persisted, not in-memory state.
    /// </summary>
    private static Preferences Saved() => Preferences.Load();

    [AvaloniaFact]
    public async Task Network_page_changes_reach_the_preferences_and_the_config()
    {
        await using var harness = new CoreHarness();
        var app = await AppHarness.StartAsync(harness);
        var network = app.Settings!.Network;
        network.AllowLan = true;
        network.LanAuthenticationUserName = "user";
        network.LanAuthenticationPassword = "pass";
        // The blank line and the trailing newline must not become entries; only the two ranges are
        // expected in lan-allowed-ips.
        network.LanAllowedIps = "192.168.0.0/16\n\n10.0.0.0/8\n";
        network.TcpConcurrent = true;
        network.DelayTestUrl = "http://127.0.0.1/204";
        // tcp-concurrent serves as the marker that this batch of changes has been written; the
        // other keys are then read from the same parse.
        var config = await ConfigWhen(c => c["tcp-concurrent"] is "true");
        Assert.Equal("true", config["allow-lan"]);
        // User name and password are joined with a colon into one authentication entry.
        Assert.Equal(new object[] { "user:pass" }, (List<object>)config["authentication"]);
        Assert.Equal(new object[] { "192.168.0.0/16", "10.0.0.0/8" }, (List<object>)config["lan-allowed-ips"]);
        Assert.Equal("http://127.0.0.1/204", Saved().DelayTestUrl);
        Assert.True(Saved().AllowLan);
    }

    [AvaloniaFact]
    public async Task Port_control_moves_the_mixed_port_the_core_serves_and_refuses_a_bad_port()
    {
        await using var harness = new CoreHarness();
        var app = await AppHarness.StartAsync(harness);
        var ports = app.Settings!.PortControl;
        var notices = new List<string>();
        Notices.Shown += (_, message, _) => notices.Add(message);
        var newPort = CoreHarness.FreePort();
        ports.MixedPort = newPort.ToString();
        ports.IsExternalControllerEnabled = true;
        ports.ExternalControllerAddress = "127.0.0.1:" + CoreHarness.FreePort();
        var config = await ConfigWhen(c => c.ContainsKey("external-controller"));
        Assert.Equal(newPort.ToString(), config["mixed-port"]);
        harness.Preferences.MixedPort = newPort;
        harness.Release();
        var answer = "";
        // The proxy may still be restarting on the new port, so the request is retried up to 50
        // times, with a 100 ms pause after each socket error.
        for (var i = 0; i < 50 && !answer.EndsWith("hello"); i++)
        {
            await AppHarness.Until(() => false, 0);
            try { answer = await harness.GetThroughProxyAsync($"http://localhost:{harness.ServerPort}/"); }
            catch (System.Net.Sockets.SocketException) { await Task.Delay(100); }
        }
        Assert.EndsWith("hello", answer);

        // "abc" is not a number and 70000 is above the largest TCP port, 65535; both are refused,
        // and the field and the saved preference keep the port.
        foreach (var bad in new[] { "abc", "70000" })
        {
            ports.MixedPort = bad;
            Assert.Equal(newPort.ToString(), ports.MixedPort);
            Assert.Equal(newPort, Saved().MixedPort);
        }
        // One notice per refused value, each naming the kept port, makes two.
        Assert.Equal(2, notices.Count(n => n.Contains(newPort.ToString())));
    }

    [AvaloniaFact]
    public async Task A_secret_typed_changed_and_cleared_in_port_control_keeps_the_program_talking_to_its_core()
    {
        await using var harness = new CoreHarness();
        var app = await AppHarness.StartAsync(harness);
        // Each secret is typed one character at a time, then the next replaces it, and the last
        // clears it. For "" the loop starts at length 0 and runs once, assigning "".
        foreach (var secret in new[] { "s3cret", "n3w", "" })
        {
            for (var length = secret.Length == 0 ? 0 : 1; length <= secret.Length; length++)
                app.Settings!.PortControl.ExternalControllerSecret = secret[..length];
            await app.Core!.ApplyAsync();
            Assert.NotNull(await app.Core.Client.GetRulesAsync());
            // A fresh client over the socket with the expected secret shows the core really took
            // that secret, not only the program's own client.
            Assert.NotNull(await new ClashClient(CoreConfig.SocketPath, () => secret).GetRulesAsync());
        }
    }

    [AvaloniaFact]
    public async Task The_external_controller_turned_on_in_port_control_serves_callers_with_the_secret_only()
    {
        await using var harness = new CoreHarness(p => p.ExternalControllerSecret = "s3cret");
        var app = await AppHarness.StartAsync(harness);
        var address = "127.0.0.1:" + CoreHarness.FreePort();
        app.Settings!.PortControl.ExternalControllerAddress = address;
        app.Settings.PortControl.IsExternalControllerEnabled = true;
        await app.Core!.ApplyAsync();
        using var http = new HttpClient { BaseAddress = new Uri("http://" + address) };
        // Without the bearer token the controller answers 401; with "s3cret" it answers 200.
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, (await http.GetAsync("/rules")).StatusCode);
        http.DefaultRequestHeaders.Authorization = new("Bearer", "s3cret");
        Assert.Equal(System.Net.HttpStatusCode.OK, (await http.GetAsync("/rules")).StatusCode);
    }

    [AvaloniaFact]
    public async Task Dns_page_replaces_the_profile_dns_only_while_the_override_is_on()
    {
        // The profile's own dns section is disabled with one nameserver, so any change to it must
        // come from the override.
        await using var harness = new CoreHarness(profile: CoreHarness.Profile + "\ndns:\n  enable: false\n  nameserver: [1.1.1.1]\n");
        var app = await AppHarness.StartAsync(harness);
        var dns = app.Settings!.Dns;
        dns.DnsNameServersText = "https://dns.example/dns-query\n8.8.8.8";
        dns.SelectedDnsModeOption = dns.DnsModeOptions.Single(o => o.Value == "redir-host");
        dns.DnsHostsText = "router.lan=192.168.1.1";
        // The predicate looks at the saved preferences, not the config, so the check below runs
        // once the DNS edits are persisted. At that point the profile's section must still be in
        // force.
        var config = await ConfigWhen(_ => Saved().Dns.EnhancedMode == "redir-host");
        Assert.Equal("false", ((Dictionary<object, object>)config["dns"])["enable"]);

        dns.IsInternalDnsOverrideEnabled = true;
        config = await ConfigWhen(c => ((Dictionary<object, object>)c["dns"])["enable"] is "true");
        var section = (Dictionary<object, object>)config["dns"];
        // Newline-separated servers become a YAML list, and "name=address" hosts lines become a
        // top-level hosts map.
        Assert.Equal(new object[] { "https://dns.example/dns-query", "8.8.8.8" }, (List<object>)section["nameserver"]);
        Assert.Equal("redir-host", section["enhanced-mode"]);
        Assert.Equal("192.168.1.1", ((Dictionary<object, object>)config["hosts"])["router.lan"]);
    }

    [AvaloniaFact]
    public async Task Performance_and_system_integration_pages_reach_the_config()
    {
        await using var harness = new CoreHarness(profile: CoreHarness.Profile + "\ntun:\n  enable: true\n");
        var app = await AppHarness.StartAsync(harness);
        var performance = app.Settings!.Performance;
        performance.SelectedFindProcessMode = performance.FindProcessModeOptions.Single(o => o.Value == "always");
        performance.IsTcpKeepAliveEnabled = false;
        performance.TcpKeepAliveIntervalText = "45";
        var tun = app.Settings.Tun;
        tun.TunStack = "gvisor";
        tun.TunDnsHijack = "any:53\ntcp://any:53";
        tun.TunMtu = "1500";
        var system = app.Settings.SystemIntegration;
        system.SystemProxyPacMode = true;
        system.SystemProxyBypass = "localhost";
        var config = await ConfigWhen(c => ((Dictionary<object, object>)c["tun"])["mtu"] is "1500");
        // Turning keep-alive off writes disable-keep-alive as "true"; the interval text is written
        // as is.
        Assert.Equal(("always", "true", "45"), (config["find-process-mode"], config["disable-keep-alive"], config["keep-alive-interval"]));
        var section = (Dictionary<object, object>)config["tun"];
        // enable comes from the profile's tun section, and stack from the page, so the two are
        // merged.
        Assert.Equal(("true", "gvisor"), (section["enable"], section["stack"]));
        Assert.Equal(new object[] { "any:53", "tcp://any:53" }, (List<object>)section["dns-hijack"]);
        Assert.True(system.SystemProxyPacModeBelow && !system.SystemProxyVisibility);
        system.ResetSystemProxyBypassCommand.Execute(null);
        Assert.Equal(SystemIntegrationSection.DefaultBypass, system.SystemProxyBypass);
        Assert.True(Saved().SystemProxyPacMode);
    }

    [Fact]
    public void Authentication_is_written_only_when_both_parts_are_set()
    {
        // Build is called without a profile, and only the authentication list is inspected. It is
        // empty when only one part is set and holds one entry when both are set.
        Assert.Empty((System.Collections.IList)CoreConfig.Build(new Preferences { LanAuthenticationUserName = "user" }, null)["authentication"]!);
        Assert.Empty((System.Collections.IList)CoreConfig.Build(new Preferences { LanAuthenticationPassword = "pass" }, null)["authentication"]!);
        Assert.Single((System.Collections.IList)CoreConfig.Build(new Preferences { LanAuthenticationUserName = "u", LanAuthenticationPassword = "p" }, null)["authentication"]!);
    }
}
