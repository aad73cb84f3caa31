// Stands in for the vendor backend that CalleRio.Services.Remote talks to.
// - POST api/v1/activation is a licence check. This stand-in cannot verify a licence, so it always
//   refuses: 403 with the error envelope ({ "error", "requestId" }) that ApiActivationService reads.
// - POST api/v1/devices/{id}/{record} and POST api/v1/service-requests (the URLs DeviceSyncService
//   builds and SyncQueueDrainService replays) are accepted with a Bearer token (401 without one) and
//   recorded once per Idempotency-Key (400 without one): each new key is appended as one JSON line
//   {"key","path","body"} to the file the RecordFile setting names (default backend-records.jsonl in
//   the current directory); a repeated key is answered 200 again but not recorded.
// Start: dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 [--RecordFile path]
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var recordFile = Path.GetFullPath(app.Configuration["RecordFile"] ?? "backend-records.jsonl");
var seenKeys = new HashSet<string>();
var recordLock = new object();

// Keys recorded by an earlier run on the same file stay recorded.
if (File.Exists(recordFile))
{
    foreach (var line in File.ReadLines(recordFile).Where(l => l.Length > 0))
    {
        using var document = JsonDocument.Parse(line);
        seenKeys.Add(document.RootElement.GetProperty("key").GetString()!);
    }
}

app.MapPost("/api/v1/activation", (HttpContext context) => Results.Json(
    new { error = "The licence for this activation key could not be verified. The device is not activated.", requestId = context.TraceIdentifier },
    statusCode: StatusCodes.Status403Forbidden));

app.MapPost("/api/v1/devices/{id:guid}/{record}", Record);
app.MapPost("/api/v1/service-requests", Record);

app.Run();

IResult Record(HttpContext context, JsonElement body)
{
    var authorization = context.Request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Bearer ", StringComparison.Ordinal) || authorization.Length == "Bearer ".Length)
    {
        return Results.Unauthorized();
    }

    var key = context.Request.Headers["Idempotency-Key"].ToString();
    if (key.Length == 0)
    {
        return Results.BadRequest();
    }

    lock (recordLock)
    {
        if (seenKeys.Add(key))
        {
            var line = JsonSerializer.Serialize(new { key, path = context.Request.Path.Value, body });
            File.AppendAllText(recordFile, line + Environment.NewLine);
        }
    }

    return Results.Ok();
}
