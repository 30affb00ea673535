/*
 * Keeps a live list of the core's connections. A one-second DispatcherTimer, running only while
 * IsActive is set and the list is not paused, calls PollAsync. PollAsync fetches a snapshot
 * through CallAsync and hands it to Update. Update derives total speeds from the change in the
 * cumulative byte counts since the previous poll, creates or refreshes one ConnectionRowViewModel
 * per id in _rows, drops ids absent from the snapshot, and recounts the totals. ApplyFilter then
 * derives FilteredConnections from _rows by the direct/proxy filter and the search text, newest
 * first. The detail dialog follows one id and is refreshed on every Update while it is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Stelliberty.Application.Core;
using Stelliberty.Application.Diagnostics;

namespace Stelliberty.Presentation.ViewModels;

/// <summary>
/// The Connections page (and the Home tiles): polls the core's connections about once a second
/// while active and not paused, keeps one row per connection id, and filters them.
/// </summary>
public sealed partial class ConnectionViewModel : ViewModelBase
{
    /// <summary>
    /// When this is null, CallAsync returns without calling anything, so polls and close commands
    /// do nothing.
    /// </summary>
    private readonly ClashClient? _client;
    /// <summary>
    /// Rows are keyed by connection id, so a row survives between polls and keeps its last byte
    /// counts for its own speed.
    /// </summary>
    private readonly Dictionary<string, ConnectionRowViewModel> _rows = new();
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// Both are null until the first snapshot, so the first total speed reads 0.
    /// </summary>
    private long? _lastUpload, _lastDownload;
    /// <summary>
    /// The default value means no poll has happened yet; Update then uses a one-second interval.
    /// </summary>
    private DateTime _lastPoll;
    private string _filter = "all";
    /// <summary>
    /// Holds the id shown in the detail dialog, or null while the dialog is closed.
    /// </summary>
    private string? _detailId;
    /// <summary>
    /// Holds the last failure message, so a repeated identical failure is logged only once.
    /// </summary>
    private string? _lastError;

    public ConnectionViewModel(ClashClient? client)
    {
        _client = client;
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _timer.Tick += async (_, _) => await PollAsync();
    }

    public ObservableCollection<ConnectionRowViewModel> FilteredConnections { get; } = new();
    public ObservableCollection<ConnectionDetailGroupViewModel> DetailGroups { get; } = new();

    [ObservableProperty] private int _filteredCount;
    [ObservableProperty] private int _directCount;
    [ObservableProperty] private int _proxyCount;
    [ObservableProperty] private int _activeCount;
    [ObservableProperty] private string _totalUploadSpeedText = FormatSpeed(0);
    [ObservableProperty] private string _totalDownloadSpeedText = FormatSpeed(0);
    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private bool _isPaused;
    [ObservableProperty] private bool _isDetailDialogOpen;
    [ObservableProperty] private string _detailSummaryChain = "";
    [ObservableProperty] private string _detailSummaryRule = "";
    [ObservableProperty] private string _detailSummaryUpload = "";
    [ObservableProperty] private string _detailSummaryDownload = "";
    [ObservableProperty] private string _detailSummaryDuration = "";
    /// <summary>
    /// Stays infinite, leaving the detail values unconstrained, until RecalculateColumnMaxWidths is
    /// first called.
    /// </summary>
    [ObservableProperty] private double _detailColumnMaxWidth = double.PositiveInfinity;

    public bool IsAllFilterSelected => _filter == "all";
    public bool IsDirectFilterSelected => _filter == "direct";
    public bool IsProxyFilterSelected => _filter == "proxy";
    public bool EmptyStateVisible => FilteredConnections.Count == 0;
    /// <summary>
    /// Tells "no connections at all" apart from "none match the filter or search".
    /// </summary>
    public string EmptyText => L(_rows.Count == 0 ? "Connections.Empty.None" : "Connections.Empty.NoMatch");
    public string PauseToggleTooltip => L(IsPaused ? "Connections.Action.Resume" : "Connections.Action.Pause");

    /// <summary>Starts or stops the polling (the page or Home is shown, or not).</summary>
    public bool IsActive
    {
        // Reports the timer's state, so this reads false while the list is paused even if the page
        // is shown.
        get => _timer.IsEnabled;
        set
        {
            // A paused list keeps the timer off even when activated. Otherwise activation polls at
            // once instead of waiting a full second for the first tick.
            _timer.IsEnabled = value && !IsPaused;
            if (value && !IsPaused)
                _ = PollAsync();
        }
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();

    partial void OnIsPausedChanged(bool value)
    {
        OnPropertyChanged(nameof(PauseToggleTooltip));
        // Pausing stops the timer. Clearing IsPaused directly does not restart it; TogglePause
        // does that through IsActive.
        if (value)
            _timer.Stop();
    }

    [RelayCommand] private void SetAllFilter() => SetFilter("all");
    [RelayCommand] private void SetDirectFilter() => SetFilter("direct");
    [RelayCommand] private void SetProxyFilter() => SetFilter("proxy");

    private void SetFilter(string filter)
    {
        _filter = filter;
        OnPropertyChanged(nameof(IsAllFilterSelected));
        OnPropertyChanged(nameof(IsDirectFilterSelected));
        OnPropertyChanged(nameof(IsProxyFilterSelected));
        ApplyFilter();
    }

    [RelayCommand] private Task Refresh() => PollAsync();

    [RelayCommand]
    private void TogglePause()
    {
        IsPaused = !IsPaused;
        // Resuming goes through IsActive, which restarts the timer and polls immediately.
        if (!IsPaused)
            IsActive = true;
    }

    [RelayCommand]
    private async Task CloseAll()
    {
        // Polling straight after the close removes the closed rows at once instead of waiting for
        // the next tick.
        await CallAsync(() => _client!.CloseAllConnectionsAsync());
        await PollAsync();
    }

    [RelayCommand]
    private async Task CloseConnection(string? id)
    {
        // A null id from the binding is ignored.
        if (id == null)
            return;
        await CallAsync(() => _client!.CloseConnectionAsync(id));
        await PollAsync();
    }

    [RelayCommand]
    private void ShowDetail(string? id)
    {
        // Ignores an id whose connection has already disappeared since the card was drawn.
        if (id == null || !_rows.ContainsKey(id))
            return;
        _detailId = id;
        UpdateDetail();
        IsDetailDialogOpen = true;
    }

    [RelayCommand]
    private void CloseDetailDialog()
    {
        IsDetailDialogOpen = false;
        _detailId = null;
    }

    /// <summary>Keeps the detail values within the page: the width less the dialog's label column and margins.</summary>
    public void RecalculateColumnMaxWidths(double width) => DetailColumnMaxWidth = Math.Max(0, Math.Min(width, 520) - 104 - 12 - 48);

    private async Task CallAsync(Func<Task> call)
    {
        // Without a client there is nothing to call.
        if (_client == null)
            return;
        try
        {
            await call();
            // A success clears the remembered error, so the same failure is logged again if it
            // comes back later.
            _lastError = null;
        }
        catch (Exception ex)
        {
            // A core that is down fails every poll; the log says so once.
            if (ex.Message != _lastError)
                AppLogger.Warning("Core call failed: " + ex.Message);
            _lastError = ex.Message;
        }
    }

    /// <summary>Reads the core's connections once and updates the rows, totals and speeds.</summary>
    public async Task PollAsync()
    {
        // The snapshot stays null after a failure or without a client, so Update is skipped and
        // the previous rows and speeds remain.
        JsonNode? snapshot = null;
        await CallAsync(async () => snapshot = await _client!.GetConnectionsAsync());
        if (snapshot != null)
            Update(snapshot, DateTime.UtcNow);
    }

    public void Update(JsonNode snapshot, DateTime now)
    {
        // Seconds since the previous poll: 1 on the first call, otherwise at least 0.001 so two
        // polls with the same timestamp cannot divide by zero.
        var seconds = _lastPoll == default ? 1 : Math.Max(0.001, (now - _lastPoll).TotalSeconds);
        _lastPoll = now;
        var upload = snapshot["uploadTotal"]?.GetValue<long>() ?? 0;
        var download = snapshot["downloadTotal"]?.GetValue<long>() ?? 0;
        // Speed is the growth of the cumulative total over the interval. Example: 10,000 then
        // 30,480 bytes two seconds apart gives 20,480 / 2 = 10,240 B/s, shown as "10.0 KB/s". A
        // falling total is clamped to 0.
        TotalUploadSpeedText = FormatSpeed(_lastUpload is { } u ? Math.Max(0, upload - u) / seconds : 0);
        TotalDownloadSpeedText = FormatSpeed(_lastDownload is { } d ? Math.Max(0, download - d) / seconds : 0);
        _lastUpload = upload;
        _lastDownload = download;

        // Collects the ids present in this snapshot; rows whose id is missing are removed after
        // the loop.
        var seen = new HashSet<string>();
        foreach (var item in snapshot["connections"]?.AsArray() ?? new JsonArray())
        {
            var id = item?["id"]?.GetValue<string>();
            // Entries without an id are skipped and never get a row.
            if (id == null)
                continue;
            seen.Add(id);
            if (!_rows.TryGetValue(id, out var row))
                _rows[id] = row = new ConnectionRowViewModel(id);
            row.Update(item!, seconds, now);
        }
        // ToList copies the stale keys first, because removing from a Dictionary while enumerating
        // its keys throws.
        foreach (var gone in _rows.Keys.Where(id => !seen.Contains(id)).ToList())
            _rows.Remove(gone);

        ActiveCount = _rows.Count;
        DirectCount = _rows.Values.Count(r => r.IsDirect);
        // Every row that is not direct counts as proxy.
        ProxyCount = _rows.Count - DirectCount;
        ApplyFilter();
        // Keeps an open detail dialog current; if its connection is gone, UpdateDetail leaves the
        // last values showing.
        if (_detailId != null)
            UpdateDetail();
    }

    private void ApplyFilter()
    {
        // "all" passes every row. Otherwise a row passes when IsDirect equals (_filter ==
        // "direct"), so "proxy" keeps the non-direct rows. Rows are ordered newest start first.
        var visible = _rows.Values
            .Where(r => _filter == "all" || r.IsDirect == (_filter == "direct"))
            .Where(r => r.Matches(SearchText))
            .OrderByDescending(r => r.Start)
            .ToList();
        // The collection is rebuilt only when membership or order changes, so the bound list is
        // not reset every second; changes within a row arrive through that row's own property
        // notifications.
        if (!visible.SequenceEqual(FilteredConnections))
        {
            FilteredConnections.Clear();
            foreach (var row in visible)
                FilteredConnections.Add(row);
        }
        FilteredCount = visible.Count;
        OnPropertyChanged(nameof(EmptyStateVisible));
        OnPropertyChanged(nameof(EmptyText));
    }

    private void UpdateDetail()
    {
        if (_detailId == null || !_rows.TryGetValue(_detailId, out var row))
            return;
        DetailSummaryChain = row.ChainText;
        DetailSummaryRule = row.RuleText;
        DetailSummaryUpload = row.UploadText;
        DetailSummaryDownload = row.DownloadText;
        DetailSummaryDuration = row.DurationText;
        // The groups are rebuilt from scratch on each update, because DetailGroups creates new
        // objects every time.
        DetailGroups.Clear();
        foreach (var group in row.DetailGroups())
            DetailGroups.Add(group);
    }

    /// <summary>
    /// Uses 1024-based steps: 1023 gives "1023 B", 1536 gives "1.5 KB", and anything from 1 GiB up
    /// shows two decimals. The decimal separator follows the current culture.
    /// </summary>
    public static string FormatBytes(double bytes) => bytes switch
    {
        < 1024 => $"{bytes:0} B",
        < 1024 * 1024 => $"{bytes / 1024:0.0} KB",
        < 1024 * 1024 * 1024 => $"{bytes / 1024 / 1024:0.0} MB",
        _ => $"{bytes / 1024 / 1024 / 1024:0.00} GB",
    };

    public static string FormatSpeed(double bytesPerSecond) => FormatBytes(bytesPerSecond) + "/s";
}

/// <summary>One connection card.</summary>
public sealed partial class ConnectionRowViewModel(string id) : ObservableObject
{
    /// <summary>
    /// Keeps the latest raw entry, so Meta, Matches and DetailGroups read the metadata from the
    /// last update.
    /// </summary>
    private JsonNode _data = new JsonObject();
    /// <summary>
    /// The previous cumulative byte counts, used to work out this connection's speed.
    /// </summary>
    private long _upload, _download;

    public string Id { get; } = id;
    public DateTime Start { get; private set; }
    public bool IsDirect { get; private set; }

    [ObservableProperty] private string _hostText = "";
    [ObservableProperty] private string _networkText = "";
    [ObservableProperty] private string _processText = "";
    [ObservableProperty] private string _ruleText = "";
    [ObservableProperty] private string _chainText = "";
    [ObservableProperty] private string _uploadText = "";
    [ObservableProperty] private string _downloadText = "";
    [ObservableProperty] private string _durationText = "";

    public string NetworkTag => NetworkText.ToLowerInvariant();
    public string CardAutomationId => $"Connections.Card.{Id}";
    public string NetworkAutomationId => $"Connections.Card.{Id}.Network";
    public string ChainAutomationId => $"Connections.Card.{Id}.Chain";
    public string DurationAutomationId => $"Connections.Card.{Id}.Duration";
    public string CloseAutomationId => $"Connections.Card.{Id}.Close";

    private string Meta(string key) => _data["metadata"]?[key]?.ToString() ?? "";

    public void Update(JsonNode data, double seconds, DateTime now)
    {
        _data = data;
        var upload = data["upload"]?.GetValue<long>() ?? 0;
        var download = data["download"]?.GetValue<long>() ?? 0;
        // Start is still default only before the first Update, so a new row shows 0 speed instead
        // of counting all its bytes as one interval's traffic.
        var isNew = Start == default;
        // The start time is parsed and adjusted to UTC. An unparsable value uses this poll's time,
        // so the duration then reads 00:00:00.
        Start = DateTime.TryParse(data["start"]?.ToString(), null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var start) ? start : now;
        // Falls back to the destination IP when the host is empty.
        var host = Meta("host").Length > 0 ? Meta("host") : Meta("destinationIP");
        HostText = $"{host}:{Meta("destinationPort")}";
        NetworkText = Meta("network").ToUpperInvariant();
        OnPropertyChanged(nameof(NetworkTag));
        ProcessText = Meta("process").Length > 0 ? Meta("process") : "-";
        var rule = data["rule"]?.ToString() ?? "";
        var payload = data["rulePayload"]?.ToString() ?? "";
        RuleText = payload.Length > 0 ? $"{rule} ({payload})" : rule;
        var chains = data["chains"]?.AsArray().Select(c => c?.ToString() ?? "").ToList() ?? new List<string>();
        // After reversing, the joined text runs in reverse of the core's order, and chains[^1]
        // below is the first entry the core sent.
        chains.Reverse();
        ChainText = string.Join(" → ", chains);
        // An empty chain counts as direct. Example: ["DIRECT"] is direct, while ["P1", "G1"]
        // becomes "G1 → P1" and is direct only if "P1" is "DIRECT".
        IsDirect = chains.Count == 0 || chains[^1] == "DIRECT";
        var upSpeed = isNew ? 0 : Math.Max(0, upload - _upload) / seconds;
        var downSpeed = isNew ? 0 : Math.Max(0, download - _download) / seconds;
        _upload = upload;
        _download = download;
        UploadText = $"{ConnectionViewModel.FormatBytes(upload)} · {ConnectionViewModel.FormatSpeed(upSpeed)}";
        DownloadText = $"{ConnectionViewModel.FormatBytes(download)} · {ConnectionViewModel.FormatSpeed(downSpeed)}";
        var duration = now - Start;
        // Hours are not wrapped at 24, so 26 h 5 min shows "26:05:00". A start time in the future
        // shows zeros.
        DurationText = duration < TimeSpan.Zero ? "00:00:00" : $"{(int)duration.TotalHours:00}:{duration.Minutes:00}:{duration.Seconds:00}";
    }

    /// <summary>
    /// The search is trimmed and case-insensitive, and a blank search matches everything. The
    /// destination IP is searched even when the host name is what is shown.
    /// </summary>
    public bool Matches(string search) =>
        string.IsNullOrWhiteSpace(search)
        || new[] { HostText, Meta("destinationIP"), ProcessText, RuleText, ChainText }
            .Any(text => text.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase));

    public IEnumerable<ConnectionDetailGroupViewModel> DetailGroups()
    {
        // A local helper reads the localizer directly, because this row derives from
        // ObservableObject and has no L of its own.
        string L(string key) => Desktop.Localization.Localizer.Instance[key];
        // An iterator: each enumeration builds new groups with freshly localized labels.
        yield return new ConnectionDetailGroupViewModel(L("Connections.Detail.Group.Connection"), new[]
        {
            new ConnectionDetailRowViewModel(L("Connections.Detail.Id"), Id, "mono"),
            new ConnectionDetailRowViewModel(L("Connections.Detail.Network"), $"{NetworkText} / {Meta("type")}", ""),
            new ConnectionDetailRowViewModel(L("Connections.Detail.Host"), HostText, "accent"),
            new ConnectionDetailRowViewModel(L("Connections.Detail.Start"), Start.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"), "muted"),
        });
        yield return new ConnectionDetailGroupViewModel(L("Connections.Detail.Group.Endpoints"), new[]
        {
            new ConnectionDetailRowViewModel(L("Connections.Detail.Source"), $"{Meta("sourceIP")}:{Meta("sourcePort")}", "mono"),
            new ConnectionDetailRowViewModel(L("Connections.Detail.Destination"), $"{Meta("destinationIP")}:{Meta("destinationPort")}", "mono"),
        });
        yield return new ConnectionDetailGroupViewModel(L("Connections.Detail.Group.Process"), new[]
        {
            new ConnectionDetailRowViewModel(L("Connections.Card.Process"), ProcessText, ""),
            new ConnectionDetailRowViewModel(L("Connections.Detail.ProcessPath"), Meta("processPath").Length > 0 ? Meta("processPath") : "-", "mono"),
        });
    }
}

/// <summary>
/// The title and rows of one section of the detail dialog; ConnectionRowViewModel.DetailGroups
/// builds a new set on every refresh.
/// </summary>
public sealed class ConnectionDetailGroupViewModel(string title, IReadOnlyList<ConnectionDetailRowViewModel> rows)
{
    public string Title { get; } = title;
    public IReadOnlyList<ConnectionDetailRowViewModel> Rows { get; } = rows;
}

/// <summary>
/// One label and value pair. Tag is one of "mono", "accent", "muted" or empty, as set in
/// DetailGroups.
/// </summary>
public sealed class ConnectionDetailRowViewModel(string label, string value, string tag)
{
    public string Label { get; } = label;
    public string Value { get; } = value;
    public string Tag { get; } = tag;
}
