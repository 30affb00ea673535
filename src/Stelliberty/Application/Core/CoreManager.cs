using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Stelliberty.Application.Diagnostics;
using Stelliberty.Application.Settings;

namespace Stelliberty.Application.Core;

/// <summary>
/// Owns the core process: writes its config, starts it as "core -d folder -f config.yaml", stops
/// it on exit, and reloads it after a preference change that the config holds.
/// </summary>
public sealed class CoreManager(Preferences preferences)
{
    private Process? _process;

    public Preferences Preferences { get; } = preferences;

    public ClashClient Client { get; } = new(CoreConfig.SocketPath, () => preferences.ExternalControllerSecret);

    /// <summary>Raised after the core was reloaded with a rewritten config.</summary>
    public event Action? Reloaded;

    /// <summary>Starts the core; returns an error text when it could not be started.</summary>
    public async Task<string?> StartAsync()
    {
        CoreConfig.Write(Preferences);
        if (string.IsNullOrWhiteSpace(Preferences.CorePath) || !File.Exists(Preferences.CorePath))
            return Fail($"Core not found: '{Preferences.CorePath}'");
        try
        {
            File.Delete(CoreConfig.SocketPath);
            _process = Process.Start(new ProcessStartInfo(Preferences.CorePath)
            {
                ArgumentList = { "-d", DataFolder.Path, "-f", CoreConfig.ConfigPath },
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _process!.OutputDataReceived += (_, _) => { };
            _process.ErrorDataReceived += (_, _) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            for (var i = 0; i < 50 && !File.Exists(CoreConfig.SocketPath); i++)
            {
                if (_process.HasExited)
                    return Fail($"Core exited with code {_process.ExitCode}");
                await Task.Delay(100);
            }
            AppLogger.Info($"Core started: {Preferences.CorePath} (pid {_process.Id})");
            return null;
        }
        catch (Exception ex)
        {
            return Fail("Core failed to start: " + ex.Message);
        }
    }

    private static string Fail(string message)
    {
        AppLogger.Error(message);
        return message;
    }

    /// <summary>Saves the preferences, rewrites config.yaml and reloads the core.</summary>
    public async Task ApplyAsync()
    {
        Preferences.Save();
        CoreConfig.Write(Preferences);
        if (_process is not { HasExited: false })
            return;
        try
        {
            await Client.ReloadAsync(CoreConfig.ConfigPath);
            Reloaded?.Invoke();
        }
        catch (Exception ex)
        {
            AppLogger.Warning("Core reload failed: " + ex.Message);
        }
    }

    public void Stop()
    {
        if (_process is { HasExited: false })
        {
            _process.Kill(entireProcessTree: true);
            _process.WaitForExit(3000);
            AppLogger.Info("Core stopped");
        }
        _process = null;
    }
}
