namespace BriviRio.Models;

/// <summary>
/// The outcome of an egg prize.
/// </summary>
public record EggPrizeResult(EggPrizeKind Kind, string Title, string Message, string? VoucherCode);
