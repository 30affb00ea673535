using System;
using System.IO;

namespace Stelliberty.Application.Settings;

/// <summary>
/// The program's data folder: ApplicationData/Stelliberty (on Linux $XDG_CONFIG_HOME or ~/.config).
/// </summary>
public static class DataFolder
{
    private static string? _path;

    public static string Path
    {
        get => _path ??= System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Stelliberty");
        set => _path = value;
    }

    public static string File(string name)
    {
        Directory.CreateDirectory(Path);
        return System.IO.Path.Combine(Path, name);
    }
}
