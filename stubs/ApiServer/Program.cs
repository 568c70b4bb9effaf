// Stand-in for the IxbeTia back-end API, so that the launcher and its tests run on this machine. Not
// the real server: accounts and the tokens it issued live in memory until it stops, the launcher's
// content comes from content.json beside it, and the game archive holds a placeholder IxmeRix.exe,
// not the game. Start: dotnet run --project stubs/ApiServer -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json.Nodes;

ApiServer.Build(args).Run();

public static class ApiServer
{
    private record Account(int Id, string Email, string Password, string FullName, string Username, string Phone);

    public record RegisterBody(string? Email, string? Password, string? Full_name, string? Username, string? Phone);
    public record LoginBody(string? Email, string? Password);
    public record ValidateBody(string? Email, string? Access_token);

    /// <summary>
    /// The server with every route under /api/; args as for any ASP.NET Core program (--urls)
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var accounts = new ConcurrentDictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        var tokens = new ConcurrentDictionary<string, string>();
        byte[] archive = MakeGameArchive();

        app.MapPost("/api/auth/register", (RegisterBody body) =>
        {
            if (string.IsNullOrEmpty(body.Email) || string.IsNullOrEmpty(body.Password))
            {
                return Results.BadRequest(new { message = "Email and password are required" });
            }

            var account = new Account(accounts.Count + 1, body.Email, body.Password, body.Full_name ?? "",
                body.Username ?? "", body.Phone ?? "");
            return accounts.TryAdd(body.Email, account)
                ? Results.Ok(new { id = account.Id.ToString() })
                : Results.Conflict(new { message = "Email already in use" });
        });

        app.MapPost("/api/auth/login", (LoginBody body) =>
        {
            if (body.Email == null || !accounts.TryGetValue(body.Email, out var account) || account.Password != body.Password)
            {
                return Results.Json(new { message = "Invalid email or password" }, statusCode: 401);
            }

            string token = Guid.NewGuid().ToString("N");
            tokens[token] = account.Email;
            return Results.Ok(new
            {
                token,
                user = new { id = account.Id, full_name = account.FullName, username = account.Username, phone = account.Phone }
            });
        });

        app.MapPost("/api/auth/validate/token", (ValidateBody body) => Results.Ok(new
        {
            isValid = body.Access_token != null && tokens.TryGetValue(body.Access_token, out var email)
                && string.Equals(email, body.Email, StringComparison.OrdinalIgnoreCase)
        }));

        app.MapGet("/api/news", (HttpRequest request) => Content(request, "news"));
        app.MapGet("/api/updates", (HttpRequest request) => Content(request, "updates"));
        app.MapGet("/api/community", (HttpRequest request) => Content(request, "community"));
        app.MapGet("/api/game-info", (HttpRequest request) => Content(request, "gameInfo"));
        app.MapGet("/api/game/archive", () => Results.File(archive, "application/zip", "IxmeRix.zip"));
        app.MapGet("/api/placeholder.png", () => Results.File(Path.Combine(AppContext.BaseDirectory, "placeholder.png"), "image/png"));
        return app;
    }

    /// <summary>
    /// One section of content.json, with {base} read as this server's /api address
    /// </summary>
    private static IResult Content(HttpRequest request, string section)
    {
        string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content.json"))
            .Replace("{base}", $"{request.Scheme}://{request.Host}/api");
        return Results.Content(JsonNode.Parse(json)![section]!.ToJsonString(), "application/json");
    }

    private static byte[] MakeGameArchive()
    {
        using var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("IxmeRix.exe").Open()))
        {
            writer.Write("Placeholder for the IxmeRix game, which this stand-in server does not ship.");
        }

        return buffer.ToArray();
    }
}
