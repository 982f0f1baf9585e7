// Stands in for the conference server: the HTTPS host that answers the app's API on 127.0.0.1:443
// for every host name the app uses (see setup and README).
//
//   dotnet run --project stubs/ConferenceServer -- --data FILE [--cert CRT --key KEY] [--urls URLS]
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.RegularExpressions;
using ConferenceServer;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var dataFile = config["data"];
if (string.IsNullOrEmpty(dataFile))
{
    Console.Error.WriteLine("usage: ConferenceServer --data FILE [--cert CRT] [--key KEY] [--urls https://127.0.0.1:443]");
    return 2;
}
var certFile = config["cert"] ?? "/etc/conference-server/server.crt";
var keyFile = config["key"] ?? Path.ChangeExtension(certFile, ".key");
if (!File.Exists(certFile) || !File.Exists(keyFile))
{
    Console.Error.WriteLine($"{certFile} or {keyFile} is missing: run stubs/ConferenceServer/setup as root first");
    return 2;
}
var certificate = X509Certificate2.CreateFromPemFile(certFile, keyFile);
if (string.IsNullOrEmpty(config["urls"]))
{
    builder.WebHost.UseUrls("https://127.0.0.1:443");
}
builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.Services.AddRequestDecompression();

var store = Store.Load(dataFile);
var gate = new SemaphoreSlim(1);
var app = builder.Build();

// Host names are ignored; "//api//x/" is taken as "/api/x".
app.Use(async (c, next) =>
{
    var path = Regex.Replace(c.Request.Path.Value ?? "/", "/{2,}", "/");
    c.Request.Path = path.Length > 1 ? path.TrimEnd('/') : path;
    await next();
});
app.UseRequestDecompression();

// One request at a time over the store; the body is read up front, the bearer token resolved, and
// ApiError or bad JSON become error replies.
app.Use(async (c, next) =>
{
    using (var reader = new StreamReader(c.Request.Body))
    {
        c.Items["body"] = await reader.ReadToEndAsync();
    }
    await gate.WaitAsync();
    try
    {
        c.Items["uid"] = store.UserOfHeader(c.Request.Headers.Authorization.ToString());
        await next();
    }
    catch (Exception e) when (e is ApiError || e is JsonException || e is FormatException)
    {
        c.Response.StatusCode = e is ApiError a ? a.Status : 400;
        if (c.Response.StatusCode == 401)
        {
            c.Response.Headers.WWWAuthenticate = "Bearer";
        }
        await Api.Ok(new { error = e.Message }).ExecuteAsync(c);
    }
    finally
    {
        gate.Release();
    }
});
app.UseRouting();

ProfileApi.Map(app, store, config["client-id"] ?? "YOUR_CLIENT_ID");
EventApi.Map(app, store);
AttendeeApi.Map(app, store);
app.MapFallback(() => Results.Text("{\"error\":\"no such endpoint\"}", "application/json", statusCode: 404));

Console.WriteLine($"Conference server stand-in: {dataFile}, {store.Delegates.Rows.Count} delegates, {store.Presentations.Rows.Count} presentations");
app.Run();
return 0;
