using System.Globalization;
using BriviRio.Models;

namespace BriviRio.Services;

/// <summary>Money, dates and names as the shop shows them. Times are stored in UTC and shown in SAST.</summary>
public static class Fmt
{
    private static readonly CultureInfo CI = CultureInfo.InvariantCulture;
    // South African Standard Time is UTC+2 all year: there is no daylight saving.
    public static readonly TimeSpan Sast = TimeSpan.FromHours(2);
    private static readonly decimal VatRate = new StoreOptions().VatRate;

    /// <summary>Rand: 1234.5 gives "R1,234.50".</summary>
    public static string R(decimal amount) => "R" + amount.ToString("#,0.00", CI);

    public static DateTime ToSast(DateTime utc) => utc + Sast;

    /// <summary>"13 Dec 2026 14:05", in SAST.</summary>
    public static string DateTimeSast(DateTime utc) => ToSast(utc).ToString("d MMM yyyy HH:mm", CI);

    /// <summary>"13 Dec 2026", in SAST.</summary>
    public static string Date(DateTime utc) => ToSast(utc).ToString("d MMM yyyy", CI);

    /// <summary>The VAT inside an amount that includes it: 115.00 gives 15.00.</summary>
    public static decimal VatPortion(decimal amountInclVat) =>
        Math.Round(amountInclVat * VatRate / (1 + VatRate), 2, MidpointRounding.AwayFromZero);

    public static string PaymentName(PaymentMethod method) => method switch
    {
        PaymentMethod.Card => "Card",
        PaymentMethod.Eft => "EFT",
        _ => method.ToString(),
    };
}
