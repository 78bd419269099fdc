// Stand-in for the site's server: its web API for the app (login, registration, forgotten password, terms,
// support mail, init, crash reports, Apple in-app payments) and the pages that the app's web views show.
// It works on its own data: the seed accounts in accounts.json, and what is registered while it runs. It
// logs each request it handles and each mail it would send. Apple in-app payments go to a billing stand-in
// that always answers unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();

var site = new Site(Path.Combine(AppContext.BaseDirectory, "accounts.json"));

app.Use(async (context, next) =>
{
    await next();
    Console.WriteLine($"[site] {context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}");
});

var api = app.MapGroup("/api/{os:regex(^(android|ios)$)}/v1");

api.MapPost("/login", async (HttpContext context) =>
{
    var body = await Site.ReadBody(context);
    lock (site)
    {
        if (body["autoLoginHash"] != null)
        {
            var byHash = site.Accounts.FirstOrDefault(a => a.Hash != null && a.Hash == (string)body["autoLoginHash"]);
            return byHash == null
                ? Site.Error(401, "Az automatikus belépés lejárt, lépj be újra!")
                : Results.Json(new { redirect = Site.Home(context, byHash) });
        }
        Account account;
        if (body["email"] != null)
        {
            account = site.Accounts.FirstOrDefault(a => string.Equals(a.Email, (string)body["email"], StringComparison.OrdinalIgnoreCase));
            if (account == null || account.Password != (string)body["password"])
                return Site.Error(401, "Hibás e-mail cím vagy jelszó!");
        }
        else if (body["googleToken"] != null || body["appleAuthorizationCode"] != null)
        {
            string token = (string)body["googleToken"] ?? (string)body["appleAuthorizationCode"];
            account = site.Accounts.FirstOrDefault(a => !string.IsNullOrEmpty(token) && a.Token == token);
            if (account == null)
                return Site.Error(401, "Ehhez a fiókhoz nem tartozik regisztráció!");
        }
        else
            return Site.Error(400, "Hiányoznak a belépési adatok!");
        account.PushToken = (string)body["pushToken"];
        account.Hash = Site.NewToken();
        Console.WriteLine($"[site] account {account.Id} logged in, push token {account.PushToken}");
        return Results.Json(new { redirect = Site.Home(context, account), autoLoginHash = account.Hash });
    }
});

api.MapPost("/registrationStep1", async (HttpContext context) =>
{
    var body = await Site.ReadBody(context);
    string sex = (string)body["sex"], lookingFor = (string)body["lookingFor"];
    if (!Site.IsGender(sex) || !Site.IsGender(lookingFor))
        return Site.Error(400, "Add meg, ki vagy és kit keresel!");
    string session = Site.NewToken();
    lock (site)
        site.Sessions[session] = (sex, lookingFor);
    context.Response.Cookies.Append("session", session, new CookieOptions { Path = "/" });
    return Results.Json(new { success = true });
});

app.MapPost("/api/v1/registrationStep2", async (HttpContext context) =>
{
    var body = await Site.ReadBody(context);
    string type = (string)body["type"], token = (string)body["token"];
    lock (site)
    {
        string session = context.Request.Cookies["session"];
        if (session == null || !site.Sessions.TryGetValue(session, out var choices))
            return Site.Error(400, "Lejárt a regisztráció, kezdd újra!");
        if (type != "email" && type != "google" && type != "apple")
            return Site.Error(400, "Ismeretlen regisztrációs mód!");
        if (type != "email" && string.IsNullOrEmpty(token))
            return Site.Error(400, "Hiányzik a fiók azonosítója!");
        if (type != "email" && site.Accounts.Any(a => a.Token == token))
            return Site.Error(409, "Ezzel a fiókkal már regisztráltak!");
        site.Sessions.Remove(session);
        var account = new Account
        {
            Id = site.Accounts.Count + 1,
            Token = type == "email" ? null : token,
            Sex = choices.Sex,
            LookingFor = choices.LookingFor,
            PushToken = (string)body["pushToken"],
            Referrer = (string)body["referrerUrl"],
            Hash = Site.NewToken(),
        };
        site.Accounts.Add(account);
        Console.WriteLine($"[site] account {account.Id} registered: {type}, sex {account.Sex}, looking for {account.LookingFor}, push token {account.PushToken}, referrer '{account.Referrer}'");
        return Results.Json(new { redirect = $"{Site.Prefix(context)}/tarskereso/regisztracio/{account.Id}", autoLoginHash = account.Hash });
    }
});

