// Local replacement for the company's inspection services: store lookup, user check,
// inspection check and upload, answered from data.json and the uploads it has kept.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace InspectionServer;

public static class InspectionServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
        builder.Logging.ClearProviders();
        var app = builder.Build();

        var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
        var uploads = new ConcurrentDictionary<string, JsonObject>();

        app.MapPost("/api/inspection/getStoreInfo", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            if (body?["storeNumber"] is not JsonValue number)
                return Results.BadRequest();
            var store = int.TryParse(number.ToString(), out var wanted)
                ? data["stores"]!.AsArray().FirstOrDefault(s => (int)s!["store"]! == wanted)
                : null;
            return store == null ? Results.Text("Not Found") : Results.Text(store.ToJsonString(), "application/json");
        });

        app.MapPost("/api/user/validate", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            if (body?["name"] is not JsonValue name || body["pin"] is not JsonValue pin)
                return Results.BadRequest();
            var known = data["users"]!.AsArray().Any(u =>
                (string)u!["name"]! == HttpUtility.UrlDecode(name.ToString()) && (string)u["pin"]! == HttpUtility.UrlDecode(pin.ToString()));
            return Results.Text(known ? "1" : "0");
        });

        app.MapPost("/api/inspection/check", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            if (body?["cleaningID"] is not JsonValue id)
                return Results.BadRequest();
            return Results.Text(uploads.ContainsKey(id.ToString()) ? "1" : "0");
        });

        app.MapPost("/api/inspection/dataupload", async (HttpRequest request) =>
        {
            var body = await ReadBody(request);
            if (body?["cleaningID"] is not JsonValue id)
                return Results.BadRequest();
            uploads[id.ToString()] = body;
            Console.WriteLine("upload: " + string.Join(", ", body.Select(field => field.Key == "imageData"
                ? $"imageData=({field.Value?.ToString().Length ?? 0} characters)"
                : $"{field.Key}={field.Value}")));
            return Results.Text("1");
        });

        return app;
    }

    static async Task<JsonObject> ReadBody(HttpRequest request)
    {
        try
        {
            return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
