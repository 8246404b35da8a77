/*
 * Tests the customer's side of a return. A reply from the return card is checked for the
 * empty-message error and for trimming, and it must count as unread for the admin. A gift voucher
 * offer must be answerable only by the return's owner, and only while the offer is still waiting.
 */
using BriviRio.Components.Pages;
using BriviRio.Models;
using BriviRio.Services;
using Bunit;
using Microsoft.EntityFrameworkCore;
using static BriviRio.Tests.ShopFactory;

namespace BriviRio.Tests;

[Collection("shop")]
public class ReturnCardTests(ShopFactory shop)
{
    [Fact]
    public async Task CustomerRepliesFromTheReturnCard()
    {
        var (user, _) = await shop.UserAsync();
        var request = NewReturn(NewOrder(user, OrderStatus.Delivered, Item("Vase", 1, 250m)));
        await shop.AddAsync(request);
        using var ctx = shop.Bunit(user);
        var page = ctx.Render<MyReturns>();
        var card = $"#return-{request.Id}";
        page.WaitForElement(card);

        // Sending an empty box gives the same text AddMessageAsync returns for a blank body.
        await page.Find($"{card} .input-group button").ClickAsync(new());
        Assert.Equal("Please write a message.", page.Find($"{card} [role=alert]").TextContent);
        // The surrounding spaces are trimmed before saving, as the stored Body below shows.
        page.Find($"{card} .input-group input").Change("  Is my refund on its way?  ");
        await page.Find($"{card} .input-group button").ClickAsync(new());

        page.WaitForAssertion(() => Assert.Contains("Is my refund on its way?", page.Find($"{card} .msg.from-me").TextContent));
        var saved = await shop.Db(db => db.ReturnMessages.SingleAsync(m => m.ReturnRequestId == request.Id));
        // A customer's message is saved with FromAdmin and IsRead both false, which is what
        // AdminAlertService counts as unread.
        Assert.Equal(("Is my refund on its way?", false, false), (saved.Body, saved.FromAdmin, saved.IsRead));
        var alerts = shop.Service<AdminAlertService>();
        await alerts.RefreshAsync();
        // The count covers every return in the database, so the test only checks that it is above
        // zero.
        Assert.True(alerts.Current.UnreadCustomerMessages > 0);
    }

    [Fact]
    public async Task VoucherOfferIsAnsweredOnceAndOnlyByItsCustomer()
    {
        var (user, _) = await shop.UserAsync();
        var (other, _) = await shop.UserAsync();
        var order = NewOrder(user, OrderStatus.Delivered, Item("Vase", 1, 250m));
        var (accepted, declined, none) = (NewReturn(order), NewReturn(order), NewReturn(order));
        (accepted.VoucherOffer, declined.VoucherOffer) = (VoucherOfferStatus.Offered, VoucherOfferStatus.Offered);
        await shop.AddAsync(accepted, declined, none);
        var returns = shop.Service<ReturnService>();

        // Another user's id matches no row under the owner filter, so that user gets the same
        // error as for a missing return.
        Assert.Equal("Return request not found.", (await returns.RespondToOfferAsync(accepted.Id, other, true)).Error);
        Assert.True((await returns.RespondToOfferAsync(accepted.Id, user, true)).Ok);
        Assert.True((await returns.RespondToOfferAsync(declined.Id, user, false)).Ok);
        const string noOffer = "There is no gift voucher offer waiting on this return.";
        // Once accepted, the offer is no longer Offered, so a second answer is refused and the
        // first one stands.
        Assert.Equal(noOffer, (await returns.RespondToOfferAsync(accepted.Id, user, false)).Error);
        // A return that was never offered a voucher refuses any answer.
        Assert.Equal(noOffer, (await returns.RespondToOfferAsync(none.Id, user, true)).Error);

        var saved = await shop.Db(db => db.ReturnRequests.Include(r => r.History)
            .Where(r => r.OrderId == order.Id).OrderBy(r => r.Id).ToListAsync());
        // Ordering by Id gives the three returns in the order they were added.
        Assert.Equal([VoucherOfferStatus.Accepted, VoucherOfferStatus.Declined, VoucherOfferStatus.None], saved.Select(r => r.VoucherOffer));
        Assert.Equal("Customer chose a gift voucher", saved[0].History.Single().Text);
        Assert.Equal("Customer chose a refund to the original payment method", saved[1].History.Single().Text);
    }
}
