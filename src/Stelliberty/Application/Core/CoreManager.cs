using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Stelliberty.Application.Diagnostics;
using Stelliberty.Application.Settings;

namespace Stelliberty.Application.Core;

/// <summary>
/// Owns the core process: writes its config, starts it as "core -d folder -f config.yaml", stops
/// it on exit, and reloads it after a preference change that the config holds. Calls carry the
/// secret the core was started or last reloaded with; reloads run one at a time.
/// </summary>
public sealed class CoreManager
{
    private readonly SemaphoreSlim _reloading = new(1, 1);
    private Process? _process;
    private string _secret = "";

    public CoreManager(Preferences preferences)
    {
        Preferences = preferences;
        Client = new(CoreConfig.SocketPath, () => _secret);
    }

    public Preferences Preferences { get; }

    public ClashClient Client { get; }

    /// <summary>Raised after the core was reloaded with a rewritten config.</summary>
    public event Action? Reloaded;

    /// <summary>Starts the core; returns an error text when it could not be started.</summary>
    public async Task<string?> StartAsync()
    {
        _secret = CoreConfig.Write(Preferences);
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

    /// <summary>
    /// Saves the preferences, rewrites config.yaml and reloads the core, after any reload under
    /// way; the config's secret is taken up once the core has accepted it.
    /// </summary>
    public async Task ApplyAsync()
    {
        await _reloading.WaitAsync();
        try
        {
            Preferences.Save();
            var secret = CoreConfig.Write(Preferences);
            if (_process is not { HasExited: false })
                return;
            await Client.ReloadAsync(CoreConfig.ConfigPath);
            _secret = secret;
            Reloaded?.Invoke();
        }
        catch (Exception ex)
        {
            AppLogger.Warning("Core reload failed: " + ex.Message);
        }
        finally
        {
            _reloading.Release();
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
