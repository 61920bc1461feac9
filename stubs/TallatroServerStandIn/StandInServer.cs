// Plain stand-in for the Tallatro API server: only the calls the Terminal makes, state in memory,
// trading adapters and securities seeded from a JSON file; sign-in is a plain stand-in.
using System.Text.Json;
using Tallatro.Shared.DTOs.Auth;
using Tallatro.Shared.DTOs.Connectors;
using Tallatro.Shared.DTOs.Securities;
using Tallatro.Shared.DTOs.Trading;
using Tallatro.Shared.DTOs.Users;

namespace Tallatro.ServerStandIn;

public static class StandInServer
{
    /// <summary>
    /// The first argument, unless it is an option, is the seed file (default: server-seed.json
    /// beside the program); the rest go to ASP.NET. Listens on http://127.0.0.1:5080 unless --urls is given.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var seedGiven = args.Length > 0 && !args[0].StartsWith('-');
        var seedPath = seedGiven ? args[0] : Path.Combine(AppContext.BaseDirectory, "server-seed.json");
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath),
            new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip })!;

        var builder = WebApplication.CreateBuilder(seedGiven ? args[1..] : args);
        if (builder.Configuration["urls"] is null)
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        var app = builder.Build();

        var gate = new Lock();
        var tokens = new Tokens();
        var users = new List<User>();
        var credentials = new List<(int UserId, ConnectorCredentialDto Dto)>();
        var lastCredentialId = 0;

        var auth = app.MapGroup("api/auth");
        auth.MapPost("login", (LoginRequest r) =>
        {
            lock (gate)
            {
                var user = users.FirstOrDefault(u => (Same(u.UserName, r.Login) || Same(u.Email, r.Login)) && u.Password == r.Password);
                return user is null ? Results.Unauthorized() : Results.Ok(tokens.Issue(user));
            }
        });
        auth.MapPost("register", (RegisterRequest r) =>
        {
            lock (gate)
            {
                if (users.Any(u => Same(u.UserName, r.UserName) || Same(u.Email, r.Email)))
                    return Results.Conflict();
                var user = new User(users.Count + 1, r.UserName, r.Email) { Password = r.Password };
                users.Add(user);
                return Results.Ok(tokens.Issue(user));
            }
        });
        auth.MapPost("refresh", (RefreshRequest r) =>
        {
            lock (gate)
                return tokens.Revoke(r.RefreshToken) is { } userId
                    ? Results.Ok(tokens.Issue(users.First(u => u.Id == userId)))
                    : Results.Unauthorized();
        });
        auth.MapPost("logout", (RefreshRequest r) =>
        {
            lock (gate) tokens.Revoke(r.RefreshToken);
            return Results.NoContent();
        });

        // Everything below needs a valid bearer token; the caller's id goes into Items["uid"].
        var api = app.MapGroup("api").AddEndpointFilter(async (ctx, next) =>
        {
            if (tokens.UserId(ctx.HttpContext.Request.Headers.Authorization.ToString()) is not { } userId)
                return Results.Unauthorized();
            ctx.HttpContext.Items["uid"] = userId;
            return await next(ctx);
        });
        static int Uid(HttpContext ctx) => (int)ctx.Items["uid"]!;

        api.MapPost("users/{id:int}/change-password", (int id, ChangePasswordDto dto, HttpContext ctx) =>
        {
            if (id != Uid(ctx)) return Results.StatusCode(StatusCodes.Status403Forbidden);
            lock (gate)
            {
                var user = users.First(u => u.Id == id);
                if (user.Password != dto.CurrentPassword) return Results.BadRequest();
                user.Password = dto.NewPassword;
                return Results.NoContent();
            }
        });

        api.MapGet("trading-adapters", () => seed.TradingAdapters);

        api.MapGet("connector-credentials", (HttpContext ctx) =>
        {
            lock (gate) return credentials.Where(c => c.UserId == Uid(ctx)).Select(c => c.Dto).ToList();
        });
        api.MapPost("connector-credentials", (ConnectorCredentialCreateDto dto, HttpContext ctx) =>
        {
            if (seed.TradingAdapters.FirstOrDefault(a => a.Id == dto.AdapterId) is not { } adapter)
                return Results.BadRequest();
            lock (gate)
            {
                var created = new ConnectorCredentialDto
                {
                    Id = ++lastCredentialId,
                    AdapterId = adapter.Id,
                    AdapterName = adapter.Name,
                    AdapterType = adapter.AdapterType,
                    EncryptedBlob = dto.EncryptedBlob,
                    AutoConnect = dto.AutoConnect,
                    Host = dto.Host,
                    Port = dto.Port,
                };
                credentials.Add((Uid(ctx), created));
                return Results.Ok(created);
            }
        });
        api.MapDelete("connector-credentials/{id:int}", (int id, HttpContext ctx) =>
        {
            lock (gate)
                return credentials.RemoveAll(c => c.Dto.Id == id && c.UserId == Uid(ctx)) > 0
                    ? Results.NoContent()
                    : Results.NotFound();
        });

        api.MapGet("securities/all", () => seed.Securities);

        app.MapBinanceAccount(seed.BinanceAccounts);
        return app;
    }

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private sealed class Seed
    {
        public List<TradingAdapterDto> TradingAdapters { get; set; } = [];
        public List<SecurityDto> Securities { get; set; } = [];
        public List<BinanceAccount> BinanceAccounts { get; set; } = [];
    }
}

internal sealed record User(int Id, string UserName, string Email)
{
    public string Password { get; set; } = "";
}