api.MapPost("/forgotPassword", async (HttpContext context) =>
{
    var body = await Site.ReadBody(context);
    string email = (string)body["email"];
    lock (site)
    {
        if (!site.Accounts.Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)))
            return Site.Error(404, "Ezzel az e-mail címmel nincs regisztráció!");
        string token = Site.NewToken();
        site.ResetTokens.Add(token);
        Console.WriteLine($"[site] mail to {email}: új jelszó: https://www.datingsite.example/uj-jelszo/{token}");
        return Results.Json(new { message = $"Elküldtük a levelet a(z) {email} címre, a benne lévő linken adhatsz meg új jelszót." });
    }
});

app.MapGet("/uj-jelszo/{token}", (string token) =>
{
    lock (site)
        return site.ResetTokens.Contains(token) ? Site.Page("Új jelszó megadása") : Results.NotFound();
});

api.MapPost("/getTerms", (HttpContext context) =>
    Results.Json(new { terms = Site.Prefix(context) + "/aszf.html", privacy = Site.Prefix(context) + "/adatvedelem.pdf" }));

app.MapGet("/aszf.html", () => Site.Page("Általános Szerződési Feltételek"));

app.MapGet("/adatvedelem.pdf", () => Results.File(Path.Combine(AppContext.BaseDirectory, "adatvedelem.pdf"), "application/pdf"));

api.MapPost("/szo_gyik", async (HttpContext context) =>
{
    var body = await Site.ReadBody(context);
    if (string.IsNullOrEmpty((string)body["email"]) || string.IsNullOrEmpty((string)body["szoveg"]))
        return Site.Error(400, "Add meg az e-mail címed és az üzeneted!");
    Console.WriteLine($"[site] support mail from {body["email"]} ({body["jelentesoka"]}): {body["targy"]}: {body["szoveg"]}");
    return Results.Json(new { message = "Köszönjük, hamarosan válaszolunk." });
});

api.MapPost("/init", async (HttpContext context) =>
{
    var body = await Site.ReadBody(context);
    Console.WriteLine($"[site] init: {body.ToJsonString()}");
    return Results.Json(new { redirect = Site.Prefix(context) + "/tarskereso/kezdolap" });
});

api.MapPost("/sendCrashReport", async (HttpContext context) =>
{
    var body = await Site.ReadBody(context);
    Console.WriteLine($"[site] crash report: {body["text"]}");
    return Results.Json(new { success = true });
});

// The billing stand-in: no receipt is ever paid.
api.MapPost("/newAppleIap", async (HttpContext context) =>
{
    var body = await Site.ReadBody(context);
    Console.WriteLine($"[site] Apple payment for {body["productId"]}: unpaid");
    return Site.Error(402, "A fizetés nem igazolható, a vásárlás nem jött létre.");
});

app.MapGet("/tarskereso/{**path}", (HttpContext context) => Site.Page(context.Request.Path));

app.Run();

class Account
{
    public int Id { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    /// <summary>The Google token or Apple authorization code that the account was registered with.</summary>
    public string Token { get; set; }
    public string Sex { get; set; }
    public string LookingFor { get; set; }
    public string PushToken { get; set; }
    public string Referrer { get; set; }
    /// <summary>The auto-login hash of the account's last login; a new login replaces it.</summary>
    public string Hash { get; set; }
}

class Site
{
    public Site(string seedFile)
    {
        Accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(seedFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        for (int i = 0; i < Accounts.Count; i++)
            Accounts[i].Id = i + 1;
    }

    public List<Account> Accounts { get; }
    public Dictionary<string, (string Sex, string LookingFor)> Sessions { get; } = new();
    public HashSet<string> ResetTokens { get; } = new();

    public static string Prefix(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}";

    public static string Home(HttpContext context, Account account) => $"{Prefix(context)}/tarskereso/kezdolap?belepett={account.Id}";

    public static bool IsGender(string value) => value == "1" || value == "2";

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public static IResult Error(int status, string message) => Results.Json(new { errors = new { message } }, statusCode: status);

    public static IResult Page(string title)
        => Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1></body></html>", "text/html; charset=utf-8");

    public static async Task<JsonObject> ReadBody(HttpContext context)
    {
        try
        {
            return await JsonNode.ParseAsync(context.Request.Body) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }
}
