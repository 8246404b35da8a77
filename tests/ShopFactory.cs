/*
 * Hosts the real application for tests on its own database file and returns folder inside a fresh
 * temporary directory. One instance is shared by every test class marked with the shop collection,
 * so tests in that collection run one after another and reuse the same server, database and clock
 * setting. Helpers seed rows through scoped database contexts, create users with a fixed password,
 * sign in HTTP clients by posting the login form, and build bUnit contexts that fall back to the
 * application's own services. The static builders create unsaved orders, lines and returns that
 * tests change before saving them.
 */
using System.Security.Claims;
using System.Text.RegularExpressions;
using BriviRio.Data;
using BriviRio.Models;
using Bunit;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BriviRio.Tests;

/// <summary>
/// The shop as Program.cs joins it, on a database and returns folder of its own. Components are
/// rendered with bUnit on the program's own services.
/// </summary>
public class ShopFactory : WebApplicationFactory<Program>
{
    public const string Password = "Flower#123";
    /// <summary>
    /// Created once per factory instance, so the database file and the return files of all tests in
    /// the collection live side by side here.
    /// </summary>
    public string FilesPath { get; } = Directory.CreateTempSubdirectory("brivirio-").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", $"Data Source={Path.Combine(FilesPath, "shop.db")}");
        builder.UseSetting("Returns:FilesPath", FilesPath);
    }

    /// <summary>
    /// Writes straight into the running configuration; tests pass a round-trip UTC string to move
    /// the clock and reset it when they are done.
    /// </summary>
    public void SetClock(string utc) => Services.GetRequiredService<IConfiguration>()["TestClock:UtcNow"] = utc;

    /// <summary>
    /// Each call resolves from a new scope, so two calls never share a scoped instance such as a
    /// database context.
    /// </summary>
    public T Service<T>() where T : notnull => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    public async Task<T> Db<T>(Func<AppDbContext, Task<T>> query)
    {
        // The scope and its context are disposed once the query finishes, so the query has to load
        // its results before it returns.
        using var scope = Services.CreateScope();
        return await query(scope.ServiceProvider.GetRequiredService<AppDbContext>());
    }

    /// <summary>
    /// Every row is added in a single save; related entities reached through navigations, such as a
    /// return's order, are inserted with it.
    /// </summary>
    public Task AddAsync(params object[] rows) => Db(db => { db.AddRange(rows); return db.SaveChangesAsync(); });

    public async Task<(string Id, string Email)> UserAsync(string? role = null)
    {
        var users = Service<UserManager<IdentityUser>>();
        // A random address keeps users unique across tests that share one database.
        var user = new IdentityUser { UserName = $"{Guid.NewGuid():N}@example.com" };
        user.Email = user.UserName;
        await users.CreateAsync(user, Password);
        if (role != null) await users.AddToRoleAsync(user, role);
        return (user.Id, user.Email);
    }

    /// <summary>Posts the sign-in form as a browser would, antiforgery token included.</summary>
    public static async Task<HttpResponseMessage> SignInAsync(HttpClient client, string email, string password,
        string returnUrl = "/")
    {
        var url = "/login?returnUrl=" + Uri.EscapeDataString(returnUrl);
        var page = await client.GetStringAsync(url);
        // Copies the antiforgery token from the rendered form; if the field is missing, the match
        // gives an empty value.
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" value=\"([^\"]+)\"").Groups[1].Value;
        return await client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["_handler"] = "login", ["__RequestVerificationToken"] = token,
            ["Input.Email"] = email, ["Input.Password"] = password,
        }));
    }

    /// <summary>Where a redirect goes, as a path on this site.</summary>
    public static string? Target(HttpResponseMessage res) =>
        res.Headers.Location is { } to ? (to.IsAbsoluteUri ? to.PathAndQuery : to.OriginalString) : null;

    public async Task<HttpClient> ClientAsync(string? email = null)
    {
        // Redirects are not followed, so tests can read the Location header; the client keeps the
        // sign-in cookie between requests.
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        if (email != null) await SignInAsync(client, email, Password);
        return client;
    }

    public BunitContext Bunit(string? userId = null)
    {
        var ctx = new BunitContext();
        // Components can then resolve any application service that bUnit itself does not register.
        ctx.Services.AddFallbackServiceProvider(Services.CreateScope().ServiceProvider);
        ctx.AddBunitPersistentComponentState();
        var auth = ctx.AddAuthorization();
        if (userId != null)
        {
            auth.SetAuthorized(userId);
            // Sets the name-identifier claim to the user id, which is the value the order tests
            // pass as the owner.
            auth.SetClaims(new Claim(ClaimTypes.NameIdentifier, userId));
        }
        return ctx;
    }

    public static OrderItem Item(string name, int quantity, decimal price, bool onSale = false) =>
        new() { ProductName = name, Quantity = quantity, UnitPrice = price, WasOnSale = onSale };

    public static Order NewOrder(string userId, OrderStatus status, params OrderItem[] items) => new()
    {
        OrderNumber = "BR-" + Guid.NewGuid().ToString("N")[..8], UserId = userId, Status = status,
        CreatedUtc = DateTime.UtcNow.AddDays(-3), Items = items.ToList(),
        Subtotal = items.Sum(i => i.LineTotal), Total = items.Sum(i => i.LineTotal),
    };

    public static ReturnRequest NewReturn(Order order) => new()
    {
        ReturnNumber = "RT-" + Guid.NewGuid().ToString("N")[..8], Order = order, UserId = order.UserId,
        Reason = "Damaged on arrival", RefundAmount = order.Total,
    };
}

/// <summary>
/// Makes xUnit share one ShopFactory across every class in the shop collection and run those
/// classes one after another.
/// </summary>
[CollectionDefinition("shop")]
public class ShopCollection : ICollectionFixture<ShopFactory>;
