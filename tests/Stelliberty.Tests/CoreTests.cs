/*
 * Tests that drive CoreManager and ClashClient directly, without the UI: proxying, connection and
 * rule listing, log streaming, the controller secret, and a missing core binary. They also check
 * how CoreConfig.Build lays preferences over a profile. The assembly attribute turns off parallel
 * runs for the whole test assembly, as every harness resets the process-wide DataFolder.Path and
 * some tests change environment variables.
 */
using System.Net;
using System.Text.Json.Nodes;
using Stelliberty.Application.Core;
using Stelliberty.Application.Settings;
using Xunit;
using YamlDotNet.Serialization;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stelliberty.Tests;

public class CoreTests
{
    [Fact]
    public async Task The_program_starts_the_core_which_proxies_and_the_client_sees_connection_rules_and_logs()
    {
        await using var harness = new CoreHarness();
        // StartAsync gives null on success and an error text otherwise.
        Assert.Null(await harness.Core.StartAsync());
        var logs = new List<JsonNode>();
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // Logs are collected in the background under a lock, because the test thread reads the
        // same list.
        var reading = Task.Run(async () =>
        {
            await foreach (var line in harness.Core.Client.StreamLogsAsync("debug", cancel.Token))
                lock (logs) logs.Add(line);
        }, cancel.Token);
        // A short pause gives the log stream time to open before the traffic it should see.
        await Task.Delay(300);

        var request = harness.GetThroughProxyAsync($"http://localhost:{harness.ServerPort}/");
        // Eventually polls until the held request shows up as the single open connection.
        var snapshot = await CoreHarness.Eventually(() => harness.Core.Client.GetConnectionsAsync(),
            s => s!["connections"]!.AsArray().Count == 1);
        var connection = snapshot!["connections"]![0]!;
        Assert.Equal("localhost", connection["metadata"]!["host"]!.ToString());
        Assert.Equal("Domain", connection["rule"]!.ToString());
        Assert.Equal("DIRECT", connection["chains"]![0]!.ToString());

        harness.Release();
        Assert.EndsWith("hello", await request);

        var rules = (await harness.Core.Client.GetRulesAsync())!["rules"]!.AsArray();
        // There are six rules, one per profile line. The fifth, RULE-SET, is reported with the
        // type "RuleSet".
        Assert.Equal(6, rules.Count);
        Assert.Equal("RuleSet", rules[4]!["type"]!.ToString());

        await CoreHarness.Eventually(() => Task.FromResult(logs.Count), n => n >= 2);
        lock (logs)
            Assert.Contains(logs, l => l["type"]!.ToString() == "info" && l["payload"]!.ToString().Contains("localhost"));
        cancel.Cancel();
    }

    [Fact]
    public async Task A_call_with_a_wrong_secret_is_refused_and_the_right_one_passes()
    {
        await using var harness = new CoreHarness(p => p.ExternalControllerSecret = "s3cret");
        Assert.Null(await harness.Core.StartAsync());
        Assert.NotNull(await harness.Core.Client.GetRulesAsync());

        // A second client on the same socket with a different secret gets 401 Unauthorized.
        var wrong = new ClashClient(CoreConfig.SocketPath, () => "wrong");
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => wrong.GetRulesAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    [Fact]
    public async Task A_missing_core_is_reported_and_nothing_is_started()
    {
        await using var harness = new CoreHarness(p => p.CorePath = "/nonexistent/core");
        Assert.Contains("/nonexistent/core", await harness.Core.StartAsync());
        // The config file exists even though the start failed, so it is written before the core is
        // launched.
        Assert.True(File.Exists(CoreConfig.ConfigPath));
    }

    /// <summary>
    /// A serialise and deserialise round trip into an untyped dictionary turns scalars into
    /// strings, which is why numbers and booleans are compared as text below.
    /// </summary>
    private static Dictionary<object, object> Yaml(Preferences preferences, string? profile) =>
        new Deserializer().Deserialize<Dictionary<object, object>>(new Serializer().Serialize(CoreConfig.Build(preferences, profile)));

    [Fact]
    public void The_config_lays_the_preferences_over_the_profile()
    {
        // The profile's mixed-port 1234 loses to the preference 7999. Keys that the preferences do
        // not set, such as proxies, pass through unchanged.
        var config = Yaml(new Preferences { MixedPort = 7999, CoreLogLevel = "warning", AllowLan = true }, CoreHarness.Profile + "\nmixed-port: 1234\nproxies: []\n");
        Assert.Equal("7999", config["mixed-port"]);
        Assert.Equal("warning", config["log-level"]);
        Assert.Equal("true", config["allow-lan"]);
        Assert.Equal(6, ((List<object>)config["rules"]).Count);
        Assert.True(config.ContainsKey("proxies"));
        // The controller is reachable only on the unix socket; no TCP external-controller key is
        // written.
        Assert.EndsWith("core.sock", config["external-controller-unix"].ToString());
        Assert.False(config.ContainsKey("external-controller"));
    }

    [Fact]
    public void Without_a_profile_the_only_rule_is_match_direct()
    {
        var config = Yaml(new Preferences(), null);
        Assert.Equal(new object[] { "MATCH,DIRECT" }, (List<object>)config["rules"]);
    }
}
