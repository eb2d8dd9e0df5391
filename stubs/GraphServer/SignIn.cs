// Stand-in for the Microsoft identity platform (login.microsoftonline.com), for tests on this
// machine: the client-credentials grant on the v1 and v2 token endpoints, for the app registered in
// tenant.json only, and the instance discovery MSAL asks for first.
using System.Text.Json.Nodes;

public static class SignIn
{
    static readonly string[] Resources = { Store.GraphResource, Store.OutlookResource };

    public static void Map(WebApplication app)
    {
        var login = app.MapGroup("").RequireHost("login.microsoftonline.com");
        login.MapPost("/{tenant}/oauth2/token", (string tenant, HttpRequest request) => Token(tenant, request, v2: false));
        login.MapPost("/{tenant}/oauth2/v2.0/token", (string tenant, HttpRequest request) => Token(tenant, request, v2: true));
        login.MapGet("/common/discovery/instance", (string authorization_endpoint = null) =>
        {
            var tenant = Uri.TryCreate(authorization_endpoint, UriKind.Absolute, out var uri) && uri.Segments.Length > 1
                ? uri.Segments[1].TrimEnd('/') : "common";
            return Results.Json(new JsonObject
            {
                ["tenant_discovery_endpoint"] = $"https://login.microsoftonline.com/{tenant}/v2.0/.well-known/openid-configuration",
                ["api-version"] = "1.1",
                ["metadata"] = new JsonArray(new JsonObject
                {
                    ["preferred_network"] = "login.microsoftonline.com",
                    ["preferred_cache"] = "login.windows.net",
                    ["aliases"] = new JsonArray("login.microsoftonline.com", "login.windows.net", "login.microsoft.com", "sts.windows.net"),
                }),
            });
        });
    }

    static async Task<IResult> Token(string tenant, HttpRequest request, bool v2)
    {
        if (!request.HasFormContentType)
            return Error(400, "invalid_request", "AADSTS900144: The request body must contain the following parameter: 'grant_type'.");
        var form = await request.ReadFormAsync();
        string clientId = form["client_id"], secret = form["client_secret"], grant = form["grant_type"];
        if (!string.Equals(tenant, Store.TenantId, StringComparison.OrdinalIgnoreCase))
            return Error(400, "invalid_request", $"AADSTS90002: Tenant '{tenant}' not found. Check to make sure you have the correct tenant ID and are signing into the correct cloud.");
        if (grant != "client_credentials")
            return Error(400, "unsupported_grant_type", $"AADSTS70003: The app requested an unsupported grant type '{grant}'.");
        if (!string.Equals(clientId, Store.ClientId, StringComparison.OrdinalIgnoreCase))
            return Error(401, "invalid_client", $"AADSTS700016: Application with identifier '{clientId}' was not found in the directory '{tenant}'.");
        if (secret != Store.ClientSecret)
            return Error(401, "invalid_client", $"AADSTS7000215: Invalid client secret provided. Ensure the secret being sent in the request is the client secret value, not the client secret ID, for a secret added to app '{clientId}'.");

        // v1 names the resource; v2 asks for "<resource>/.default".
        string resource = v2
            ? ((string)form["scope"] ?? "").Split(' ').FirstOrDefault(s => s.EndsWith("/.default"))?[..^"/.default".Length]
            : form["resource"];
        resource = Resources.FirstOrDefault(r => string.Equals(r, resource?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        if (resource == null)
            return v2
                ? Error(400, "invalid_scope", $"AADSTS1002012: The provided value for scope {form["scope"]} is not valid. Client credential flows must have a scope value with /.default suffixed to the resource identifier (application ID URI).")
                : Error(400, "invalid_resource", $"AADSTS500011: The resource principal named {form["resource"]} was not found in the tenant named {tenant}.");

        string token = Store.Issue(resource);
        if (v2)
            return Results.Json(new JsonObject
            {
                ["token_type"] = "Bearer", ["expires_in"] = Store.TokenSeconds, ["ext_expires_in"] = Store.TokenSeconds, ["access_token"] = token,
            });
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return Results.Json(new JsonObject
        {
            ["token_type"] = "Bearer", ["expires_in"] = $"{Store.TokenSeconds}", ["ext_expires_in"] = $"{Store.TokenSeconds}",
            ["expires_on"] = $"{now + Store.TokenSeconds}", ["not_before"] = $"{now}", ["resource"] = resource, ["access_token"] = token,
        });
    }

    static IResult Error(int status, string error, string description) => Results.Json(new JsonObject
    {
        ["error"] = error,
        ["error_description"] = description,
        ["error_codes"] = new JsonArray(int.Parse(description[6..description.IndexOf(':')])),
        ["timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ssZ"),
        ["trace_id"] = Guid.NewGuid().ToString(),
        ["correlation_id"] = Guid.NewGuid().ToString(),
    }, statusCode: status);
}
