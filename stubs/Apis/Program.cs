// Stand-in for the two servers that MonitoringService talks to:
// - Tiger Bridge's local REST API (ReceiveDataUrl): a GET answers the JSON that the data file named by --data
//   holds under the request's path ("sources", "sources/1/targets", "volumes", ...), 404 where it holds none;
//   the licence is always invalid, with no key.
// - the monitoring API (SendDataUrl): each POST is printed as one line, "POST <path> <body>", and answered 200.
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var data = JsonNode.Parse(File.ReadAllText(app.Configuration["data"]!))!.AsObject();

app.MapGet("/license", () => Results.Json(new { valid = false }));
app.MapGet("/{**path}", (string path) =>
    data[path] is JsonNode answer ? Results.Content(answer.ToJsonString(), "application/json") : Results.NotFound());
app.MapPost("/{**path}", async (HttpRequest request) =>
{
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    Console.WriteLine($"POST {request.Path} {body}");
    return Results.Ok();
});

app.Run();
