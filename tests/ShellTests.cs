/*
 * Checks what the shared page shell and helpers produce: the theme colour stored in the database
 * and the automation-block flag in the login page markup, sign-in error messages and return-URL
 * handling, and the Fmt formatting of rands, local times, dates and the VAT portion.
 */
using BriviRio.Models;
using BriviRio.Services;
using Microsoft.AspNetCore.Hosting;

namespace BriviRio.Tests;

[Collection("shop")]
public class ShellTests(ShopFactory shop)
{
    [Fact]
    public async Task ThemeFromTheDatabaseAndBotBlockReachThePage()
    {
        await shop.AddAsync(new SiteSetting { Key = SiteThemeService.ColourKey, Value = "#123456" });
        var html = await shop.CreateClient().GetStringAsync("/login");
        Assert.Contains("<meta id=\"atu-theme-color\" name=\"theme-color\" content=\"#123456\"", html);
        // The pattern allows no tag between the opening style element and the colour, so the
        // colour has to be inside the theme style itself.
        Assert.Matches("<style id=\"atu-theme\">[^<]*#123456", html);
        Assert.Contains("data-bot-block=\"1\"", html);

        // Starts a separate host with the setting turned off and disposes it afterwards, leaving
        // the shared factory's setting as it was.
        using var open = shop.WithWebHostBuilder(b => b.UseSetting("Security:BlockAutomation", "false"));
        Assert.Contains("data-bot-block=\"0\"", await open.CreateClient().GetStringAsync("/login"));
    }

    [Fact]
    public async Task SignInChecksThePasswordAndReturnsOnlyToThisSite()
    {
        var (_, email) = await shop.UserAsync();
        var client = await shop.ClientAsync();

        var empty = await ShopFactory.SignInAsync(client, "", ShopFactory.Password);
        Assert.Contains("Please enter your email address.", await empty.Content.ReadAsStringAsync());
        var wrong = await ShopFactory.SignInAsync(client, email, "Wrong#123", "/account/orders");
        Assert.Contains("Invalid email or password.", await wrong.Content.ReadAsStringAsync());

        var right = await ShopFactory.SignInAsync(client, email, ShopFactory.Password, "/account/orders");
        Assert.Equal("/account/orders", ShopFactory.Target(right));
        // A protocol-relative address would leave the site, so sign-in sends the user to the root
        // instead.
        var away = await ShopFactory.SignInAsync(client, email, ShopFactory.Password, "//evil.example/");
        Assert.Equal("/", ShopFactory.Target(away));
    }

    [Fact]
    public void FmtShowsRandsSastTimesAndVat()
    {
        Assert.Equal("R1,234.50", Fmt.R(1234.5m));
        // 12:05 UTC shows as 14:05 because South African time is UTC+2.
        Assert.Equal("13 Dec 2026 14:05", Fmt.DateTimeSast(new DateTime(2026, 12, 13, 12, 5, 0, DateTimeKind.Utc)));
        // 22:30 UTC is 00:30 the next day in South Africa, so the date moves forward by one.
        Assert.Equal("14 Dec 2026", Fmt.Date(new DateTime(2026, 12, 13, 22, 30, 0, DateTimeKind.Utc)));
        // From a VAT-inclusive 115, the VAT share is 115 × 15 / 115 = 15.
        Assert.Equal(15.00m, Fmt.VatPortion(115m));
    }
}
