// Replacement for the unserved QuikSharp library: the TCP link to QUIK.
// Wire format, one JSON object per line:
//   request  {"id":1,"cmd":"getParamEx","args":["SPBFUT","BRN6","LAST"]}
//   answer   {"id":1,"data":...}  or  {"id":1,"error":"..."}
//   event    {"event":"OnTrade","data":{...}}
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace QuikSharp;

public sealed class QuikConnection : IDisposable
{
    internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly string _host;
    private readonly int _port;
    private readonly Action<string, JsonNode?> _onEvent;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JsonNode?>> _pending = new();
    private TcpClient? _client;
    private StreamWriter? _writer;
    private int _nextId;
    private bool _disposed;
    private volatile bool _closed;

    internal QuikConnection(string host, int port, Action<string, JsonNode?> onEvent)
    {
        _host = host;
        _port = port;
        _onEvent = onEvent;
    }

    /// <summary>Шлёт команду и ждёт ответ; соединение открывается при первом вызове.</summary>
    public async Task<T?> CallAsync<T>(string cmd, params string[] args)
    {
        var id = Interlocked.Increment(ref _nextId);
        var answer = new TaskCompletionSource<JsonNode?>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[id] = answer;
        await _gate.WaitAsync();
        try
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_closed) throw new IOException("Соединение с QUIK закрыто");
            if (_client is null)
            {
                var client = new TcpClient();
                await client.ConnectAsync(_host, _port);
                _client = client;
                var stream = client.GetStream();
                _writer = new StreamWriter(stream) { AutoFlush = true };
                _ = Task.Run(() => ReadLoopAsync(new StreamReader(stream)));
            }
            var request = new JsonObject { ["id"] = id, ["cmd"] = cmd, ["args"] = new JsonArray([.. args.Select(a => JsonValue.Create(a))]) };
            await _writer!.WriteLineAsync(request.ToJsonString());
        }
        catch
        {
            _pending.TryRemove(id, out _);
            throw;
        }
        finally { _gate.Release(); }

        var data = await answer.Task;
        return data is null ? default : data.Deserialize<T>(Json);
    }

    private async Task ReadLoopAsync(StreamReader reader)
    {
        try
        {
            while (await reader.ReadLineAsync() is { } line)
            {
                if (string.IsNullOrWhiteSpace(line) || JsonNode.Parse(line) is not JsonObject message) continue;
                if (message["event"]?.GetValue<string>() is { } name)
                    _onEvent(name, message["data"]);
                else if (message["id"]?.GetValue<int>() is int id && _pending.TryRemove(id, out var answer))
                {
                    if (message["error"]?.GetValue<string>() is { } error)
                        answer.TrySetException(new InvalidOperationException(error));
                    else
                        answer.TrySetResult(message["data"]);
                }
            }
        }
        catch { }
        _closed = true;
        FailPending(new IOException("Соединение с QUIK закрыто"));
    }

    private void FailPending(Exception ex)
    {
        foreach (var id in _pending.Keys)
            if (_pending.TryRemove(id, out var answer)) answer.TrySetException(ex);
    }

    public void Dispose()
    {
        _disposed = true;
        _client?.Dispose();
        FailPending(new ObjectDisposedException(nameof(QuikConnection)));
    }
}
