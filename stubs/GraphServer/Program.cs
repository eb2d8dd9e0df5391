// Stand-in for the Microsoft identity platform (login.microsoftonline.com) and Microsoft Graph
// (graph.microsoft.com), for tests on this machine only. It listens on 127.0.0.1:443 over HTTPS
// with the certificate stubs/setup.sh makes, and answers by Host header; setup.sh points the host
// names at 127.0.0.1. Run from this folder: it reads tenant.json and certs/server.{crt,key} here.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
string here = builder.Environment.ContentRootPath;
var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(here, "certs/server.crt"), Path.Combine(here, "certs/server.key"));
builder.WebHost.ConfigureKestrel(k =>
{
    k.Limits.MaxRequestBodySize = null;
    k.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate));
});
Store.Load(Path.Combine(here, "tenant.json"));

var app = builder.Build();

// One line per request in the log.
app.Use(async (context, next) =>
{
    await next();
    var r = context.Request;
    Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {r.Method} https://{r.Host}{r.Path}{r.QueryString} -> {context.Response.StatusCode}");
});

// Failures that no handler wrote a body for (no route, wrong method, unreadable body) get the error
// shape of the service asked.
app.UseStatusCodePages(async status =>
{
    var context = status.HttpContext;
    var code = ((HttpStatusCode)context.Response.StatusCode).ToString();
    var message = (context.Response.StatusCode is 404 or 405 ? "Unsupported" : "Invalid") + $" request: {context.Request.Method} {context.Request.Path}";
    var body = Program.IsHost(context, "login.microsoftonline.com")
        ? new JsonObject { ["error"] = "invalid_request", ["error_description"] = message }
        : Graph.ErrorBody(code, message);
    await Results.Json(body, statusCode: context.Response.StatusCode).ExecuteAsync(context);
});

// Requests are served one at a time, so handlers read and change the store without locks of their own.
app.Use(async (context, next) =>
{
    await Store.Gate.WaitAsync();
    try { await next(); }
    finally { Store.Gate.Release(); }
});

// Graph wants a live token this server issued for https://graph.microsoft.com on every request,
// except the PUTs to an attachment upload session, which carry none (as on Graph).
app.Use(async (context, next) =>
{
    if (Program.IsHost(context, "graph.microsoft.com") && !context.Request.Path.StartsWithSegments("/uploadSessions"))
    {
        var failure = Store.CheckToken(context.Request.Headers.Authorization, Store.GraphResource);
        if (failure != null)
        {
            await Graph.Error(401, "InvalidAuthenticationToken", failure).ExecuteAsync(context);
            return;
        }
    }
    await next();
});

SignIn.Map(app);
Graph.Map(app);
Program.MapEws(app);
app.Run();

public partial class Program
{
    public static bool IsHost(HttpContext context, string host) =>
        string.Equals(context.Request.Host.Host, host, StringComparison.OrdinalIgnoreCase);

    // outlook.office365.com's EWS endpoint is added by a file of its own (Ews.cs) that implements
    // this; until then the call does nothing. Tokens for it: Store.CheckToken(..., Store.OutlookResource).
    static partial void MapEws(WebApplication app);
}
