// Stand-in for the web site's parts that the app calls. It answers after a network's delay: here the
// page's Loaded, which starts the update check, comes before its window is listed.
using System.Text.Json;

// Serves upcoming events from EventsFile, logs token registrations, reports the configured latest
// version with an APK link, and answers every other GET with an empty page.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
var app = WebApplication.Create(args);
var settings = app.Configuration;

app.Use(async (context, next) =>
{
    Console.WriteLine($"site: {context.Request.Method} {context.Request.Path} [{context.Request.Headers.UserAgent}]");
    await Task.Delay(50);
    await next(context);
});

app.MapGet("/Events/Upcoming", () =>
    JsonSerializer.Deserialize<Event[]>(File.ReadAllText(settings["EventsFile"]!), JsonSerializerOptions.Web)!
        .Where(e => e.BaslangicTarihi > DateTime.Now)
        .OrderBy(e => e.BaslangicTarihi));

app.MapPost("/api/notifications/register-token", (TokenRequest request) =>
{
    if (string.IsNullOrEmpty(request.Token)) return Results.BadRequest();
    Console.WriteLine($"site: token {request.Token} ({request.Platform})");
    return Results.Ok();
});

app.MapGet("/api/app/version", (HttpRequest request) => new
{
    latestVersion = settings.GetValue<int>("LatestVersion"),
    latestVersionName = settings["LatestVersionName"],
    apkUrl = $"{request.Scheme}://{request.Host}/downloads/app.apk",
    releaseNotes = settings["ReleaseNotes"],
});

app.MapGet("/downloads/app.apk", () =>
    Results.File(Path.GetFullPath(settings["ApkFile"]!), "application/vnd.android.package-archive"));

app.MapGet("/{**path}", () => Results.Content("<html><body></body></html>", "text/html"));

app.Run();

record Event(int EventId, string Baslik, string? Aciklama, DateTime BaslangicTarihi);

record TokenRequest(string? Token, string? Platform);
