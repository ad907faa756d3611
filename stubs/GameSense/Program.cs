// Stand-in for the GameSense server (part of the engine, not in the repo) that 003 registers with and posts to: a
// loopback HTTP server answering GET /ping and accepting POST /game_metadata, /bind_game_event and /game_event, whose
// JSON bodies it prints, one line each: "<route> <body>". A body that is no JSON object naming a game is refused.
// Start: dotnet run --project stubs/GameSense -- --urls http://127.0.0.1:<port>
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
app.MapGet("/ping", () =>
{
    Console.WriteLine("ping");
    return Results.Ok();
});
foreach (var route in new[] { "game_metadata", "bind_game_event", "game_event" })
{
    app.MapPost("/" + route, async (HttpRequest request) =>
    {
        var body = await new StreamReader(request.Body).ReadToEndAsync();
        try
        {
            if (JsonDocument.Parse(body).RootElement.GetProperty("game").GetString() is not { Length: > 0 })
                return Results.BadRequest();
        }
        catch (Exception e) when (e is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return Results.BadRequest();
        }
        Console.WriteLine($"{route} {body}");
        return Results.Ok();
    });
}
app.Run();
