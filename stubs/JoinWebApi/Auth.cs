// Stand-in for the Auth0 sign-in service (not rebuilt, played plainly): OIDC discovery, an authorize page with a
// form for an e-mail, code flow with PKCE, RS256 tokens signed with a key made at start, userinfo and /v2/logout.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace JoinWebApi;

public static class TokenIssuer
{
    public const string RoleClaim = ClaimTypes.Role;
    public const string Audience = "joinweb-api";
    public static readonly RsaSecurityKey Key = new(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
    public static string[] QuataNiaEmails { get; set; } = [];

    public static string Sub(string email) =>
        "auth0|" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant())))[..24];

    public static Dictionary<string, object> Claims(string email, string? name) => new()
    {
        ["sub"] = Sub(email),
        ["email"] = email,
        ["name"] = string.IsNullOrWhiteSpace(name) ? email.Split('@')[0] : name,
        [RoleClaim] = QuataNiaEmails.Contains(email, StringComparer.OrdinalIgnoreCase)
            ? new List<string> { "UtenteRegistrato", "QuataNia" } : new List<string> { "UtenteRegistrato" }
    };

    /// <summary>An access token for the API stand-in, as the sign-in gives it to the app.</summary>
    public static string CreateAccessToken(string email, string? name = null) => Create(Claims(email, name), Audience);

    internal static string Create(Dictionary<string, object> claims, string audience, string issuer = "http://localhost:5080") =>
        new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = issuer,
            Audience = audience,
            Claims = claims,
            Expires = DateTime.UtcNow.AddHours(8),
            SigningCredentials = new SigningCredentials(Key, SecurityAlgorithms.RsaSha256)
        });
}

public static class Auth
{
    private record Grant(string Email, string Name, string? Challenge, string? Nonce, string ClientId);

    private const string SessionCookie = "signin_session";
    private static readonly ConcurrentDictionary<string, Grant> _codes = new();
    private static readonly ConcurrentDictionary<string, Grant> _sessions = new();

    private static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";

    private static string? Get(IDictionary<string, string> p, string key) => p.TryGetValue(key, out var v) && v != "" ? v : null;

