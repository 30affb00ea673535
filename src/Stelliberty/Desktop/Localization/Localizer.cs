using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;

namespace Stelliberty.Desktop.Localization;

/// <summary>
/// The string tables shipped with the program (English and Simplified Chinese). Each key has one
/// entry object whose Value follows the current language, so every bound text switches at once.
/// </summary>
public sealed class Localizer
{
    public static readonly string[] Languages = { "en", "zh-CN" };

    public static Localizer Instance { get; } = new();

    private readonly Dictionary<string, Dictionary<string, string>> _tables = new();
    private readonly Dictionary<string, Entry> _entries = new();

    private Localizer()
    {
        foreach (var language in Languages)
        {
            using var stream = typeof(Localizer).Assembly.GetManifestResourceStream($"Strings.{language}.json")!;
            _tables[language] = JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
        }
    }

    public string Language { get; private set; } = "en";

    public event Action? LanguageChanged;

    public string this[string key] =>
        _tables[Language].TryGetValue(key, out var text) || _tables["en"].TryGetValue(key, out text) ? text : key;

    public Entry GetEntry(string key)
    {
        if (!_entries.TryGetValue(key, out var entry))
            _entries[key] = entry = new Entry(this, key);
        return entry;
    }

    public void SetLanguage(string language)
    {
        if (!_tables.ContainsKey(language) || language == Language)
            return;
        Language = language;
        foreach (var entry in _entries.Values)
            entry.Refresh();
        LanguageChanged?.Invoke();
    }

    public sealed class Entry(Localizer owner, string key) : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public string Value => owner[key];

        internal void Refresh() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
    }
}
