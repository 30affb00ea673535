/*
 * Adds the App behaviour and Data pages to the settings view-model, each built on first access and
 * then reused. The App behaviour page lists integration items. Its single item reads and writes
 * the autostart entry through LaunchAtLogin and turns write failures into warning text instead of
 * throwing. The Data page shows the data folder path and opens it with the system opener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Stelliberty.Application.Diagnostics;
using Stelliberty.Application.Platform;
using Stelliberty.Application.Settings;

namespace Stelliberty.Presentation.ViewModels;

public sealed partial class SettingsViewModel
{
    /// <summary>
    /// The ??= creates each section on its first read and stores it in the backing field, so later
    /// reads return the same instance.
    /// </summary>
    public AppBehaviorSection AppBehavior => _appBehavior ??= new AppBehaviorSection(this);
    public DataSection Data => _data ??= new DataSection(this);

    private AppBehaviorSection? _appBehavior;
    private DataSection? _data;
}

/// <summary>The App behaviour page: its integration items (launch at login).</summary>
public sealed class AppBehaviorSection(SettingsViewModel owner) : SettingsSection(owner)
{
    public bool IsVisible => Is("appBehavior");
    public string GroupTitle => L("Settings.AppBehavior.Group");
    public IReadOnlyList<IntegrationItemViewModel> Items { get; } = new[] { new LaunchAtLoginItem() };
}

/// <summary>One item of the integration list: a title, texts and a toggle.</summary>
public abstract partial class IntegrationItemViewModel : ViewModelBase
{
    /// <summary>
    /// The attribute also raises HasWarningText whenever WarningText changes, so the warning row
    /// shows and hides with the text.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasWarningText))] private string _warningText = "";

    public abstract string Title { get; }
    public abstract string Description { get; }
    public abstract string StatusText { get; }
    public abstract bool IsEnabled { get; set; }
    public bool HasDescription => Description.Length > 0;
    public bool HasStatusText => StatusText.Length > 0;
    public bool HasWarningText => WarningText.Length > 0;
}

/// <summary>Launch at login: the toggle writes or removes the autostart entry, and reflects whether it exists.</summary>
public sealed class LaunchAtLoginItem : IntegrationItemViewModel
{
    public override string Title => L("Settings.AppBehavior.LaunchAtLogin");
    public override string Description => L("Settings.AppBehavior.LaunchAtLoginDescription");
    /// <summary>
    /// The localized text is used as a format string that receives LaunchAtLogin.Location.
    /// </summary>
    public override string StatusText => string.Format(L("Settings.AppBehavior.EntryAt"), LaunchAtLogin.Location);

    public override bool IsEnabled
    {
        get => LaunchAtLogin.IsEnabled;
        set
        {
            // A successful write clears any earlier warning. Only IO, access and security
            // exceptions are caught here; others propagate to the caller.
            try
            {
                LaunchAtLogin.Set(value);
                WarningText = "";
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
            {
                WarningText = string.Format(L("Settings.AppBehavior.CannotWrite"), ex.Message);
                AppLogger.Warning("Launch at login: " + ex.Message);
            }
            // Raised on both success and failure, so the toggle re-reads LaunchAtLogin.IsEnabled
            // and shows the real state, for example snapping back after a write that failed.
            OnPropertyChanged();
        }
    }
}

/// <summary>The Data page: the data folder and a button that opens it.</summary>
public sealed partial class DataSection(SettingsViewModel owner) : SettingsSection(owner)
{
    public bool IsVisible => Is("data");
    public string FolderPath => DataFolder.Path;
    public string GroupTitle => L("Settings.Data.Group");
    public string FolderTitle => L("Settings.Data.Folder");
    public string FolderSubtitle => L("Settings.Data.FolderSubtitle");
    public string OpenText => L("Settings.Data.Open");

    [RelayCommand]
    private void OpenFolder() => SystemOpener.Open(DataFolder.Path);
}
