/*
 * Checks the admin area. /admin should send a signed-out visitor to sign in and show a customer a
 * denial. AdminNav should flag low stock and show the test clock in SAST. The dashboard should
 * chart what customers paid per SAST day and the orders in each status. BarChart should size its
 * columns and bars from the largest value.
 */
using BriviRio.Components.Pages;
using BriviRio.Components.Shared;
using BriviRio.Models;
using Bunit;
using static BriviRio.Tests.ShopFactory;

namespace BriviRio.Tests;

[Collection("shop")]
public class AdminTests(ShopFactory shop)
{
    [Fact]
    public async Task AdminPageSendsVisitorsToSignInAndDeniesCustomers()
    {
        var anonymous = await shop.ClientAsync();
        var res = await anonymous.GetAsync("/admin");
        // PageAuthorizationResultHandler leaves page endpoints to the page itself, and the
        // redirect carries the escaped path as returnUrl.
        Assert.Equal("/login?returnUrl=%2Fadmin", ShopFactory.Target(res));

        var customer = await shop.ClientAsync((await shop.UserAsync()).Email);
        // A signed-in user without the Admin role gets the page's denial text rather than a forbid
        // response.
        Assert.Contains("<h1>Access denied</h1>", await customer.GetStringAsync("/admin"));
        var admin = await shop.ClientAsync((await shop.UserAsync("Admin")).Email);
        Assert.Contains("<h1>Dashboard</h1>", await admin.GetStringAsync("/admin"));
    }

    [Fact]
    public async Task AdminNavMarksWhatNeedsAttentionAndShowsTheTestClock()
    {
        // A new factory is used instead of the shared one, so the counts and the clock come only
        // from the rows added here.
        using var fresh = new ShopFactory();
        fresh.SetClock("2026-03-01T10:00:00Z");
        // Stock equal to the threshold counts as low stock. The order is Shipped, not Paid, so it
        // isn't counted as new.
        await fresh.AddAsync(new Product { Name = "Protea", Stock = 2, LowStockThreshold = 2 },
            NewOrder("someone", OrderStatus.Shipped));
        using var ctx = fresh.Bunit();

        var nav = ctx.Render<AdminNav>();
        nav.WaitForAssertion(() => Assert.Contains("stock needs attention", nav.Markup));
        Assert.DoesNotContain("new orders", nav.Markup);
        Assert.Contains("Test clock is ON.", nav.Markup);
        // 10:00 UTC shows as 12:00 because Fmt adds two hours for SAST.
        Assert.Contains("1 Mar 2026 12:00", nav.Markup);
    }

    [Fact]
    public async Task DashboardChartsWhatCustomersPaidEachSastDayAndOrdersByStatus()
    {
        using var fresh = new ShopFactory();
        fresh.SetClock("2026-03-10T12:00:00Z");
        Order At(OrderStatus status, string createdUtc, decimal total, decimal voucher = 0m)
        {
            var o = NewOrder("someone", status);
            (o.CreatedUtc, o.Total, o.VoucherApplied) = (DateTime.Parse(createdUtc).ToUniversalTime(), total, voucher);
            return o;
        }
        await fresh.AddAsync(
            At(OrderStatus.Delivered, "2026-03-09T23:30:00Z", 500m, 150m), // 10 Mar in SAST
            At(OrderStatus.Paid, "2026-02-25T08:00:00Z", 40m),
            At(OrderStatus.Pending, "2026-03-10T08:00:00Z", 100m),
            At(OrderStatus.Cancelled, "2026-03-10T08:00:00Z", 100m),
            At(OrderStatus.Shipped, "2026-02-24T08:00:00Z", 70m)); // before the 14 days
        using var ctx = fresh.Bunit();

        var page = ctx.Render<AdminDashboard>();
        // Waits until the status chart has values, which means the dashboard's data has loaded.
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindComponents<BarChart>()[1].Instance.Values));
        var sales = page.FindComponents<BarChart>()[0].Instance;
        // Fourteen SAST days that end on the clock's date of 10 Mar begin on 25 Feb.
        Assert.Equal(("25 Feb", "10 Mar", 14), (sales.Labels[0], sales.Labels[^1], sales.Labels.Count));
        // The last day holds 500 less the 150 voucher, which is 350. The first day holds the Paid
        // order's 40. Pending and Cancelled orders add nothing, and the Shipped order falls before
        // the window, so the sum is 390.
        Assert.Equal((40m, 350m, 390m), (sales.Values[0], sales.Values[^1], sales.Values.Sum()));
        // There is one order in each of the five statuses.
        Assert.Equal([1m, 1m, 1m, 1m, 1m], page.FindComponents<BarChart>()[1].Instance.Values);
    }

    [Fact]
    public void BarChartDrawsColumnsBarsAndAPlaceholder()
    {
        using var ctx = new BunitContext();
        var columns = ctx.Render<BarChart>(p => p
            .Add(c => c.Labels, ["a", "b"]).Add(c => c.Values, [50m, 200m]).Add(c => c.Money, true));
        // Heights scale with the largest value: 200 draws 176, and 50, a quarter of it, draws 44.
        Assert.Equal(["44", "176"], columns.FindAll("rect").Select(r => r.GetAttribute("height")));
        Assert.Equal("b: R200.00", columns.FindAll("rect title")[1].TextContent);

        var bars = ctx.Render<BarChart>(p => p
            .Add(c => c.Labels, ["a", "b"]).Add(c => c.Values, [50m, 200m]).Add(c => c.Horizontal, true));
        // Bar widths are percentages of the largest value, so 50 of 200 gives 25%. The colour
        // matches SiteThemeService.DefaultColour.
        Assert.Equal(["width:25%;background:#A61E4D", "width:100%;background:#A61E4D"],
            bars.FindAll(".hb-bar").Select(b => b.GetAttribute("style")));
        // A chart with no labels or values shows a placeholder instead.
        Assert.Contains("Nothing to show yet.", ctx.Render<BarChart>().Markup);
    }
}
