using System.ComponentModel.DataAnnotations;

namespace BriviRio.Models;

public class GiftVoucher
{
    public int Id { get; set; }

    // The code a customer quotes at the till. Generated, not typed, so its format is
    // ours to choose.
    [MaxLength(30)] public string Code { get; set; } = "";

    // What the card is worth when it is made. Stays put even after Balance goes to
    // zero, so the history shows what the card cost rather than what was left on it.
    public decimal Amount { get; set; }

    // Starts at Amount and counts down on each redemption.
    public decimal Balance { get; set; }

    // The login that bought it. Not keyed to a name or email, so a card one person
    // bought cannot be topped up by running another purchase against the same name.
    public string? PurchaserId { get; set; }
    [MaxLength(120)] public string SenderName { get; set; } = "";

    [MaxLength(120)] public string RecipientName { get; set; } = "";
    /// <summary>
    /// Optional; a card can exist with only a recipient name.
    /// </summary>
    [MaxLength(200)] public string? RecipientEmail { get; set; }

    [MaxLength(500)] public string? Message { get; set; }

    // The order this card was bought for, when there was one to look up — null rather
    // than a dangling number when the card came from somewhere there is no order.
    [MaxLength(30)] public string? OrderNumber { get; set; }

    /// <summary>
    /// IsActive and RevokedUtc are separate fields, so both need checking when deciding if a card
    /// can be spent.
    /// </summary>
    public bool IsActive { get; set; }
    public DateTime? RevokedUtc { get; set; }
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

    // When the recipient first opened the link in the email. Not what stops the card
    // being used — that is RevokedUtc. Null until the link is opened once.
    public DateTime? RecipientViewedUtc { get; set; }

    // Null until the order is confirmed.
    public DateTime? ExpiresUtc { get; set; }

    /// <summary>
    /// Concurrency token: two redemptions racing on the same card make the second save fail instead
    /// of both lowering Balance from the same starting value.
    /// </summary>
    [Timestamp] public byte[]? RowVersion { get; set; }
}
