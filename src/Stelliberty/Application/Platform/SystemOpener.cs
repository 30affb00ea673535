using System;
using System.Diagnostics;
using Stelliberty.Application.Diagnostics;

namespace Stelliberty.Application.Platform;

/// <summary>Hands a file, folder or address to the system's opener (xdg-open on Linux).</summary>
public static class SystemOpener
{
    public static void Open(string target)
    {
        try
        {
            Process.Start(new ProcessStartInfo { FileName = target, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            AppLogger.Warning($"Could not open '{target}': {ex.Message}");
        }
    }
}
