// Stand-in for the remote services, one small program on 127.0.0.1: the sync server (users, version, client
// settings, devices, timeline changes, tag combination lists, screenshots) and the public services (latest
// version, error reports, error code help, cloud sign-in as a plain OpenID Connect provider, and a licence
// service that always refuses). Usage: StubServer <port> <data folder>; see README.md for config.json.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using StubServer;

var port = int.Parse(args[0]);
var data = new ServerData(Path.GetFullPath(args[1]));
var builder = WebApplication.CreateSlimBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var oidc = new OidcProvider(data);

// The sync server: Basic authentication with the users of config.json.
var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
{
    if (data.Authenticate(context.HttpContext.Request.Headers.Authorization) != null)
        return await next(context);
    context.HttpContext.Response.Headers.WWWAuthenticate = "Basic realm=\"server\"";
    return Results.Unauthorized();
});

api.MapGet("/server", () => Results.Json(new { version = typeof(ServerData).Assembly.GetName().Version!.ToString(), licenseKey = (string)data.Config()["licenseKey"] }));

api.MapGet("/clientsettings", (HttpRequest request, HttpResponse response) =>
{
    var json = (data.Config()["clientSettings"] ?? new JsonObject()).ToJsonString();
    var etag = $"\"{Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json)))[..16]}\"";
    response.Headers.ETag = etag;
    return request.Headers.IfNoneMatch == etag ? Results.StatusCode(304) : Results.Text(json, "application/json");
});

api.MapGet("/environments", () => Results.Json(data.Devices().Select(d => new
{
    environmentId = (string)d["environmentId"],
    displayName = (string)d["displayName"],
    lastUpdateTime = (DateTimeOffset)d["lastUpdateTime"]
})));

// Publishes a device, new or taken over: its name and the timelines it publishes; its data stays.
api.MapPut("/environments/{id:guid}", (Guid id, JsonObject body) => data.UpdateDevice(id, true, device =>
{
    device["displayName"] = (string)body["displayName"];
    device["timelines"] = body["timelines"]?.DeepClone() ?? new JsonArray();
}));

// A timeline's activities as the device has them now; they replace what the server held for that timeline.
api.MapPut("/environments/{id:guid}/timelines", (Guid id, JsonObject body) =>
{
    var activities = body["activities"]?.AsArray() ?? new JsonArray();
    if (activities.Any(a => (DateTimeOffset)a["end"] <= (DateTimeOffset)a["start"]))
        return ServerData.Error(400, "InvalidActivity", "An activity ends before it starts.");
    return data.UpdateDevice(id, false, device =>
    {
        var timelines = device["timelineData"] as JsonObject ?? (JsonObject)(device["timelineData"] = new JsonObject());
        timelines[(string)body["publishKey"]] = new JsonObject { ["schemaName"] = (string)body["schemaName"], ["activities"] = activities.DeepClone() };
    });
});

api.MapGet("/environments/{id:guid}/screenshots", (Guid id) => data.Device(id) == null
    ? ServerData.DeviceNotFound()
    : Results.Json(Directory.Exists(data.ScreenshotDir(id)) ? Directory.GetFiles(data.ScreenshotDir(id)).Select(Path.GetFileName) : []));

api.MapPut("/environments/{id:guid}/screenshots/{name}", async (Guid id, string name, HttpRequest request) =>
{
    if (data.Device(id) == null)
        return ServerData.DeviceNotFound();
    if (name != Path.GetFileName(name) || name.StartsWith('.'))
        return ServerData.Error(400, "InvalidName", "The screenshot name is not a file name.");
    Directory.CreateDirectory(data.ScreenshotDir(id));
    await using (var file = File.Create(Path.Combine(data.ScreenshotDir(id), name)))
        await request.Body.CopyToAsync(file);
    return Results.Ok();
});

api.MapGet("/tagcombinationlists", () => Results.Text((data.Config()["tagCombinationLists"] ?? new JsonArray()).ToJsonString(), "application/json"));

// The public services.
app.MapGet("/version", (string product) => data.Config()["latestVersions"]?[product] is JsonNode version
    ? Results.Json(new { version = (string)version })
    : ServerData.Error(404, "UnknownProduct", $"No version of {product} is published."));

