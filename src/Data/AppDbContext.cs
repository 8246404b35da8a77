/*
 * Maps the shop's entities onto the database alongside ASP.NET Core Identity's tables. It exposes
 * one set per entity and adds unique indexes on the numbers and tokens that identify orders,
 * returns and surveys.
 */
using BriviRio.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace BriviRio.Data;

/// <summary>The shop's database: Identity's tables and the shop's own.</summary>
public class AppDbContext(DbContextOptions<AppDbContext> options) : IdentityDbContext<IdentityUser>(options)
{
    /// <summary>
    /// Each property calls Set&lt;T&gt;() afresh, so the context keeps no extra state for these
    /// sets.
    /// </summary>
    public DbSet<Order> Orders => Set<Order>();
    public DbSet<OrderItem> OrderItems => Set<OrderItem>();
    public DbSet<OrderPromotion> OrderPromotions => Set<OrderPromotion>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<ReturnRequest> ReturnRequests => Set<ReturnRequest>();
    public DbSet<ReturnItem> ReturnItems => Set<ReturnItem>();
    public DbSet<ReturnMessage> ReturnMessages => Set<ReturnMessage>();
    public DbSet<ReturnPhoto> ReturnPhotos => Set<ReturnPhoto>();
    public DbSet<ReturnHistory> ReturnHistory => Set<ReturnHistory>();
    public DbSet<ReturnSurvey> ReturnSurveys => Set<ReturnSurvey>();
    public DbSet<SiteSetting> SiteSettings => Set<SiteSetting>();

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // The base call must run first because it configures Identity's tables and keys.
        base.OnModelCreating(builder);
        builder.Entity<Order>().HasIndex(o => o.OrderNumber).IsUnique();
        // The unique index backs up ReturnService's loop that redraws a return number until it is
        // unused, should two requests pick the same one at once.
        builder.Entity<ReturnRequest>().HasIndex(r => r.ReturnNumber).IsUnique();
        builder.Entity<ReturnSurvey>().HasIndex(s => s.Token).IsUnique();
    }
}
