// Plain stand-in for the QUIK terminal (a host program that cannot be had here).
// Usage: QuikStandIn <data.json> <port>   (port 0 takes a free one; the port in use is printed)
// Each JSON line on standard input is pushed to the clients as an event, e.g.
//   {"event":"OnTrade","data":{"TradeNum":5,"SecCode":"SBER","ClassCode":"TQBR",...}}
using QuikStandIn;

if (args.Length < 2 || !int.TryParse(args[1], out var port))
{
    Console.Error.WriteLine("Использование: QuikStandIn <data.json> <port>");
    return 2;
}

await using var server = new QuikStandInServer(args[0], port);
Console.WriteLine($"QUIK stand-in: 127.0.0.1:{server.Port}, данные {args[0]}");
while (Console.ReadLine() is { } line)
    if (!string.IsNullOrWhiteSpace(line)) await server.PushAsync(line);
return 0;
