/*
 * Renders an order card to check its status badge, pay link and VAT line. It also renders the
 * customer's returns page to check that an admin message is marked new only once, is saved as
 * read, and opens its return.
 */
using BriviRio.Components.Pages;
using BriviRio.Components.Shared;
using BriviRio.Models;
using Bunit;
using Microsoft.EntityFrameworkCore;
using static BriviRio.Tests.ShopFactory;

namespace BriviRio.Tests;

[Collection("shop")]
public class OrderTests(ShopFactory shop)
{
    [Fact]
    public void OrderCardShowsTheOrderAndOpensItsDetails()
    {
        // Two at 57.50 make 115.00, and the VAT inside 115.00 is 15.00, which is the figure
        // checked below.
        var order = NewOrder("someone", OrderStatus.Pending, Item("Protea bouquet", 2, 57.50m));
        using var ctx = shop.Bunit("someone");

        var card = ctx.Render<OrderCard>(p => p.Add(c => c.Order, order));
        Assert.Contains(order.OrderNumber, card.Find("strong").TextContent);
        Assert.Equal("badge text-bg-warning", card.Find(".badge").ClassName);
        Assert.NotNull(card.Find($"a[href='/pay/{order.OrderNumber}']"));
        // The details stay out of the markup until the button is clicked.
        Assert.Empty(card.FindAll(".order-details"));
        card.Find("button").Click();
        Assert.Contains("Includes R15.00 VAT.", card.Find(".order-details").TextContent);

        order.Status = OrderStatus.Delivered;
        // Once the order is delivered, the card no longer offers a pay link.
        Assert.Empty(ctx.Render<OrderCard>(p => p.Add(c => c.Order, order)).FindAll("a[href^='/pay/']"));
    }

    [Fact]
    public async Task ReturnsPageFlagsNewAdminMessagesOnceAndOpensTheirReturn()
    {
        var (user, _) = await shop.UserAsync();
        var order = NewOrder(user, OrderStatus.Delivered, Item("Vase", 1, 250m));
        var request = NewReturn(order);
        request.Messages.Add(new ReturnMessage { FromAdmin = true, Body = "Please send a photo." });
        var quiet = NewReturn(order);
        await shop.AddAsync(request, quiet);
        using var ctx = shop.Bunit(user);

        var page = ctx.Render<MyReturns>();
        page.WaitForAssertion(() => Assert.Contains("New", page.Find($"#return-{request.Id} .msg-list").TextContent));
        Assert.True(page.Find($"#return-{request.Id}").Closest("details")!.HasAttribute("open"));
        // A return with no new admin message stays closed.
        Assert.False(page.Find($"#return-{quiet.Id}").Closest("details")!.HasAttribute("open"));
        // Rendering the page once has already saved the admin message as read.
        Assert.True(await shop.Db(db => db.ReturnMessages.Where(m => m.ReturnRequestId == request.Id).AllAsync(m => m.IsRead)));

        var again = ctx.Render<MyReturns>();
        // So a second render finds nothing new to flag.
        again.WaitForAssertion(() => Assert.DoesNotContain("New", again.Find($"#return-{request.Id} .msg-list").TextContent));
    }
}