    public static void MapAuth(this WebApplication app)
    {
        // The issuer is the bare scheme and host, without the trailing slash that Auth0 issuers
        // carry.
        app.MapGet("/.well-known/openid-configuration", (HttpRequest r) => Results.Json(new Dictionary<string, object>
        {
            ["issuer"] = Base(r),
            ["authorization_endpoint"] = Base(r) + "/authorize",
            ["token_endpoint"] = Base(r) + "/oauth/token",
            ["userinfo_endpoint"] = Base(r) + "/userinfo",
            ["jwks_uri"] = Base(r) + "/.well-known/jwks.json",
            ["end_session_endpoint"] = Base(r) + "/v2/logout",
            ["response_types_supported"] = new[] { "code" },
            ["subject_types_supported"] = new[] { "public" },
            ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
            ["code_challenge_methods_supported"] = new[] { "S256" },
            ["scopes_supported"] = new[] { "openid", "profile", "email" }
        }));

        app.MapGet("/.well-known/jwks.json", () =>
        {
            var p = TokenIssuer.Key.Rsa.ExportParameters(false);
            return Results.Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = TokenIssuer.Key.KeyId,
                n = Base64UrlEncoder.Encode(p.Modulus), e = Base64UrlEncoder.Encode(p.Exponent) } } });
        });

        app.MapGet("/authorize", (HttpRequest r) =>
        {
            var p = r.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
            if (Get(p, "prompt") != "none")
                return Results.Content(Form(p, null), "text/html; charset=utf-8");
            return r.Cookies[SessionCookie] is string sid && _sessions.TryGetValue(sid, out var s)
                ? Issue(p, s.Email, s.Name)
                : Back(p, new() { ["error"] = "login_required" });
        });

        app.MapPost("/authorize", async (HttpContext c) =>
        {
            var p = (await c.Request.ReadFormAsync()).ToDictionary(q => q.Key, q => q.Value.ToString());
            // Any address containing an @ signs in with no password, no other check and no account
            // list, where Auth0 authenticates the user before it gives a code.
            string? email = Get(p, "email")?.Trim();
            if (email == null || !email.Contains('@'))
                return Results.Content(Form(p, "Indicare un indirizzo e-mail."), "text/html; charset=utf-8");
            string name = (string)TokenIssuer.Claims(email, Get(p, "name"))["name"];
            string sid = Guid.NewGuid().ToString("N");
            _sessions[sid] = new Grant(email, name, null, null, "");
            c.Response.Cookies.Append(SessionCookie, sid, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax });
            return Issue(p, email, name);
        });

        app.MapPost("/oauth/token", async (HttpRequest r) =>
        {
            var f = await r.ReadFormAsync();
            // Only the grant type, the code and, when a challenge was sent, the PKCE verifier are
            // checked here; client_id, client secret and redirect_uri are not compared, unlike
            // Auth0's token endpoint.
            if (f["grant_type"] != "authorization_code" || !_codes.TryRemove(f["code"].ToString(), out var g)
                || g.Challenge != null && g.Challenge != Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(f["code_verifier"].ToString()))))
                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
            var idClaims = TokenIssuer.Claims(g.Email, g.Name);
            if (g.Nonce != null) idClaims["nonce"] = g.Nonce;
            return Results.Json(new
            {
                access_token = TokenIssuer.Create(TokenIssuer.Claims(g.Email, g.Name), TokenIssuer.Audience, Base(r)),
                id_token = TokenIssuer.Create(idClaims, g.ClientId, Base(r)),
                token_type = "Bearer",
                expires_in = 8 * 3600,
                scope = "openid profile email"
            });
        });

        app.MapMethods("/userinfo", ["GET", "POST"], (ClaimsPrincipal u) =>
            Results.Json(TokenIssuer.Claims(u.FindFirstValue("email")!, u.FindFirstValue("name")))).RequireAuthorization();

        app.MapGet("/v2/logout", (HttpContext c) =>
        {
            if (c.Request.Cookies[SessionCookie] is string sid) _sessions.TryRemove(sid, out _);
            c.Response.Cookies.Delete(SessionCookie);
            var q = c.Request.Query;
            // Any returnTo is followed, where Auth0 redirects only to URLs listed among the
            // application's allowed logout URLs.
            string? to = q["returnTo"].FirstOrDefault() ?? q["post_logout_redirect_uri"].FirstOrDefault();
            if (to == null) return Results.Content("Disconnesso.");
            return Results.Redirect(q["state"].FirstOrDefault() is string state ? QueryHelpers.AddQueryString(to, "state", state) : to);
        });
    }

    /// <summary>
    /// The code is issued for whatever redirect_uri and client_id the request carries, where Auth0
    /// redirects only to callback URLs registered for the application.
    /// </summary>
    private static IResult Issue(Dictionary<string, string> p, string email, string name)
    {
        string code = Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(24));
        _codes[code] = new Grant(email, name, Get(p, "code_challenge"), Get(p, "nonce"), Get(p, "client_id") ?? "");
        return Back(p, new() { ["code"] = code });
    }

    private static IResult Back(Dictionary<string, string> p, Dictionary<string, string?> answer)
    {
        if (Get(p, "state") is string state) answer["state"] = state;
        return Get(p, "redirect_uri") is string uri
            ? Results.Redirect(QueryHelpers.AddQueryString(uri, answer))
            : Results.BadRequest("redirect_uri mancante");
    }

    private static string Form(Dictionary<string, string> p, string? error)
    {
        var sb = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Accesso</title></head><body>"
            + "<h1>Accesso</h1><p>Servizio di accesso sostitutivo per prove: basta l'indirizzo e-mail.</p><form method=\"post\" action=\"authorize\">");
        foreach (var (k, v) in p.Where(x => x.Key is not ("email" or "name")))
            sb.Append($"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(k)}\" value=\"{WebUtility.HtmlEncode(v)}\">");
        if (error != null) sb.Append($"<p style=\"color:red\">{error}</p>");
        sb.Append($"<p><label>E-mail <input type=\"email\" name=\"email\" required autofocus value=\"{WebUtility.HtmlEncode(Get(p, "email"))}\"></label></p>"
            + $"<p><label>Nome <input type=\"text\" name=\"name\" value=\"{WebUtility.HtmlEncode(Get(p, "name"))}\"></label></p>"
            + "<p><button type=\"submit\">Accedi</button></p></form></body></html>");
        return sb.ToString();
    }
}
