// Stand-in for the Join Web API server and the Auth0 sign-in (Auth.cs): the API under /api/, computed for the caller
// of the bearer token from an in-memory store (Store.cs) filled at start from seed.json.
using JoinWebApi;
using Microsoft.AspNetCore.Authentication.JwtBearer;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://localhost:5080");
TokenIssuer.QuataNiaEmails = builder.Configuration.GetSection("QuataNiaEmails").Get<string[]>() ?? [];
builder.Services.AddSingleton(_ => Store.Load(builder.Configuration["SeedFile"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.WithOrigins(builder.Configuration["AppOrigin"] ?? "http://localhost:5000")
    .AllowAnyHeader().AllowAnyMethod().AllowCredentials()));
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    o.MapInboundClaims = false;
    o.TokenValidationParameters = new()
    {
        IssuerSigningKey = TokenIssuer.Key,
        ValidateIssuer = false,
        ValidAudience = TokenIssuer.Audience,
        NameClaimType = "name",
        RoleClaimType = TokenIssuer.RoleClaim
    };
});
builder.Services.AddAuthorization();

var app = builder.Build();
app.UseCors();
app.UseAuthentication();
app.UseAuthorization();
app.MapAuth();

var storeLock = new SemaphoreSlim(1);
var api = app.MapGroup("/api").RequireAuthorization().AddEndpointFilter(async (c, next) =>
{
    await storeLock.WaitAsync();
    try { return await next(c); } finally { storeLock.Release(); }
});
api.MapGet("ping", (Store s) => s.LoadError == null ? Results.Ok() : Results.StatusCode(424)).AllowAnonymous();
api.MapUtenti();
api.MapClienti();
api.MapSettori();
api.MapOpere();
api.MapTags();
api.MapGruppiUtenti();
api.MapTeams();
api.MapProgetti();
api.MapAllegati();
api.MapComputo();
api.MapInfoProgetto();
api.MapFoglioDiCalcolo();
api.MapLicenze();
api.MapPermessi();
app.Run();

public partial class Program { }
