/*
 * Collects the core's log lines for display. StartStream runs a background loop over the log
 * stream and posts each line to the UI thread. There Add appends it to a linked list capped at
 * MaxLines, bumps the counters and, unless paused, calls Refresh, which rebuilds DisplayedLogs
 * newest first by level filter and keyword. Pausing freezes only the display; lines are still
 * collected and counted, and resuming refreshes. Stream errors are logged and the loop reconnects
 * after two seconds until it is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Stelliberty.Application.Core;
using Stelliberty.Application.Diagnostics;

namespace Stelliberty.Presentation.ViewModels;

/// <summary>The Core log page: the core's log stream, newest lines kept, filtered by level and search.</summary>
public sealed partial class CoreLogsViewModel : ViewModelBase
{
    /// <summary>
    /// The 1001st line drops the oldest one.
    /// </summary>
    public const int MaxLines = 1000;

    private readonly ClashClient? _client;
    /// <summary>
    /// A linked list makes dropping the oldest line at the front cheap.
    /// </summary>
    private readonly LinkedList<CoreLogRowViewModel> _lines = new();
    private CancellationTokenSource? _stream;
    private string _filter = "all";
    /// <summary>
    /// Increases for every line and is never reset, so row automation ids stay unique across clears
    /// and dropped lines.
    /// </summary>
    private int _sequence;

    public CoreLogsViewModel(ClashClient? client) => _client = client;

    public ObservableCollection<CoreLogRowViewModel> DisplayedLogs { get; } = new();

    [ObservableProperty] private int _totalLogCount;
    [ObservableProperty] private int _warningLogCount;
    [ObservableProperty] private int _errorLogCount;
    [ObservableProperty] private string _searchKeyword = "";
    [ObservableProperty] private bool _isLogPaused;

    public int FilteredLogCount => DisplayedLogs.Count;
    public bool HasFilteredLogs => DisplayedLogs.Count > 0;
    public bool FilterAll => _filter == "all";
    public bool FilterDebug => _filter == "debug";
    public bool FilterInfo => _filter == "info";
    public bool FilterWarning => _filter == "warning";
    public bool FilterError => _filter == "error";
    public string PauseButtonTooltip => L(IsLogPaused ? "CoreLogs.Action.Resume" : "CoreLogs.Action.Pause");
    /// <summary>
    /// Tells "nothing received" apart from "nothing matches the filter or keyword".
    /// </summary>
    public string EmptyStateMessage => L(_lines.Count == 0 ? "CoreLogs.Empty.None" : "CoreLogs.Empty.NoMatch");

    partial void OnSearchKeywordChanged(string value) => Refresh();

    partial void OnIsLogPausedChanged(bool value)
    {
        OnPropertyChanged(nameof(PauseButtonTooltip));
        if (!value)
            Refresh();
    }

    [RelayCommand] private void SetFilterAll() => SetFilter("all");
    [RelayCommand] private void SetFilterDebug() => SetFilter("debug");
    [RelayCommand] private void SetFilterInfo() => SetFilter("info");
    [RelayCommand] private void SetFilterWarning() => SetFilter("warning");
    [RelayCommand] private void SetFilterError() => SetFilter("error");

    private void SetFilter(string filter)
    {
        _filter = filter;
        foreach (var name in new[] { nameof(FilterAll), nameof(FilterDebug), nameof(FilterInfo), nameof(FilterWarning), nameof(FilterError) })
            OnPropertyChanged(name);
        Refresh();
    }

    [RelayCommand] private void TogglePause() => IsLogPaused = !IsLogPaused;

    [RelayCommand]
    private Task AsyncClearLogs()
    {
        _lines.Clear();
        // The counters reset with the list; _sequence does not, so later ids do not repeat.
        TotalLogCount = WarningLogCount = ErrorLogCount = 0;
        Refresh();
        return Task.CompletedTask;
    }

    /// <summary>(Re)opens the core's log stream at the given level.</summary>
    public void StartStream(string level)
    {
        // The previous stream is cancelled first, so only one loop feeds Add; with no client, a
        // call just stops the old stream.
        _stream?.Cancel();
        if (_client == null)
            return;
        // The loop captures its own source, so a later StartStream ends this loop without touching
        // the new one.
        var cancel = _stream = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (!cancel.IsCancellationRequested)
            {
                try
                {
                    await foreach (var line in _client.StreamLogsAsync(level, cancel.Token))
                    {
                        var type = line["type"]?.ToString() ?? "info";
                        var payload = line["payload"]?.ToString() ?? "";
                        // Add changes bound collections and properties, so it runs on the UI
                        // thread rather than on this background task.
                        Dispatcher.UIThread.Post(() => Add(type, payload));
                    }
                }
                catch (Exception ex) when (!cancel.IsCancellationRequested)
                {
                    AppLogger.Warning("Core log stream: " + ex.Message);
                }
                // Also waits after the stream ends normally. The delay is not cut short by
                // cancellation; the loop condition is checked after it.
                await Task.Delay(2000, CancellationToken.None);
            }
        });
    }

    public void Add(string level, string payload)
    {
        var row = new CoreLogRowViewModel(++_sequence, level, payload);
        _lines.AddLast(row);
        if (_lines.Count > MaxLines)
            _lines.RemoveFirst();
        // The totals count every line since the last clear, so TotalLogCount can exceed MaxLines
        // while the list holds only 1000.
        TotalLogCount++;
        if (row.Level == "warning")
            WarningLogCount++;
        if (row.Level == "error")
            ErrorLogCount++;
        if (!IsLogPaused)
            Refresh();
    }

    private void Refresh()
    {
        var keyword = SearchKeyword.Trim();
        // Reverse puts the newest line first. The level compares against the normalized Level, so
        // "warn" lines appear under the warning filter.
        var visible = _lines.Reverse().Where(r => (_filter == "all" || r.Level == _filter) && r.Matches(keyword)).ToList();
        // The displayed list is fully rebuilt on every unpaused line and every filter change.
        DisplayedLogs.Clear();
        foreach (var row in visible)
            DisplayedLogs.Add(row);
        OnPropertyChanged(nameof(FilteredLogCount));
        OnPropertyChanged(nameof(HasFilteredLogs));
        OnPropertyChanged(nameof(EmptyStateMessage));
    }
}

/// <summary>One log line: its level, the module in its leading brackets, and the message.</summary>
public sealed class CoreLogRowViewModel
{
    public CoreLogRowViewModel(int sequence, string level, string payload)
    {
        // Lower-cases the level and maps "warn" to "warning", so such lines meet the warning
        // filter and counter.
        Level = level.ToLowerInvariant() switch { "warn" => "warning", var l => l };
        var text = payload.Trim();
        // Takes the first ']' found and needs at least one character before it. "[DNS] resolved"
        // gives Module "DNS" and Message "resolved"; "[]x" has end 1, so it falls back to "core".
        if (text.StartsWith('[') && text.IndexOf(']') is > 1 and var end)
        {
            Module = text[1..end];
            Message = text[(end + 1)..].Trim();
        }
        else
        {
            Module = "core";
            Message = text;
        }
        AutomationId = $"CoreLogs.Row.{sequence}";
    }

    public string Level { get; }
    public string Module { get; }
    public string Message { get; }
    /// <summary>
    /// The value is "log-level-" plus the level, for example "log-level-error".
    /// </summary>
    public string AccentColorHex => "log-level-" + Level;
    public string AutomationId { get; }
    public string LevelBadgeAutomationId => AutomationId + ".Level";
    public string ModuleAutomationId => AutomationId + ".Module";
    public string MessageAutomationId => AutomationId + ".Message";

    /// <summary>
    /// Expects a trimmed keyword, as Refresh passes it; an empty keyword matches every row.
    /// </summary>
    public bool Matches(string keyword) =>
        keyword.Length == 0 || Module.Contains(keyword, StringComparison.OrdinalIgnoreCase)
        || Message.Contains(keyword, StringComparison.OrdinalIgnoreCase);
}