app.MapPost("/errorReports/save", async (HttpRequest request) =>
{
    var report = await new StreamReader(request.Body).ReadToEndAsync();
    try
    {
        System.Xml.Linq.XDocument.Parse(report);
    }
    catch (System.Xml.XmlException e)
    {
        return ServerData.Error(400, "InvalidReport", e.Message);
    }
    var dir = Directory.CreateDirectory(Path.Combine(data.Folder, "errorReports")).FullName;
    await File.WriteAllTextAsync(Path.Combine(dir, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.xml"), report);
    return Results.Ok();
});

app.MapGet("/errorCodes/{code}", (string code) => data.Config()["errorCodes"]?[code] is JsonObject help
    ? Results.Text(help.ToJsonString(), "application/json")
    : ServerData.Error(404, "UnknownErrorCode", $"There is no help for {code}."));

app.MapGet("/.well-known/openid-configuration", (HttpRequest request) => Results.Json(oidc.Discovery(Issuer(request))));
app.MapGet("/.well-known/jwks", () => Results.Json(oidc.Keys()));
app.MapGet("/connect/authorize", (HttpRequest request) => oidc.Authorize(request.Query));
app.MapPost("/connect/token", async (HttpRequest request) => oidc.Token(await request.ReadFormAsync(), Issuer(request)));

// The licence service: it issues no licence, to anyone.
app.MapPost("/licenses", () => ServerData.Error(403, "LicenseRefused", "This licence service issues no licences."));

app.Start();
Console.WriteLine($"Server stand-in on http://127.0.0.1:{port}/, data in {data.Folder}");
app.WaitForShutdown();

static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";

namespace StubServer
{
    /// <summary>The data folder: config.json (read on every request, so edits apply at once), devices/, screenshots/, errorReports/.</summary>
    public class ServerData
    {
        private readonly object _lock = new();

        public ServerData(string folder)
        {
            Folder = Directory.CreateDirectory(folder).FullName;
            Directory.CreateDirectory(Path.Combine(Folder, "devices"));
        }

        public string Folder { get; }

        public JsonObject Config()
        {
            var path = Path.Combine(Folder, "config.json");
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))!.AsObject() : new JsonObject();
        }

        public JsonNode[] Users() => Config()["users"]?.AsArray().ToArray() ?? [];

        public JsonNode Authenticate(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..].Trim())).Split(':', 2);
            return Users().FirstOrDefault(u => (string)u["userName"] == pair[0] && (string)u["password"] == pair[^1]);
        }

        public IEnumerable<JsonObject> Devices()
            => Directory.GetFiles(Path.Combine(Folder, "devices"), "*.json").Select(f => JsonNode.Parse(File.ReadAllText(f))!.AsObject());

        public JsonObject Device(Guid id)
        {
            var path = DevicePath(id);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))!.AsObject() : null;
        }

        public string ScreenshotDir(Guid id) => Path.Combine(Folder, "screenshots", id.ToString());

        /// <summary>Changes a device and stamps its update time; an unknown device is created only when asked.</summary>
        public IResult UpdateDevice(Guid id, bool create, Action<JsonObject> change)
        {
            lock (_lock)
            {
                var device = Device(id);
                if (device == null && !create)
                    return DeviceNotFound();
                device ??= new JsonObject { ["environmentId"] = id.ToString() };
                change(device);
                device["lastUpdateTime"] = DateTimeOffset.UtcNow;
                File.WriteAllText(DevicePath(id), device.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
                return Results.Ok();
            }
        }

        public static IResult DeviceNotFound() => Error(404, "DeviceNotFound", "The server does not know this device: it may have been deleted.");

        public static IResult Error(int status, string errorCode, string message) => Results.Json(new { errorCode, message }, statusCode: status);

        private string DevicePath(Guid id) => Path.Combine(Folder, "devices", id + ".json");
    }

    /// <summary>
    /// A plain OpenID Connect provider (authorization code with PKCE): it signs in, without asking, the user that the
    /// login hint names, else the first user of config.json; its keys live as long as the process.
    /// </summary>
    public class OidcProvider
    {
        private readonly ServerData _data;
        private readonly RSA _key = RSA.Create(2048);
        private readonly Dictionary<string, (JsonNode User, string ClientId, string RedirectUri, string Nonce, string Challenge)> _codes = new();

        public OidcProvider(ServerData data)
        {
            _data = data;
        }

        public object Discovery(string issuer) => new Dictionary<string, object>
        {
            ["issuer"] = issuer,
            ["authorization_endpoint"] = issuer + "/connect/authorize",
            ["token_endpoint"] = issuer + "/connect/token",
            ["jwks_uri"] = issuer + "/.well-known/jwks",
            ["response_types_supported"] = new[] { "code" },
            ["subject_types_supported"] = new[] { "public" },
            ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
            ["code_challenge_methods_supported"] = new[] { "S256" },
            ["scopes_supported"] = new[] { "openid", "profile", "email", "offline_access" }
        };

        public object Keys()
        {
            var parameters = _key.ExportParameters(false);
            return new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = "1", n = Base64Url.EncodeToString(parameters.Modulus), e = Base64Url.EncodeToString(parameters.Exponent) } } };
        }

        public IResult Authorize(IQueryCollection query)
        {
            string redirectUri = query["redirect_uri"], hint = query["login_hint"];
            if (query["response_type"] != "code" || string.IsNullOrEmpty(redirectUri) || query["code_challenge_method"] != "S256")
                return Results.BadRequest("Only the authorization code flow with PKCE (S256) is served.");
            var users = _data.Users();
            // Any user is signed in without a prompt or password, and a hint that matches no email
            // falls back to the first user. A real OpenID Connect provider asks the user to sign
            // in. The scope is not read, so a request without openid is served too.
            var user = users.FirstOrDefault(u => hint != null && string.Equals((string)u["email"], hint, StringComparison.OrdinalIgnoreCase)) ?? users.FirstOrDefault();
            if (user == null)
                return Results.BadRequest("There is no user to sign in.");
            var code = Guid.NewGuid().ToString("N");
            // A code here stays valid until it is redeemed or the process ends, unlike OAuth
            // codes, which are short-lived.
            lock (_codes)
                _codes[code] = (user, query["client_id"], redirectUri, query["nonce"], query["code_challenge"]);
            // A state parameter is always added, empty when the request had none. OAuth returns
            // state only when the request sent one.
            return Results.Redirect($"{redirectUri}{(redirectUri.Contains('?') ? '&' : '?')}code={code}&state={Uri.EscapeDataString(query["state"].ToString())}");
        }

        public IResult Token(IFormCollection form, string issuer)
        {
            (JsonNode User, string ClientId, string RedirectUri, string Nonce, string Challenge) grant;
            lock (_codes)
            {
                if (form["grant_type"] != "authorization_code" || !_codes.Remove(form["code"].ToString(), out grant))
                    return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            }
            var challenge = Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString())));
            // The form's client_id and any client secret are never checked. In OAuth, the code
            // must also have been issued to the client that redeems it.
            if (form["redirect_uri"] != grant.RedirectUri || challenge != grant.Challenge)
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);

            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new JsonObject
            {
                ["iss"] = issuer, ["aud"] = grant.ClientId, ["sub"] = (string)grant.User["userName"], ["iat"] = now, ["exp"] = now + 3600,
                ["auth_time"] = now, ["nonce"] = grant.Nonce, ["name"] = (string)(grant.User["displayName"] ?? grant.User["userName"]), ["email"] = (string)grant.User["email"]
            };
            return Results.Json(new
            {
                access_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)), token_type = "Bearer", expires_in = 3600, refresh_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
                id_token = Sign(claims)
            });
        }

        private string Sign(JsonObject claims)
        {
            var content = Base64Url.EncodeToString(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\",\"kid\":\"1\"}"))
                          + "." + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(claims.ToJsonString()));
            return content + "." + Base64Url.EncodeToString(_key.SignData(Encoding.ASCII.GetBytes(content), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }
    }
}
