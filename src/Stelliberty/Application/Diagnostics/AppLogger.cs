/*
 * Appends timestamped log lines to logs/app.log in the data folder. All writes go through one
 * lock, and each write recreates the folder if needed before appending.
 */
using System;
using System.IO;
using Stelliberty.Application.Settings;

namespace Stelliberty.Application.Diagnostics;

/// <summary>Appends the program's own log lines to logs/app.log in the data folder.</summary>
public static class AppLogger
{
    private static readonly object Gate = new();

    public static string LogPath => System.IO.Path.Combine(DataFolder.Path, "logs", "app.log");

    public static void Info(string message) => Write("INFO", message);

    public static void Warning(string message) => Write("WARN", message);

    public static void Error(string message) => Write("ERROR", message);

    private static void Write(string level, string message)
    {
        lock (Gate)
        {
            try
            {
                // Only IOException is swallowed, so a failed write does not reach callers. Other
                // exceptions, such as UnauthorizedAccessException, still propagate.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(LogPath)!);
                // Each line reads "local time to the second [LEVEL] message", ended by the
                // platform's newline.
                File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
            }
            catch (IOException)
            {
            }
        }
    }
}
