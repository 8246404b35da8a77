/*
 * Tests the return survey page and its rating control with bUnit. Each page test seeds a survey
 * with a random token, tied to a new return on an empty order, and renders the page for that
 * token. The tests cover a full submission stored on the survey's row, validation messages when
 * answers are missing, the notes shown for unknown or already completed links, and the rating
 * control reporting the number picked.
 */
using BriviRio.Components.Pages;
using BriviRio.Components.Shared;
using BriviRio.Models;
using Bunit;
using Microsoft.EntityFrameworkCore;
using static BriviRio.Tests.ShopFactory;

namespace BriviRio.Tests;

[Collection("shop")]
public class SurveyTests(ShopFactory shop)
{
    /// <summary>
    /// Passing a completion time seeds a survey that has already been answered; otherwise it is
    /// open.
    /// </summary>
    private async Task<ReturnSurvey> SurveyAsync(DateTime? completedUtc = null)
    {
        var survey = new ReturnSurvey
        {
            Token = Guid.NewGuid().ToString("N"), CompletedUtc = completedUtc,
            ReturnRequest = NewReturn(NewOrder("someone", OrderStatus.Delivered)),
        };
        await shop.AddAsync(survey);
        return survey;
    }

    [Fact]
    public async Task CompleteSurveyIsSavedOnItsRow()
    {
        var survey = await SurveyAsync();
        using var ctx = shop.Bunit();
        var page = ctx.Render<ReturnSurveyPage>(p => p.Add(c => c.Token, survey.Token));
        page.WaitForElement("form");

        // Radio ids combine the question name with the value, so this picks 4 for product quality.
        page.Find("#product-quality-4").Change(true);
        page.Find("#description-accuracy-2").Change(true);
        page.Find("#value-for-money-3").Change(true);
        page.Find("#main-issue").Change("Wrong item");
        page.Find("#buy-again-yes").Change("yes");
        page.Find("#would-recommend-9").Change(true);
        // The spaces around the text are expected to be trimmed when it is saved.
        page.Find("#comments").Change(" Lovely flowers, wrong colour. ");
        await page.Find("form").SubmitAsync();

        page.WaitForAssertion(() => Assert.Contains("Thank you", page.Markup));
        var saved = await shop.Db(db => db.ReturnSurveys.SingleAsync(s => s.Id == survey.Id));
        Assert.Equal((4, 2, 3, "Wrong item", true, 9, "Lovely flowers, wrong colour."),
            (saved.ProductQuality, saved.DescriptionAccuracy, saved.ValueForMoney, saved.MainIssue, saved.WouldBuyAgain,
                saved.WouldRecommend, saved.Comments));
        Assert.NotNull(saved.CompletedUtc);
    }

    [Fact]
    public async Task UnansweredQuestionsShowTheirMessagesAndNothingIsSaved()
    {
        var survey = await SurveyAsync();
        using var ctx = shop.Bunit();
        var page = ctx.Render<ReturnSurveyPage>(p => p.Add(c => c.Token, survey.Token));
        page.WaitForElement("form");
        // Only one of six required questions is answered, so the other five each show their
        // message.
        page.Find("#product-quality-5").Change(true);
        await page.Find("form").SubmitAsync();

        var messages = page.FindAll(".validation-message").Select(m => m.TextContent).ToList();
        // The messages are expected in the order the questions appear on the form.
        Assert.Equal(["Please tell us how accurate the description was.", "Please rate the value for money.",
            "Please choose the main reason for the return.", "Please tell us if you would buy from us again.",
            "Please tell us how likely you are to recommend us."], messages);
        // A failed submission leaves the survey unanswered, so it can still be completed later.
        Assert.Null((await shop.Db(db => db.ReturnSurveys.SingleAsync(s => s.Id == survey.Id))).CompletedUtc);
    }

    [Fact]
    public async Task UnknownAndCompletedLinksShowTheirNotes()
    {
        var done = await SurveyAsync(DateTime.UtcNow);
        using var ctx = shop.Bunit();
        var unknown = ctx.Render<ReturnSurveyPage>(p => p.Add(c => c.Token, "no-such-token"));
        unknown.WaitForAssertion(() => Assert.Contains("This survey link isn't valid.", unknown.Markup));
        // Both pages render in the same context, each with its own token.
        var completed = ctx.Render<ReturnSurveyPage>(p => p.Add(c => c.Token, done.Token));
        completed.WaitForAssertion(() => Assert.Contains("Thanks - you've already completed this survey.", completed.Markup));
    }

    [Fact]
    public void RatingQuestionReportsThePickedNumber()
    {
        // A plain bUnit context without the shop's services is enough to render this control.
        using var ctx = new BunitContext();
        int? picked = null;
        var question = ctx.Render<RatingQuestion>(p => p.Add(c => c.Name, "q").Add(c => c.Legend, "How likely?")
            .Add(c => c.Min, 0).Add(c => c.Max, 10).Add(c => c.Value, 3).Add(c => c.ValueChanged, v => picked = v));
        // Min 0 to Max 10 inclusive gives 11 choices.
        Assert.Equal(11, question.FindAll("input[type=radio]").Count);
        Assert.True(question.Find("#q-3").HasAttribute("checked"));
        // Choosing 7 must raise ValueChanged with 7, since the picked variable is set only there.
        question.Find("#q-7").Change(true);
        Assert.Equal(7, picked);
    }
}
