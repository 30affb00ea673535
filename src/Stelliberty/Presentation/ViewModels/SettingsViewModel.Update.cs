/*
 * Combines the About page links with a release-feed update checker. AboutSection routes its check
 * button to the update page and opens the app log. UpdateSection owns a DispatcherTimer whose tick
 * runs CheckForUpdates. Schedule restarts the timer after any change to auto-check, the interval
 * or the last check time. CheckForUpdates stops the timer, fetches the feed as a JSON array and
 * picks the newest applicable release with NewestRelease and CompareVersions, then records the
 * check time and calls Schedule again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Stelliberty.Application.Diagnostics;
using Stelliberty.Application.Platform;

namespace Stelliberty.Presentation.ViewModels;

public sealed partial class AboutSection : SettingsSection
{
    public AboutSection(SettingsViewModel owner) : base(owner)
    {
        // This command only opens the "update" page; the check itself runs there.
        CheckUpdateCommand = new RelayCommand(() => owner.Open("update"));
        OpenAppLogCommand = new RelayCommand(() => SystemOpener.Open(AppLogger.LogPath));
    }

    public bool IsActive => Is("about");
    public IRelayCommand CheckUpdateCommand { get; }
    public IRelayCommand OpenAppLogCommand { get; }
    public string VersionText => "v" + Owner.AppInfo.Version;
    public string UpdateTitle => L("Settings.Page.update");
    public string UpdateSubtitle => L("Settings.About.UpdateSubtitle");
    public string AppLogTitle => L("Settings.About.AppLog");
    public string AppLogSubtitle => L("Settings.About.AppLogSubtitle");
}

/// <summary>Checks the release feed (preference updateFeedUrl) for a newer release of the chosen channel.</summary>
public sealed partial class UpdateSection : SettingsSection
{
    /// <summary>
    /// One client is shared by every section instance. A request longer than 15 seconds ends in
    /// TaskCanceledException, which CheckForUpdates catches.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    private readonly DispatcherTimer _timer = new();

    [ObservableProperty] private bool _isChecking;
    [ObservableProperty] private string? _latestVersion;

    public UpdateSection(SettingsViewModel owner) : base(owner)
    {
        // Each tick starts a check. The check stops the timer at once and Schedule restarts it
        // afterwards, so ticks do not pile up while a check runs.
        _timer.Tick += async (_, _) => await CheckForUpdates();
    }

    public IReadOnlyList<ISelectionOption> ChannelOptions { get; } = SelectionOption.List("Settings.Update.Channel.", "stable", "prerelease");
    public IReadOnlyList<ISelectionOption> IntervalOptions { get; } = SelectionOption.List("Settings.Update.Interval.", "1h", "6h", "1d", "7d");

    public ISelectionOption? SelectedChannel
    {
        get => ChannelOptions.FirstOrDefault(o => o.Value == P.UpdateChannel);
        set { if (value != null) { P.UpdateChannel = value.Value; Saved(); } }
    }

    public ISelectionOption? SelectedInterval
    {
        get => IntervalOptions.FirstOrDefault(o => o.Value == P.UpdateInterval);
        set { if (value != null) { P.UpdateInterval = value.Value; Saved(); Schedule(); } }
    }

    public bool AutoCheckEnabled { get => P.AutoCheckUpdates; set { P.AutoCheckUpdates = value; Saved(); Schedule(); } }

    /// <summary>
    /// True only when a newer release was found and it is not the version already ignored.
    /// </summary>
    public bool CanIgnoreCurrentVersion => LatestVersion != null && LatestVersion != P.IgnoredVersion;
    /// <summary>
    /// The stored time is converted with ToLocalTime for display. With no check recorded, the
    /// localized "never" text is shown.
    /// </summary>
    public string LastCheckText => P.LastUpdateCheck is { } last ? last.ToLocalTime().ToString("yyyy-MM-dd HH:mm") : L("Settings.Update.Never");
    public string AutoCheckText => L("Settings.Update.AutoCheck");
    public string ChannelText => L("Settings.Update.Channel");
    public string IntervalText => L("Settings.Update.Interval");
    public string CheckForUpdatesText => L("Settings.Update.CheckNow");

    partial void OnLatestVersionChanged(string? value) => OnPropertyChanged(nameof(CanIgnoreCurrentVersion));

    /// <summary>
    /// Any unrecognised value, "1d" included, falls back to one day.
    /// </summary>
    public TimeSpan Interval => P.UpdateInterval switch
    {
        "1h" => TimeSpan.FromHours(1),
        "6h" => TimeSpan.FromHours(6),
        "7d" => TimeSpan.FromDays(7),
        _ => TimeSpan.FromDays(1),
    };

    /// <summary>At start: checks when the interval has passed since the last check, then each interval.</summary>
    public void Schedule()
    {
        // Stopping first means an old interval never fires. The method returns with the timer
        // stopped when auto-check is off or the feed URL is blank.
        _timer.Stop();
        if (!P.AutoCheckUpdates || string.IsNullOrWhiteSpace(P.UpdateFeedUrl))
            return;
        // Example: last check at 10:00 UTC with a 6h interval. At 14:00 the timer is due in 2h. At
        // 17:00 the result is negative, so it fires after 1 s, as it also does when no check is
        // recorded.
        var due = P.LastUpdateCheck is { } last ? last + Interval - DateTime.UtcNow : TimeSpan.Zero;
        _timer.Interval = due > TimeSpan.Zero ? due : TimeSpan.FromSeconds(1);
        _timer.Start();
    }

    [RelayCommand]
    private async Task CheckForUpdates()
    {
        // Guards against a manual check overlapping a timer tick.
        if (IsChecking)
            return;
        IsChecking = true;
        _timer.Stop();
        try
        {
            // A JSON "null" body becomes an empty array. A root that is not an array throws
            // InvalidOperationException, which is caught below.
            var feed = JsonNode.Parse(await Http.GetStringAsync(P.UpdateFeedUrl))?.AsArray() ?? new JsonArray();
            LatestVersion = NewestRelease(feed, P.UpdateChannel == "prerelease", Owner.AppInfo.Version);
            // A release matching the ignored version produces the up-to-date notice instead of the
            // found one.
            if (LatestVersion != null && LatestVersion != P.IgnoredVersion)
                Notices.Show(L("Notice.Update.Found.Title"), string.Format(L("Notice.Update.Found.Message"), LatestVersion), NoticeKind.Information);
            else
                Notices.Show(L("Notice.Update.UpToDate.Title"), string.Format(L("Notice.Update.UpToDate.Message"), Owner.AppInfo.Version), NoticeKind.Success);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException or InvalidOperationException or UriFormatException)
        {
            AppLogger.Warning("Update check failed: " + ex.Message);
            Notices.Show(L("Notice.Update.Failed.Title"), ex.Message, NoticeKind.Error);
        }
        finally
        {
            // Runs even after a failure, so a failing feed is retried one interval later rather
            // than on the next second.
            P.LastUpdateCheck = DateTime.UtcNow;
            P.Save();
            OnPropertyChanged(nameof(LastCheckText));
            IsChecking = false;
            Schedule();
        }
    }

    [RelayCommand]
    private void IgnoreCurrentVersion()
    {
        if (LatestVersion == null)
            return;
        // The name of CanIgnoreCurrentVersion is passed to Saved, since ignoring the found version
        // changes it.
        P.IgnoredVersion = LatestVersion;
        Saved(nameof(CanIgnoreCurrentVersion));
    }

    /// <summary>The newest release newer than the current version; pre-releases count only on that channel.</summary>
    public static string? NewestRelease(JsonArray feed, bool includePrerelease, string currentVersion)
    {
        string? newest = null;
        foreach (var release in feed)
        {
            // A leading 'v' is stripped. Entries without a "version" are skipped, as are
            // pre-releases unless includePrerelease is set.
            var version = release?["version"]?.ToString()?.TrimStart('v');
            if (version == null || (release!["prerelease"]?.GetValue<bool>() == true && !includePrerelease))
                continue;
            // A release must beat both the current version and the best found so far. With current
            // 1.2.0 and a feed of 1.3.0 and 1.2.5, the result is 1.3.0.
            if (CompareVersions(version, currentVersion) > 0 && (newest == null || CompareVersions(version, newest) > 0))
                newest = version;
        }
        return newest;
    }

    /// <summary>Compares dotted numbers; a pre-release suffix (1.2.0-beta.1) sorts before the release itself.</summary>
    public static int CompareVersions(string a, string b)
    {
        static (int[] Numbers, string Suffix) Parse(string v)
        {
            // Splits on the first dash. Non-numeric parts parse as 0, and missing parts compare as
            // 0, so "1.2" equals "1.2.0".
            var dash = v.IndexOf('-');
            var core = dash < 0 ? v : v[..dash];
            return (core.Split('.').Select(p => int.TryParse(p, out var n) ? n : 0).ToArray(), dash < 0 ? "" : v[(dash + 1)..]);
        }
        var (x, xs) = Parse(a.TrimStart('v'));
        var (y, ys) = Parse(b.TrimStart('v'));
        for (var i = 0; i < Math.Max(x.Length, y.Length); i++)
        {
            var c = (i < x.Length ? x[i] : 0).CompareTo(i < y.Length ? y[i] : 0);
            if (c != 0)
                return c;
        }
        // If exactly one side has a suffix, that side sorts lower: "1.2.0-beta.1" against "1.2.0"
        // gives 0.CompareTo(6), which is -1. If neither has one, the result is 0.
        if (xs.Length == 0 || ys.Length == 0)
            return ys.Length.CompareTo(xs.Length) * (xs.Length == ys.Length ? 0 : 1);
        // Both sides have suffixes, so they are compared ordinally: "alpha" sorts before "beta".
        return string.Compare(xs, ys, StringComparison.Ordinal);
    }
}
