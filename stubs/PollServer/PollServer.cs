// Stand-in for the app's web server and the translation API, which can't be reached here. It listens
// on loopback only: it serves ads/ads.json under the app's API path from a data file (AdsFile; the
// ads.json beside it by default), records reports, and answers translation requests in the
// translation API's JSON. It cannot translate: each text comes back as it went, with the language
// its script shows.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class PollServer
{
    // The poll ids reported so far.
    public static readonly ConcurrentQueue<string> Reports = new ConcurrentQueue<string>();

    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    public static WebApplication Create(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        WebApplication app = builder.Build();
        string adsFile = app.Configuration["AdsFile"] ?? Path.Combine(AppContext.BaseDirectory, "ads.json");

        app.MapGet("/{api}/ads/ads.json", () => Results.Text(File.ReadAllText(adsFile), "application/json"));

        app.MapGet("/{api}/ReportItemEmail.php", (string DocumentID) =>
        {
            if (string.IsNullOrEmpty(DocumentID))
            {
                return "false";
            }
            Reports.Enqueue(DocumentID);
            Console.WriteLine("Report: poll " + DocumentID);
            return "true";
        });

        app.MapPost("/language/translate/v2", async (HttpRequest request) =>
        {
            JsonNode body = await JsonNode.ParseAsync(request.Body);
            if (!(body?["q"] is JsonArray texts) || body["target"] == null)
            {
                return Results.Json(new { error = new { code = 400, message = "Required Text or Target" } }, statusCode: 400);
            }
            var translations = texts.Select(t => (string)t ?? "").Select(t => new { translatedText = t, detectedSourceLanguage = Language(t) });
            return Results.Json(new { data = new { translations } });
        });
        return app;
    }

    static string Language(string text)
    {
        if (text.Any(c => c >= '\u0B80' && c <= '\u0BFF'))
        {
            return "ta";
        }
        if (text.Any(c => c >= '\u0900' && c <= '\u097F'))
        {
            return "hi";
        }
        return "en";
    }
}
