/*
 * Tests the return flow end to end: a customer returning chosen lines with a photo from the
 * rendered order card, the service refusing requests that break its rules, and return files served
 * over HTTP only to the order's owner. Each test seeds its own user and orders through the shared
 * ShopFactory. Rows are written straight to the database, and requests go through either bUnit
 * components, the resolved ReturnService, or signed-in HTTP clients. The refusal test moves the
 * shared test clock and restores it in a finally block so later tests see normal time.
 */
using BriviRio.Components.Shared;
using BriviRio.Models;
using BriviRio.Services;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using static BriviRio.Tests.ShopFactory;

namespace BriviRio.Tests;

[Collection("shop")]
public class ReturnTests(ShopFactory shop)
{
    /// <summary>
    /// Fixed bytes used as the photo content and compared byte for byte with what ends up on disk
    /// or is served back.
    /// </summary>
    private static readonly byte[] Png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];

    [Fact]
    public async Task CustomerReturnsChosenLinesWithAPhotoFromTheOrderCard()
    {
        var (user, _) = await shop.UserAsync();
        // Three lines: 3 bouquets at 100, one vase at 250, and a card at 20 that was on sale, so
        // the order mixes returnable and sale lines.
        var order = NewOrder(user, OrderStatus.Delivered,
            Item("Protea bouquet", 3, 100m), Item("Vase", 1, 250m), Item("Card", 1, 20m, onSale: true));
        await shop.AddAsync(order);
        using var ctx = shop.Bunit(user);

        var card = ctx.Render<OrderCard>(p => p.Add(c => c.Order, order).Add(c => c.StartExpanded, true));
        card.WaitForElement("form.order-returns");
        // The test expects no whole-order checkbox here; the sale card is what blocks returning
        // this order as a whole.
        Assert.Empty(card.FindAll($"#ret-all-{order.Id}"));
        var quantities = card.FindAll("input[type=number]");
        // Only two quantity inputs for three lines, so the sale line gets none.
        Assert.Equal(2, quantities.Count);
        // Returning 2 of the 3 bouquets gives the refund checked below: 2 × 100 = 200.
        quantities[0].Change(2);
        card.Find("select").Change("Damaged on arrival");
        card.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "crack.png", contentType: "image/png"));
        await card.Find("form").SubmitAsync();

        var saved = await shop.Db(db => db.ReturnRequests.Include(r => r.Items).Include(r => r.Photos).Include(r => r.History)
            .SingleAsync(r => r.OrderId == order.Id));
        Assert.Equal((ReturnStatus.Requested, 200m, "Return requested"), (saved.Status, saved.RefundAmount, saved.History[0].Text));
        Assert.Equal(("Protea bouquet", 2, 100m), (saved.Items[0].ProductName, saved.Items[0].Quantity, saved.Items[0].UnitPrice));
        // The saved photo row holds a file name inside the shop's files folder, and the bytes
        // there must match the upload exactly.
        Assert.Equal(Png, await File.ReadAllBytesAsync(Path.Combine(shop.FilesPath, saved.Photos.Single().FileName)));
        // After saving, the first right-aligned cell is expected to read 1, which is 3 ordered
        // minus the 2 now held by this request.
        card.WaitForAssertion(() => Assert.Equal("1", card.Find("form.order-returns tbody td.text-end").TextContent));
    }

    [Fact]
    public async Task ReturnRequestsThatBreakTheRulesAreRefused()
    {
        var (user, _) = await shop.UserAsync();
        var (other, _) = await shop.UserAsync();
        var order = NewOrder(user, OrderStatus.Delivered, Item("Protea bouquet", 1, 100m), Item("Card", 1, 20m, onSale: true));
        var shipped = NewOrder(user, OrderStatus.Shipped, Item("Vase", 1, 250m));
        // Both orders are saved in one call so their item ids exist before they are read below.
        await shop.AddAsync(order, shipped);
        var returns = shop.Service<ReturnService>();
        var (protea, card) = (order.Items[0].Id, order.Items[1].Id);
        // Sends one line with the given quantity and keeps only the Error text, which is null when
        // the request is accepted.
        async Task<string?> Refusal(string who, Order o, int itemId, int quantity, string reason = "Other", bool all = false) =>
            (await returns.CreateAsync(who, o.Id, all, new Dictionary<int, int> { [itemId] = quantity }, reason, null, [])).Error;

        // Another user's order is reported as not found, which gives away nothing about whether it
        // exists.
        Assert.Equal("Order not found.", await Refusal(other, order, protea, 1));
        Assert.Equal("Only delivered orders can be returned.", await Refusal(user, shipped, shipped.Items[0].Id, 1));
        Assert.Equal("Please choose a reason for the return.", await Refusal(user, order, protea, 1, reason: " "));
        Assert.Equal("Please choose at least one item to return.", await Refusal(user, order, protea, 0));
        // One bouquet was ordered, so asking for 2 is refused and the message names what is left.
        Assert.Equal("Only 1 of Protea bouquet can still be returned.", await Refusal(user, order, protea, 2));
        Assert.Contains("sale items can't be returned", await Refusal(user, order, card, 1));
        // Even with the whole-order flag and no quantities, the sale card still blocks the
        // request.
        Assert.Contains("sale items can't be returned", await Refusal(user, order, protea, 0, all: true));
        Assert.Contains("as a whole", ReturnService.WholeOrderBlockReason(order));
        // Moves the clock to one day past the return window, as an ISO round-trip string; the
        // finally block resets it because every test in the collection shares this factory.
        shop.SetClock(order.CreatedUtc.AddDays(ReturnService.ReturnDays + 1).ToString("O"));
        try { Assert.Equal("Returns can only be requested within 30 days of ordering.", await Refusal(user, order, protea, 1)); }
        finally { shop.SetClock(""); }

        // A rejected request gives its items back; any other holds them.
        var first = await returns.CreateAsync(user, order.Id, false, new Dictionary<int, int> { [protea] = 1 }, "Other", null, []);
        Assert.Equal("Only 0 of Protea bouquet can still be returned.", await Refusal(user, order, protea, 1));
        // Rejects the first request directly in the database, bypassing the service, to show that
        // a rejected request no longer holds its bouquet.
        await shop.Db(db => db.ReturnRequests.Where(r => r.Id == first.Request!.Id)
            .ExecuteUpdateAsync(s => s.SetProperty(r => r.Status, ReturnStatus.Rejected)));
        Assert.Null(await Refusal(user, order, protea, 1));
    }

    [Fact]
    public async Task ReturnFilesAreServedToTheirOwnerOnly()
    {
        var (user, email) = await shop.UserAsync();
        var order = NewOrder(user, OrderStatus.Delivered, Item("Vase", 1, 250m));
        var request = NewReturn(order);
        request.LabelFileName = $"{Guid.NewGuid():N}.pdf";
        request.Photos.Add(new ReturnPhoto { FileName = $"{Guid.NewGuid():N}.png" });
        // The return and its order are added together through the navigation, so the files below
        // are written by hand to match the stored names.
        await shop.AddAsync(request);
        await File.WriteAllBytesAsync(Path.Combine(shop.FilesPath, request.Photos[0].FileName), Png);
        await File.WriteAllTextAsync(Path.Combine(shop.FilesPath, request.LabelFileName), "%PDF-1.4");

        // The owner's client signs in and does not follow redirects, so status codes and headers
        // can be read directly.
        var owner = await shop.ClientAsync(email);
        var photo = await owner.GetAsync($"/returns/photo/{request.Photos[0].Id}");
        Assert.Equal("image/png", photo.Content.Headers.ContentType?.MediaType);
        Assert.Equal(Png, await photo.Content.ReadAsByteArrayAsync());
        Assert.Equal("application/pdf", (await owner.GetAsync($"/returns/label/{request.Id}")).Content.Headers.ContentType?.MediaType);
        // No proof file was set on this request, so that route returns 404.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await owner.GetAsync($"/returns/proof/{request.Id}")).StatusCode);

        var stranger = await shop.ClientAsync((await shop.UserAsync()).Email);
        // A different signed-in user gets 404 rather than a refusal, so the photo's existence is
        // not revealed.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await stranger.GetAsync($"/returns/photo/{request.Photos[0].Id}")).StatusCode);
        var signedOut = await (await shop.ClientAsync()).GetAsync($"/returns/label/{request.Id}");
        // A signed-out request is redirected to the login page instead of being served.
        Assert.StartsWith("/login?", ShopFactory.Target(signedOut));
    }
}
