/*
 * Holds the theme page state and the event that lets the app react to appearance edits. Picking a
 * theme mode, accent or window effect writes the preference, and Applied then saves it, raises a
 * change for every property and fires AppearanceChanged on the owner. A custom accent goes through
 * a draft. EditCustomAccent copies the stored hex into AccentDraft, SaveCustomAccent validates and
 * stores it, and CancelCustomAccent only closes the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Stelliberty.Presentation.ViewModels;

public sealed partial class SettingsViewModel
{
    /// <summary>Raised when the theme, accent or window effect changed; the App applies it.</summary>
    public event Action? AppearanceChanged;

    /// <summary>
    /// The null-conditional invoke makes this a no-op when nothing has subscribed.
    /// </summary>
    internal void RaiseAppearanceChanged() => AppearanceChanged?.Invoke();
}

public sealed partial class ThemeSection : SettingsSection
{
    /// <summary>
    /// The keys double as accent option values and are looked up by AccentHex. "Custom" is not a
    /// key, so that mode falls through to the stored custom hex.
    /// </summary>
    public static readonly Dictionary<string, string> AccentPresets = new()
    {
        ["Blue"] = "#3B82F6", ["Violet"] = "#8B5CF6", ["Green"] = "#10B981", ["Orange"] = "#F59E0B", ["Rose"] = "#F43F5E",
    };

    [ObservableProperty] private bool _isEditingAccent;
    [ObservableProperty] private string _accentDraft = "";
    [ObservableProperty] private string _accentError = "";

    public ThemeSection(SettingsViewModel owner) : base(owner)
    {
        // Built in the constructor from the preset keys with "Custom" appended after them, so the
        // list follows whatever presets the dictionary holds.
        AccentModeOptions = SelectionOption.List("Settings.Theme.Accent.", AccentPresets.Keys.Append("Custom").ToArray());
    }

    public IReadOnlyList<ISelectionOption> ThemeModeOptions { get; } = SelectionOption.List("Settings.Theme.Mode.", "System", "Light", "Dark");
    public IReadOnlyList<ISelectionOption> AccentModeOptions { get; }
    public IReadOnlyList<ISelectionOption> WindowEffectOptions { get; } = SelectionOption.List("Settings.Theme.Effect.", "None", "Mica", "Acrylic");

    public ISelectionOption? SelectedThemeMode
    {
        get => ThemeModeOptions.FirstOrDefault(o => o.Value == P.ThemeMode);
        set { if (value != null) { P.ThemeMode = value.Value; Applied(); } }
    }

    public ISelectionOption? SelectedAccentMode
    {
        get => AccentModeOptions.FirstOrDefault(o => o.Value == P.AccentMode);
        set
        {
            if (value == null)
                return;
            P.AccentMode = value.Value;
            Applied();
            // IsCustomAccent depends on AccentMode, so it is notified along with the selection.
            OnPropertyChanged(nameof(IsCustomAccent));
        }
    }

    public ISelectionOption? SelectedWindowEffect
    {
        get => WindowEffectOptions.FirstOrDefault(o => o.Value == P.WindowEffect);
        set { if (value != null) { P.WindowEffect = value.Value; Applied(); } }
    }

    public bool IsCustomAccent => P.AccentMode == "Custom";
    public string CustomAccentHex => P.CustomAccentHex;
    public bool IsWindowEffectSupported => OperatingSystem.IsWindows();

    /// <summary>The accent colour in use: the preset's, or the custom one.</summary>
    public string AccentHex => AccentPresets.TryGetValue(P.AccentMode, out var hex) ? hex : P.CustomAccentHex;

    public string ThemeModeLabel => L("Settings.Theme.Mode");
    public string AccentLabel => L("Settings.Theme.Accent");
    public string WindowEffectLabel => L("Settings.Theme.Effect");

    /// <summary>
    /// Saves first, then uses an empty property name to tell bindings that every property may have
    /// changed, and only then lets the owner's listeners apply the new look.
    /// </summary>
    private void Applied()
    {
        P.Save();
        OnPropertyChanged(string.Empty);
        Owner.RaiseAppearanceChanged();
    }

    [RelayCommand]
    private void EditCustomAccent()
    {
        AccentDraft = P.CustomAccentHex;
        AccentError = "";
        IsEditingAccent = true;
    }

    [RelayCommand]
    private void SaveCustomAccent()
    {
        // An invalid draft keeps the editor open, shows the error and leaves the stored colour
        // untouched.
        if (!IsHexColor(AccentDraft))
        {
            AccentError = L("Settings.Theme.Accent.Invalid");
            return;
        }
        // Normalised before storing: " #3b82f6 " becomes "#3B82F6".
        P.CustomAccentHex = AccentDraft.Trim().ToUpperInvariant();
        IsEditingAccent = false;
        Applied();
    }

    [RelayCommand]
    private void CancelCustomAccent() => IsEditingAccent = false;

    /// <summary>#RGB, #RRGGBB or #AARRGGBB.</summary>
    public static bool IsHexColor(string? text)
    {
        var hex = text?.Trim() ?? "";
        // Null becomes "" and fails the '#' check. "#abc" passes (length 4), while "#12345" fails
        // (length 6). Color.TryParse must also accept the text.
        return hex.StartsWith('#') && hex.Length is 4 or 7 or 9 && hex.Skip(1).All(Uri.IsHexDigit) && Color.TryParse(hex, out _);
    }

    public string EditTitle => L("Settings.Theme.Accent.EditTitle");
    public string SaveText => L("Common.Save");
    public string CancelText => L("Common.Cancel");
}
