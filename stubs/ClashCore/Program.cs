// Stand-in for the Clash core (the program's host, which can't be had here). Started like the real
// one, "clash-core -d <dir> -f <config.yaml>", it reads the config (log-level, rules, ports,
// controller addresses, secret, find-process-mode), serves the REST calls the program uses on the
// unix socket (and on the TCP controller when one is named, opened, moved or closed on each
// reload), and runs mixed-port as a plain HTTP proxy (CONNECT and absolute-URI requests) that
// always dials direct. Each connection's rule and chain come from matching its host against the
// rules: DOMAIN, DOMAIN-SUFFIX, DOMAIN-KEYWORD, IP-CIDR and MATCH; other rule types are listed but
// never match. socks-port and port are read but not served.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using YamlDotNet.Serialization;

var configPath = Arg("-f") ?? Path.Combine(Arg("-d") ?? ".", "config.yaml");
var core = new Core();
core.Load(configPath);

WebApplication? controller = null;
IPEndPoint? controllerEndpoint = null;
var app = Api(kestrel =>
{
    if (core.UnixSocket is { Length: > 0 } socket)
    {
        File.Delete(socket);
        kestrel.ListenUnixSocket(socket);
    }
});
app.Lifetime.ApplicationStopping.Register(core.StopProxy);
core.Log("info", $"[Core] started with {configPath}");
await MoveControllerAsync();
app.Run();

