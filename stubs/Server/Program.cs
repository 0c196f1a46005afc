// Stand-in for the client's own server, the Transact balance system, the BuzzAPI identity service
// and the sign-in: it serves the client's files and answers every URL the client calls, from the
// state in memory that MarketState loads from a seed file (setting "Seed", else seed.json beside it).
using System.Net;
using EvlaLio.Stubs.Server;
using Models.API;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddSingleton(MarketState.Load(builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));

var app = builder.Build();
var state = app.Services.GetRequiredService<MarketState>();
SeedUser? SignedIn(HttpContext context) => state.FindUser(context.Request.Cookies["user"]);
IResult AsUser(HttpContext context, Func<SeedUser, IResult> answer) =>
    SignedIn(context) is { } user ? answer(user) : Results.Unauthorized();

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseRouting();

// Sign-in stand-in: a known username is signed in at once, with no password; a cookie carries it.
app.MapGet("/api/auth/login", (HttpContext context, string? username) =>
{
    if (username != null && state.FindUser(username) != null)
    {
        context.Response.Cookies.Append("user", username, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax });
        return Results.Redirect("/marketplace");
    }
    var message = username == null ? "" : $"<p class=\"error\">Unknown user {WebUtility.HtmlEncode(username)}.</p>";
    return Results.Content($"<!DOCTYPE html><html><head><title>Sign in</title></head><body><h3>Sign in</h3>{message}" +
        "<form method=\"get\" action=\"/api/auth/login\"><label>Username <input name=\"username\" /></label> " +
        "<button type=\"submit\">Sign in</button></form></body></html>", "text/html");
});
app.MapGet("/logout", (HttpContext context) =>
{
    context.Response.Cookies.Delete("user");
    return Results.Redirect("/");
});
app.MapGet("/api/auth", (HttpContext context) => AsUser(context, user => Results.Ok()));
app.MapGet("/api/auth/claims", (HttpContext context) => AsUser(context, user =>
{
    var claims = new Dictionary<string, string>
    {
        ["username"] = user.Username,
        ["GTID"] = user.GTID,
        ["pidm"] = user.Pidm,
        ["displayName"] = user.DisplayName
    };
    if (user.IsImpersonating)
        claims["isImpersonating"] = "true";
    return Results.Ok(claims);
}));

app.MapGet("/status/{service}", (string service) =>
    state.Statuses.TryGetValue(service, out var status) ? Results.Text(status) : Results.NotFound());

app.MapGet("/api/Configuration/links", () => state.Settings.Where(s => s.Code.StartsWith("LINK_")).ToList());
app.MapGet("/api/Configuration/{code}", (string code) =>
    state.Settings.FirstOrDefault(s => s.Code == code) is { } setting ? Results.Ok(setting) : Results.NotFound());

app.MapGet("/api/MarketPlace/Plans", () => state.Plans());
app.MapGet("/api/MarketPlace/PurchasedPlans", (HttpContext context) => AsUser(context, user => Results.Ok(state.History(user))));
IResult Buy(SeedUser user, string? termCode, int mealplanID)
{
    var (action, error) = state.Buy(user, termCode, mealplanID);
    return action != null ? Results.Ok(action) : Results.Text(error, statusCode: 400);
}
app.MapPost("/api/MarketPlace/Purchase", (HttpContext context, PurchasePlanRequest request) =>
    AsUser(context, user => Buy(user, request.TermCode, request.MealplanID)));
app.MapPost("/api/MarketPlace/Purchase/{planID:int}", (HttpContext context, int planID) =>
    AsUser(context, user => Buy(user, null, planID)));
app.MapDelete("/api/MarketPlace/Cancel/{id:long}", (HttpContext context, long id) =>
    AsUser(context, user => state.Cancel(user, id) is { } error ? Results.Text(error, statusCode: 400) : Results.Text("ok")));
app.MapPut("/api/MarketPlace/Swap/{id:long}", (HttpContext context, long id) =>
    AsUser(context, user => state.Swap(user, id) is { } error ? Results.Text(error, statusCode: 400) : Results.Text("ok")));

app.MapGet("/api/Transact/StoredValueAccounts", (HttpContext context) => AsUser(context, user => Results.Ok(user.Accounts)));
app.MapGet("/api/Transact/BoardBalances", (HttpContext context) => AsUser(context, user => Results.Ok(state.BoardBalances(user))));

app.MapGet("/api/BuzzApi/CheckEligibility", (string pidm, string termCode) =>
    Results.Text(state.Users.Any(u => u.Pidm == pidm) && state.Terms.Any(t => t.TermCode == termCode) ? "true" : "false"));
app.MapGet("/api/Auth/UpdateUser", (string gtid) =>
    state.Users.Any(u => u.GTID == gtid) ? Results.Ok() : Results.NotFound());
app.MapPost("/apiv3/central.iam.gted.people/read", (BuzzApiRequest request) =>
    state.FindUser(request.username) is { } user ? Results.Ok(new { api_result_data = new { gtGtid = user.GTID } }) : Results.NotFound());

app.MapFallbackToFile("index.html");
app.Run();

record BuzzApiRequest(string username);
