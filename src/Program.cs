using System.Security.Claims;
using BriviRio.Components;
using BriviRio.Data;
using BriviRio.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Components.Endpoints;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework's own files, such as _framework/blazor.web.js, when run from the build output.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddCascadingAuthenticationState();

builder.Services.AddDbContextFactory<AppDbContext>(o =>
    o.UseSqlite(builder.Configuration.GetConnectionString("Default")));
builder.Services.AddIdentity<IdentityUser, IdentityRole>()
    .AddEntityFrameworkStores<AppDbContext>()
    .AddDefaultTokenProviders();
builder.Services.ConfigureApplicationCookie(o => o.LoginPath = "/login");
builder.Services.AddSingleton<IAuthorizationMiddlewareResultHandler, PageAuthorizationResultHandler>();

builder.Services.AddSingleton<ClockService>();
builder.Services.AddScoped<SiteThemeService>();
builder.Services.AddScoped<AdminAlertService>();
builder.Services.AddScoped<ToastService>();
builder.Services.AddScoped<ReturnService>();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
    db.Database.EnsureCreated();
    var roles = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
    if (!await roles.RoleExistsAsync("Admin")) await roles.CreateAsync(new IdentityRole("Admin"));

    // The admin's account comes from the settings Admin:Email and Admin:Password, when both are set.
    var (email, password) = (app.Configuration["Admin:Email"], app.Configuration["Admin:Password"]);
    if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
    {
        var users = scope.ServiceProvider.GetRequiredService<UserManager<IdentityUser>>();
        var admin = await users.FindByEmailAsync(email);
        if (admin == null)
        {
            admin = new IdentityUser { UserName = email, Email = email };
            var created = await users.CreateAsync(admin, password);
            if (!created.Succeeded)
                throw new InvalidOperationException("Admin account: " + string.Join(" ", created.Errors.Select(e => e.Description)));
        }
        if (!await users.IsInRoleAsync(admin, "Admin")) await users.AddToRoleAsync(admin, "Admin");
    }
}

app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();

// The files stored with a return, for the customer whose return it is and for the admin.
app.MapGet("/returns/{kind:regex(^(photo|label|proof)$)}/{id:int}",
    async (string kind, int id, ClaimsPrincipal user, ReturnService returns) =>
        await returns.FindFileAsync(kind, id, user) is { } file
            ? Results.File(file.Path, file.ContentType)
            : Results.NotFound())
    .RequireAuthorization();

app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

public partial class Program;

/// <summary>
/// Pages check their own [Authorize] in Routes: a signed-out visitor is sent to sign in by
/// RedirectToLogin, and a signed-in user without the role sees "Access denied". Other endpoints
/// get the usual challenge or forbid.
/// </summary>
internal sealed class PageAuthorizationResultHandler : IAuthorizationMiddlewareResultHandler
{
    private readonly AuthorizationMiddlewareResultHandler usual = new();

    public Task HandleAsync(RequestDelegate next, HttpContext context, AuthorizationPolicy policy,
        PolicyAuthorizationResult authorizeResult) =>
        context.GetEndpoint()?.Metadata.GetMetadata<ComponentTypeMetadata>() != null
            ? next(context)
            : usual.HandleAsync(next, context, policy, authorizeResult);
}
