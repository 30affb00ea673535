/*
 * Tests update checking. One test runs against a local HttpListener that returns the same JSON
 * feed for every request. It covers finding a release, ignoring it, switching to the pre-release
 * channel and a failed check after the server stops. Two more tests call UpdateSection's
 * CompareVersions and NewestRelease directly with fixed inputs.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Avalonia.Headless.XUnit;
using Stelliberty.Application.Diagnostics;
using Stelliberty.Application.Settings;
using Stelliberty.Presentation.ViewModels;
using Xunit;

namespace Stelliberty.Tests;

public class UpdateTests
{
    /// <summary>
    /// One pre-release newer than both releases, so the channel decides which one is found.
    /// </summary>
    private const string Feed = """
        [
          { "version": "1.3.0-beta.2", "prerelease": true, "url": "http://127.0.0.1/r/1.3.0-beta.2" },
          { "version": "1.1.0", "prerelease": false, "url": "http://127.0.0.1/r/1.1.0" },
          { "version": "1.0.0", "prerelease": false, "url": "http://127.0.0.1/r/1.0.0" }
        ]
        """;

    [AvaloniaFact]
    public async Task Check_now_finds_a_newer_release_on_the_channel_and_ignore_hides_it()
    {
        // A fresh data folder makes the preferences file written below the only one this App
        // reads.
        DataFolder.Path = Directory.CreateTempSubdirectory("stelliberty-").FullName;
        var port = CoreHarness.FreePort();
        using var server = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        server.Start();
        // Answers every request with the feed, whatever its path, until the listener stops.
        _ = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                var body = Encoding.UTF8.GetBytes(Feed);
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        // Auto-check is off so that only the explicit checks below run.
        File.WriteAllText(Preferences.FilePath, $"{{ \"updateFeedUrl\": \"http://127.0.0.1:{port}/releases.json\", \"autoCheckUpdates\": false }}");
        var app = TestApp.Started();
        // Called again after Started so the services are rebuilt from the file just written, even
        // when an earlier test already created them.
        app.CreateServices();
        var update = app.Settings!.Update;
        var notices = new List<(string Title, string Message)>();
        Notices.Shown += (title, message, _) => notices.Add((title, message));

        await update.CheckForUpdatesCommand.ExecuteAsync(null);
        Assert.Equal("1.1.0", update.LatestVersion);
        Assert.Equal(("Update available", "Version 1.1.0 is available."), notices[^1]);
        Assert.NotEqual("Never", update.LastCheckText);
        Assert.True(update.CanIgnoreCurrentVersion);

        // Ignoring 1.1.0 makes the next check on the same channel report nothing newer.
        update.IgnoreCurrentVersionCommand.Execute(null);
        Assert.False(update.CanIgnoreCurrentVersion);
        await update.CheckForUpdatesCommand.ExecuteAsync(null);
        Assert.Equal("Up to date", notices[^1].Title);

        // On the pre-release channel 1.3.0-beta.2 is newer, and the ignored version and the
        // channel are both persisted.
        update.SelectedChannel = update.ChannelOptions.Single(o => o.Value == "prerelease");
        await update.CheckForUpdatesCommand.ExecuteAsync(null);
        Assert.Equal("Version 1.3.0-beta.2 is available.", notices[^1].Message);
        Assert.Equal(("1.1.0", "prerelease"), (Preferences.Load().IgnoredVersion, Preferences.Load().UpdateChannel));

        server.Stop();
        // With the listener stopped the check fails; the notice, a cleared IsChecking flag and a
        // log entry are expected.
        await update.CheckForUpdatesCommand.ExecuteAsync(null);
        Assert.Equal("Update check failed", notices[^1].Title);
        Assert.False(update.IsChecking);
        Assert.Contains("Update check failed", File.ReadAllText(AppLogger.LogPath));
    }

    /// <summary>
    /// Cases: a leading "v" is ignored and a missing part counts as zero (v1.0.0 equals 1.0). Parts
    /// compare as numbers (10 beats 9). A pre-release comes before its release, and pre-release
    /// suffixes compare in order (beta.2 beats beta.1).
    /// </summary>
    [Theory]
    [InlineData("1.1.0", "1.0.0", 1)]
    [InlineData("v1.0.0", "1.0", 0)]
    [InlineData("1.10.0", "1.9.9", 1)]
    [InlineData("1.2.0-beta.1", "1.2.0", -1)]
    [InlineData("1.2.0-beta.2", "1.2.0-beta.1", 1)]
    public void Versions_compare_by_number_and_a_pre_release_before_its_release(string a, string b, int sign) =>
        Assert.Equal(sign, Math.Sign(UpdateSection.CompareVersions(a, b)));

    [Fact]
    public void Pre_releases_count_only_on_the_pre_release_channel_and_only_newer_releases_count()
    {
        var feed = JsonNode.Parse(Feed)!.AsArray();
        Assert.Equal("1.1.0", UpdateSection.NewestRelease(feed, includePrerelease: false, "1.0.0"));
        Assert.Equal("1.3.0-beta.2", UpdateSection.NewestRelease(feed, includePrerelease: true, "1.0.0"));
        Assert.Null(UpdateSection.NewestRelease(feed, includePrerelease: false, "1.1.0"));
        // Against current 1.3.0 the beta is older, since a pre-release precedes its release, so
        // nothing is returned.
        Assert.Null(UpdateSection.NewestRelease(feed, includePrerelease: true, "1.3.0"));
    }
}
