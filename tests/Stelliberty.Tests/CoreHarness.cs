using System.Net;
using System.Net.Sockets;
using System.Text;
using Stelliberty.Application.Core;
using Stelliberty.Application.Settings;

namespace Stelliberty.Tests;

/// <summary>
/// A data folder of its own with the core stand-in as corePath, a profile, and a small local HTTP
/// server whose answers can be held back, so a connection stays open while it is looked at.
/// </summary>
public sealed class CoreHarness : IAsyncDisposable
{
    public const string Profile = """
        rules:
          - DOMAIN-SUFFIX,example.com,Proxy
          - DOMAIN,localhost,DIRECT
          - IP-CIDR,127.0.0.0/8,DIRECT
          - GEOIP,CN,DIRECT
          - RULE-SET,ads,REJECT
          - MATCH,DIRECT
        """;

    private readonly TcpListener _server = new(IPAddress.Loopback, 0);
    private readonly TaskCompletionSource _release = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public CoreHarness(Action<Preferences>? configure = null, string? profile = Profile)
    {
        DataFolder.Path = Directory.CreateTempSubdirectory("stelliberty-").FullName;
        if (profile != null)
            File.WriteAllText(CoreConfig.ProfilePath, profile);
        Preferences = new Preferences { CorePath = CorePath, MixedPort = FreePort(), CoreLogLevel = "debug", FindProcessMode = "off" };
        configure?.Invoke(Preferences);
        Preferences.Save();
        Core = new CoreManager(Preferences);
        _server.Start();
        _ = ServeAsync();
    }

    public Preferences Preferences { get; }
    public CoreManager Core { get; }

    /// <summary>The core the program's App started for this harness, stopped with it.</summary>
    public CoreManager? AppCore { get; set; }
    public int ServerPort => ((IPEndPoint)_server.LocalEndpoint).Port;

    public static string CorePath
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir!.FullName, "stubs")))
                dir = dir.Parent;
            var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Name;
            return Path.Combine(dir.FullName, "stubs", "ClashCore", "bin", configuration, "net10.0", "clash-core");
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Lets the held requests be answered.</summary>
    public void Release() => _release.TrySetResult();

    /// <summary>
    /// Sends a GET for the URL through the core's mixed port on a connection of its own; completes
    /// with all that came back ("" when the connection was closed before any answer).
    /// </summary>
    public async Task<string> GetThroughProxyAsync(string url)
    {
        using var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, Preferences.MixedPort);
        var stream = client.GetStream();
        await stream.WriteAsync(Encoding.ASCII.GetBytes($"GET {url} HTTP/1.1\r\nHost: {new Uri(url).Authority}\r\n\r\n"));
        using var reader = new StreamReader(stream);
        try
        {
            return await reader.ReadToEndAsync();
        }
        catch (IOException)
        {
            return "";
        }
    }

    private async Task ServeAsync()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _server.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    await stream.ReadAsync(buffer);
                    await _release.Task;
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello"));
                }
            });
        }
    }

    public static async Task<T> Eventually<T>(Func<Task<T>> read, Func<T, bool> done, int seconds = 10)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            var value = await read();
            if (done(value) || DateTime.UtcNow > until)
                return value;
            await Task.Delay(100);
        }
    }

    public async ValueTask DisposeAsync()
    {
        Release();
        Core.Stop();
        AppCore?.Stop();
        _server.Stop();
        await Task.CompletedTask;
    }
}
