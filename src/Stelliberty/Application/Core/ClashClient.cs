/*
 * Talks to the core's REST API over a Unix domain socket. Every request is built by Request, which
 * calls the secret delegate each time, so a secret changed between calls applies to the next
 * request. Short calls go through SendAsync with a five-second limit and come back as parsed JSON
 * or null. StreamLogsAsync keeps one response open and yields each JSON line as it arrives.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Stelliberty.Application.Core;

/// <summary>The core's REST API over its unix socket, with the secret as a bearer token.</summary>
public sealed class ClashClient
{
    private readonly HttpClient _http;

    public ClashClient(string socketPath, Func<string> secret)
    {
        var handler = new SocketsHttpHandler
        {
            ConnectCallback = async (_, token) =>
            {
                // Whatever host and port the request names, the connection dials the socket path.
                // On failure the socket is disposed before rethrowing; on success the
                // NetworkStream takes ownership of it.
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    await socket.ConnectAsync(new UnixDomainSocketEndPoint(socketPath), token);
                    return new NetworkStream(socket, ownsSocket: true);
                }
                catch
                {
                    socket.Dispose();
                    throw;
                }
            },
        };
        // The localhost base address only forms request URIs and the Host header. The client-wide
        // timeout is infinite so the log stream isn't cut off, and each call's limit comes from
        // its own token.
        _http = new HttpClient(handler) { BaseAddress = new Uri("http://localhost"), Timeout = Timeout.InfiniteTimeSpan };
        Secret = secret;
    }

    private Func<string> Secret { get; }

    private HttpRequestMessage Request(HttpMethod method, string path, HttpContent? content = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        // An empty secret sends no Authorization header at all.
        if (Secret() is { Length: > 0 } secret)
            request.Headers.Authorization = new("Bearer", secret);
        return request;
    }

    private async Task<JsonNode?> SendAsync(HttpMethod method, string path, HttpContent? content = null)
    {
        // The five seconds cover sending the request and reading the whole body; when they expire,
        // the cancellation exception propagates to the caller.
        using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        using var response = await _http.SendAsync(Request(method, path, content), cancel.Token);
        // Any non-success status throws HttpRequestException before the body is read.
        response.EnsureSuccessStatusCode();
        var body = await response.Content.ReadAsStringAsync(cancel.Token);
        // An empty body, such as a bodyless response to DELETE, yields null instead of a parse
        // error.
        return body.Length == 0 ? null : JsonNode.Parse(body);
    }

    public Task<JsonNode?> GetConnectionsAsync() => SendAsync(HttpMethod.Get, "/connections");

    /// <summary>
    /// The id is escaped so characters like '/' stay inside one path segment.
    /// </summary>
    public Task CloseConnectionAsync(string id) => SendAsync(HttpMethod.Delete, "/connections/" + Uri.EscapeDataString(id));

    public Task CloseAllConnectionsAsync() => SendAsync(HttpMethod.Delete, "/connections");

    public Task<JsonNode?> GetRulesAsync() => SendAsync(HttpMethod.Get, "/rules");

    /// <summary>
    /// Sends PUT /configs?force=true with a JSON body of the form {"path": configPath}.
    /// </summary>
    public Task ReloadAsync(string configPath) =>
        SendAsync(HttpMethod.Put, "/configs?force=true", JsonContent.Create(new { path = configPath }));

    /// <summary>The log stream at the given level: one JSON object a line, until cancelled.</summary>
    public async IAsyncEnumerable<JsonNode> StreamLogsAsync(string level, [EnumeratorCancellation] CancellationToken token)
    {
        // ResponseHeadersRead returns as soon as headers arrive, so lines can be read while the
        // core keeps writing.
        using var response = await _http.SendAsync(Request(HttpMethod.Get, "/logs?level=" + level),
            HttpCompletionOption.ResponseHeadersRead, token);
        response.EnsureSuccessStatusCode();
        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(token));
        // The loop ends when ReadLineAsync returns null at end of stream or throws on
        // cancellation; blank lines, and lines that parse to JSON null, are skipped.
        while (await reader.ReadLineAsync(token) is { } line)
        {
            if (line.Length > 0 && JsonNode.Parse(line) is { } node)
                yield return node;
        }
    }
}
