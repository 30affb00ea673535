/*
 * Turns start-at-login on or off for the current user. On Windows, Command is stored as a value
 * under the user's Run key. Elsewhere, a desktop entry file is written to or deleted from the
 * autostart folder under XDG_CONFIG_HOME, or under ~/.config when that variable is unset or empty.
 * IsEnabled checks only that the entry exists, not what command it holds.
 */
using System;
using System.IO;
using System.Runtime.Versioning;

namespace Stelliberty.Application.Platform;

/// <summary>
/// Starting the program at login: on Linux an XDG autostart entry
/// ($XDG_CONFIG_HOME/autostart/stelliberty.desktop), on Windows the current user's Run value.
/// </summary>
public static class LaunchAtLogin
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string Name = "Stelliberty";

    /// <summary>Where the entry is kept.</summary>
    public static string Location => OperatingSystem.IsWindows()
        ? @"HKEY_CURRENT_USER\" + RunKey + @"\" + Name
        : Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } config
            ? config
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config"), "autostart", "stelliberty.desktop");

    /// <summary>The command that starts this program.</summary>
    public static string Command
    {
        get
        {
            var process = Environment.ProcessPath ?? "stelliberty";
            var entry = typeof(LaunchAtLogin).Assembly.Location;
            // When running under the dotnet host, the command must name both the host and the
            // entry assembly; otherwise the executable alone suffices. Each path is quoted so
            // spaces survive.
            return Path.GetFileNameWithoutExtension(process) == "dotnet" ? $"\"{process}\" \"{entry}\"" : $"\"{process}\"";
        }
    }

    public static bool IsEnabled => OperatingSystem.IsWindows() ? WindowsValue() != null : File.Exists(Location);

    /// <summary>Writes or removes the entry.</summary>
    public static void Set(bool enabled)
    {
        if (OperatingSystem.IsWindows())
        {
            SetWindowsValue(enabled);
            return;
        }
        if (!enabled)
        {
            File.Delete(Location);
            return;
        }
        // The autostart folder may not exist yet, so it is created before the entry is written.
        Directory.CreateDirectory(Path.GetDirectoryName(Location)!);
        // Writes the entry with Exec set to Command; writing again replaces the previous file.
        File.WriteAllText(Location, $"[Desktop Entry]\nType=Application\nName={Name}\nExec={Command}\nX-GNOME-Autostart-enabled=true\n");
    }

    [SupportedOSPlatform("windows")]
    private static object? WindowsValue()
    {
        using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RunKey);
        return key?.GetValue(Name);
    }

    [SupportedOSPlatform("windows")]
    private static void SetWindowsValue(bool enabled)
    {
        // CreateSubKey opens the Run key or creates it. DeleteValue with throwOnMissingValue false
        // makes disabling an absent entry a no-op.
        using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RunKey);
        if (enabled)
            key.SetValue(Name, Command);
        else
            key.DeleteValue(Name, throwOnMissingValue: false);
    }
}