// The REST API, on the unix socket and on the TCP controller alike.
WebApplication Api(Action<Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions> listen)
{
    var builder = WebApplication.CreateSlimBuilder();
    builder.Logging.ClearProviders();
    builder.WebHost.ConfigureKestrel(listen);
    var api = builder.Build();
    api.Use(async (context, next) =>
    {
        // Only the Authorization header is checked here. The real core also accepts the secret as
        // a token query parameter on websocket requests, and this stub serves no websockets.
        if (core.Secret.Length > 0 && context.Request.Headers.Authorization.ToString() != "Bearer " + core.Secret)
        {
            context.Response.StatusCode = 401;
            await context.Response.WriteAsJsonAsync(new { message = "Unauthorized" });
            return;
        }
        await next();
    });
    api.MapGet("/connections", () => Results.Json(core.Snapshot()));
    api.MapDelete("/connections", () => { core.CloseAll(); return Results.NoContent(); });
    api.MapDelete("/connections/{id}", (string id) => { core.Close(id); return Results.NoContent(); });
    api.MapGet("/rules", () => Results.Json(new { rules = core.Rules.Select(r => new { type = r.Type, payload = r.Payload, proxy = r.Proxy }) }));
    api.MapPut("/configs", async (HttpContext context) =>
    {
        var body = await JsonSerializer.DeserializeAsync<JsonElement>(context.Request.Body);
        // Reads only "path". The real core also takes a "payload" field holding the config text
        // itself, which this stub ignores.
        core.Load(body.TryGetProperty("path", out var path) ? path.GetString()! : configPath);
        core.Log("info", "[Config] configuration reloaded");
        await MoveControllerAsync();
        return Results.NoContent();
    });
    api.MapGet("/logs", async (HttpContext context, string? level) =>
    {
        context.Response.ContentType = "application/json";
        var reader = core.Subscribe(Core.LevelOf(level ?? "info"), out var subscription);
        try
        {
            await foreach (var line in reader.ReadAllAsync(context.RequestAborted))
            {
                await context.Response.WriteAsync(line + "\n", context.RequestAborted);
                await context.Response.Body.FlushAsync(context.RequestAborted);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            core.Unsubscribe(subscription);
        }
    });
    return api;
}

// Opens, moves or closes the TCP controller as the config names it. The old one is stopped
// without waiting, since the request that moved it may be one of its own.
async Task MoveControllerAsync()
{
    var endpoint = core.Controller is { Length: > 0 } address && IPEndPoint.TryParse(address.Replace("0.0.0.0", "127.0.0.1"), out var parsed) ? parsed : null;
    if (Equals(endpoint, controllerEndpoint))
        return;
    if (controller is { } old)
        _ = old.StopAsync().ContinueWith(_ => old.DisposeAsync().AsTask());
    controller = null;
    controllerEndpoint = endpoint;
    if (endpoint == null)
        return;
    var next = Api(kestrel => kestrel.Listen(endpoint));
    try
    {
        await next.StartAsync();
        controller = next;
        core.Log("info", $"[API] external controller listening at {endpoint}");
    }
    catch (Exception ex)
    {
        core.Log("error", $"[API] external controller {endpoint}: {ex.Message}");
    }
}

string? Arg(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;

sealed record Rule(string Type, string Payload, string Proxy);

sealed class Connection
{
    public required string Id { get; init; }
    public required Dictionary<string, string> Metadata { get; init; }
    public long Upload;
    public long Download;
    public DateTime Start { get; } = DateTime.UtcNow;
    public required Rule Rule { get; init; }
    public required TcpClient Client { get; init; }
    public TcpClient? Remote;

    public void Close()
    {
        Client.Dispose();
        Remote?.Dispose();
    }
}

sealed class Core
{
    private static readonly string[] Levels = { "debug", "info", "warning", "error", "silent" };
    private readonly ConcurrentDictionary<string, Connection> _connections = new();
    private readonly ConcurrentDictionary<int, (int Level, Channel<string> Channel)> _subscribers = new();
    private long _closedUpload, _closedDownload;
    private int _nextSubscriber;
    private TcpListener? _proxy;
    private int _proxyPort;

    public List<Rule> Rules { get; private set; } = new();
    public string Secret { get; private set; } = "";
    public string? UnixSocket { get; private set; }
    public string? Controller { get; private set; }
    public int LogLevel { get; private set; } = 1;
    public string FindProcessMode { get; private set; } = "off";

    public static int LevelOf(string name) => Math.Max(0, Array.IndexOf(Levels, name == "warn" ? "warning" : name));

    public void Load(string path)
    {
        var config = new Deserializer().Deserialize<Dictionary<string, object?>>(File.ReadAllText(path)) ?? new();
        string Text(string key) => config.TryGetValue(key, out var v) && v != null ? v.ToString()! : "";
        Rules = (config.TryGetValue("rules", out var rules) && rules is List<object> list ? list : new List<object>())
            .Select(r => r.ToString()!.Split(',')).Where(p => p.Length >= 2)
            .Select(p => p[0] == "MATCH" ? new Rule("Match", "", p[1]) : new Rule(TypeName(p[0]), p[1], p.Length > 2 ? p[2] : "DIRECT"))
            .ToList();
        Secret = Text("secret");
        UnixSocket ??= Text("external-controller-unix");
        Controller = Text("external-controller");
        LogLevel = LevelOf(Text("log-level") is { Length: > 0 } level ? level : "info");
        FindProcessMode = Text("find-process-mode");
        var port = int.TryParse(Text("mixed-port"), out var p) ? p : 0;
        if (port != _proxyPort)
            StartProxy(port);
    }

    private static string TypeName(string type) => type switch
    {
        "DOMAIN" => "Domain", "DOMAIN-SUFFIX" => "DomainSuffix", "DOMAIN-KEYWORD" => "DomainKeyword",
        "DOMAIN-REGEX" => "DomainRegex", "GEOSITE" => "GeoSite", "IP-CIDR" => "IPCIDR", "IP-CIDR6" => "IPCIDR6",
        "GEOIP" => "GeoIP", "SRC-IP-CIDR" => "SrcIPCIDR", "RULE-SET" => "RuleSet", "PROCESS-NAME" => "ProcessName",
        _ => type,
    };

    public Rule Match(string host)
    {
        foreach (var rule in Rules)
        {
            var matched = rule.Type switch
            {
                "Domain" => host.Equals(rule.Payload, StringComparison.OrdinalIgnoreCase),
                "DomainSuffix" => host.Equals(rule.Payload, StringComparison.OrdinalIgnoreCase) || host.EndsWith("." + rule.Payload, StringComparison.OrdinalIgnoreCase),
                "DomainKeyword" => host.Contains(rule.Payload, StringComparison.OrdinalIgnoreCase),
                "IPCIDR" or "IPCIDR6" => IPAddress.TryParse(host, out var ip) && IPNetwork.TryParse(rule.Payload, out var net) && net.Contains(ip),
                "Match" => true,
                _ => false,
            };
            if (matched)
                return rule;
        }
        return new Rule("Match", "", "DIRECT");
    }

    public void Log(string level, string payload)
    {
        var value = LevelOf(level);
        if (value < LogLevel || LogLevel == LevelOf("silent"))
            return;
        var line = JsonSerializer.Serialize(new { type = level, payload });
        foreach (var (min, channel) in _subscribers.Values)
            if (value >= min)
                channel.Writer.TryWrite(line);
    }

    public ChannelReader<string> Subscribe(int level, out int id)
    {
        var channel = Channel.CreateUnbounded<string>();
        id = Interlocked.Increment(ref _nextSubscriber);
        _subscribers[id] = (level, channel);
        return channel.Reader;
    }

    public void Unsubscribe(int id) => _subscribers.TryRemove(id, out _);

    public object Snapshot() => new
    {
        downloadTotal = _closedDownload + _connections.Values.Sum(c => Interlocked.Read(ref c.Download)),
        uploadTotal = _closedUpload + _connections.Values.Sum(c => Interlocked.Read(ref c.Upload)),
        connections = _connections.Values.Select(c => new
        {
            id = c.Id,
            metadata = c.Metadata,
            upload = Interlocked.Read(ref c.Upload),
            download = Interlocked.Read(ref c.Download),
            start = c.Start.ToString("O"),
            chains = new[] { c.Rule.Proxy },
            rule = c.Rule.Type,
            rulePayload = c.Rule.Payload,
        }),
    };

    public void Close(string id)
    {
        if (_connections.TryGetValue(id, out var connection))
            connection.Close();
    }

    public void CloseAll()
    {
        foreach (var connection in _connections.Values)
            connection.Close();
    }

    public void StopProxy() => _proxy?.Stop();

    private void StartProxy(int port)
    {
        _proxy?.Stop();
        _proxyPort = port;
        if (port == 0)
            return;
        // Binds to loopback only and never reads allow-lan. The real core listens on all
        // interfaces when allow-lan is true.
        var listener = _proxy = new TcpListener(IPAddress.Loopback, port);
        try
        {
            listener.Start();
        }
        catch (SocketException ex)
        {
            Log("error", $"[Proxy] mixed port {port}: {ex.Message}");
            return;
        }
        Log("info", $"[Proxy] mixed port listening at 127.0.0.1:{port}");
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception) when (_proxy != listener || !listener.Server.IsBound)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    private async Task Serve(TcpClient client)
    {
        var stream = client.GetStream();
        var head = await ReadHead(stream);
        if (head == null)
        {
            client.Dispose();
            return;
        }
        var lines = head.Split("\r\n");
        var parts = lines[0].Split(' ');
        if (parts.Length < 3)
        {
            client.Dispose();
            return;
        }
        var isConnect = parts[0] == "CONNECT";
        string host;
        int port;
        string? forward = null;
        if (isConnect)
        {
            var split = parts[1].LastIndexOf(':');
            host = parts[1][..split].Trim('[', ']');
            port = int.Parse(parts[1][(split + 1)..]);
        }
        else
        {
            var uri = new Uri(parts[1]);
            host = uri.Host;
            port = uri.Port;
            var rest = lines.Skip(1).Where(l => !l.StartsWith("Proxy-", StringComparison.OrdinalIgnoreCase));
            forward = $"{parts[0]} {uri.PathAndQuery} {parts[2]}\r\n{string.Join("\r\n", rest)}";
        }

        var local = (IPEndPoint)client.Client.RemoteEndPoint!;
        var rule = Match(host);
        var connection = new Connection
        {
            Id = Guid.NewGuid().ToString(),
            Client = client,
            Rule = rule,
            Metadata = new()
            {
                ["network"] = "tcp", ["type"] = isConnect ? "HTTPS" : "HTTP",
                ["sourceIP"] = local.Address.MapToIPv4().ToString(), ["sourcePort"] = local.Port.ToString(),
                ["destinationIP"] = IPAddress.TryParse(host, out _) ? host : "", ["destinationPort"] = port.ToString(),
                ["host"] = IPAddress.TryParse(host, out _) ? "" : host, ["process"] = "", ["processPath"] = "",
            },
        };
        // Treats "strict" like "always", looking up the process for every connection, and only
        // through Linux /proc. In the real core, strict looks up the process only when a rule
        // needs it, and lookup also works on Windows and macOS.
        if (FindProcessMode is "always" or "strict" && FindProcess(local.Port) is { } process)
        {
            connection.Metadata["process"] = Path.GetFileName(process);
            connection.Metadata["processPath"] = process;
        }
        _connections[connection.Id] = connection;
        Log("debug", $"[TCP] {local} --> {host}:{port} match {rule.Type}({rule.Payload}) using {rule.Proxy}");
        try
        {
            var remote = connection.Remote = new TcpClient();
            await remote.ConnectAsync(host, port);
            if (IPAddress.TryParse(host, out _) == false && remote.Client.RemoteEndPoint is IPEndPoint endpoint)
                connection.Metadata["destinationIP"] = endpoint.Address.MapToIPv4().ToString();
            Log("info", $"[TCP] {local} --> {host}:{port} match {rule.Type}({rule.Payload}) using {rule.Proxy}");
            var upstream = remote.GetStream();
            if (isConnect)
                await stream.WriteAsync("HTTP/1.1 200 Connection established\r\n\r\n"u8.ToArray());
            else
            {
                var bytes = Encoding.ASCII.GetBytes(forward + "\r\n\r\n");
                await upstream.WriteAsync(bytes);
                Interlocked.Add(ref connection.Upload, bytes.Length);
            }
            await Task.WhenAny(Pump(stream, upstream, n => Interlocked.Add(ref connection.Upload, n)),
                Pump(upstream, stream, n => Interlocked.Add(ref connection.Download, n)));
        }
        catch (Exception ex) when (ex is SocketException or IOException or ObjectDisposedException)
        {
            if (connection.Remote is not { Connected: true })
            {
                Log("warning", $"[TCP] dial {host}:{port} failed: {ex.Message}");
                Log("error", $"[Proxy] {local} --> {host}:{port} error: {ex.Message}");
                if (client.Connected)
                    await stream.WriteAsync("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\n\r\n"u8.ToArray());
            }
        }
        finally
        {
            connection.Close();
            _connections.TryRemove(connection.Id, out _);
            Interlocked.Add(ref _closedUpload, connection.Upload);
            Interlocked.Add(ref _closedDownload, connection.Download);
        }
    }

    private static async Task<string?> ReadHead(NetworkStream stream)
    {
        var buffer = new List<byte>();
        var one = new byte[1];
        while (buffer.Count < 65536 && await stream.ReadAsync(one) == 1)
        {
            buffer.Add(one[0]);
            if (buffer.Count >= 4 && buffer[^1] == '\n' && buffer[^2] == '\r' && buffer[^3] == '\n' && buffer[^4] == '\r')
                return Encoding.ASCII.GetString(buffer.ToArray(), 0, buffer.Count - 4);
        }
        return null;
    }

    private static async Task Pump(Stream from, Stream to, Action<int> counted)
    {
        var buffer = new byte[16384];
        int read;
        while ((read = await from.ReadAsync(buffer)) > 0)
        {
            await to.WriteAsync(buffer.AsMemory(0, read));
            counted(read);
        }
    }

    /// <summary>The executable of the process owning the local TCP port, from /proc.</summary>
    private static string? FindProcess(int port)
    {
        try
        {
            var hex = port.ToString("X4");
            var inode = File.ReadLines("/proc/net/tcp").Concat(File.ReadLines("/proc/net/tcp6")).Skip(1)
                .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .FirstOrDefault(f => f.Length > 9 && f[1].EndsWith(":" + hex))?[9];
            if (inode == null)
                return null;
            foreach (var dir in Directory.EnumerateDirectories("/proc").Where(d => int.TryParse(Path.GetFileName(d), out _)))
            {
                try
                {
                    foreach (var fd in Directory.EnumerateFiles(Path.Combine(dir, "fd")))
                        if (new FileInfo(fd).LinkTarget == $"socket:[{inode}]")
                            return new FileInfo(Path.Combine(dir, "exe")).LinkTarget;
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
                {
                }
            }
        }
        catch (IOException)
        {
        }
        return null;
    }
}
