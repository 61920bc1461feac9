// Plain stand-in for the QUIK terminal: listens on loopback and answers each request from the
// data file, read anew on every request so edits show in the next answer.
// The file maps a command to its answer; a request's arguments walk down nested objects,
// e.g. getParamEx ["SPBFUT","BRN6","LAST"] reads data.getParamEx.SPBFUT.BRN6.LAST.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace QuikStandIn;

public sealed class QuikStandInServer : IAsyncDisposable
{
    private static readonly JsonDocumentOptions ReadOptions = new() { CommentHandling = JsonCommentHandling.Skip };
    private readonly string _dataFile;
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _cts = new();
    private readonly ConcurrentDictionary<StreamWriter, SemaphoreSlim> _clients = new();

    public QuikStandInServer(string dataFile, int port)
    {
        _dataFile = dataFile;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoopAsync();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>Рассылает строку события всем подключённым клиентам.</summary>
    public async Task PushAsync(string eventLine)
    {
        foreach (var client in _clients.Keys)
            await SendAsync(client, eventLine);
    }

    private async Task AcceptLoopAsync()
    {
        try
        {
            while (true)
                _ = ServeAsync(await _listener.AcceptTcpClientAsync(_cts.Token));
        }
        catch { }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        var reader = new StreamReader(stream);
        var writer = new StreamWriter(stream) { AutoFlush = true };
        _clients[writer] = new SemaphoreSlim(1, 1);
        try
        {
            while (await reader.ReadLineAsync(_cts.Token) is { } line)
            {
                if (JsonNode.Parse(line) is not JsonObject request) continue;
                var reply = new JsonObject { ["id"] = request["id"]?.DeepClone() };
                try { reply["data"] = Answer(request); }
                catch (Exception ex) { reply["error"] = ex.Message; }
                await SendAsync(writer, reply.ToJsonString());
            }
        }
        catch { }
        finally { _clients.TryRemove(writer, out var _); }
    }

    private JsonNode? Answer(JsonObject request)
    {
        var node = JsonNode.Parse(File.ReadAllText(_dataFile), documentOptions: ReadOptions)?[request["cmd"]!.GetValue<string>()];
        foreach (var arg in request["args"]?.AsArray() ?? [])
        {
            if (node is not JsonObject obj) break;
            node = obj[arg!.GetValue<string>()];
        }
        return node?.DeepClone();
    }

    private async Task SendAsync(StreamWriter writer, string line)
    {
        if (!_clients.TryGetValue(writer, out var gate)) return;
        await gate.WaitAsync();
        try { await writer.WriteLineAsync(line); }
        catch { }
        finally { gate.Release(); }
    }

    public ValueTask DisposeAsync()
    {
        _cts.Cancel();
        _listener.Stop();
        return ValueTask.CompletedTask;
    }
}
