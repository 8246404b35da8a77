/*
 * Defines the stored records and small value types behind returns, loyalty rewards, shipping
 * quotes, site pages and settings, stock changes, store options and the return survey form. A
 * ReturnRequest is the parent of a return: its items, messages, photos and history rows each point
 * back to it through ReturnRequestId and are held in its lists. The attribute limits on the
 * classes cap string lengths and number ranges, and the SurveyForm messages are what a customer
 * sees when a field is missing or out of range.
 */
using System.ComponentModel.DataAnnotations;

namespace BriviRio.Models;

public record RenderedEmail(string Subject, string Html, string Text);

public class ReturnHistory
{
    public int Id { get; set; }
    public int ReturnRequestId { get; set; }
    public ReturnRequest? ReturnRequest { get; set; }

    [MaxLength(300)] public string Text { get; set; } = "";
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;
}

public class ReturnItem
{
    public int Id { get; set; }
    public int ReturnRequestId { get; set; }
    public ReturnRequest? ReturnRequest { get; set; }

    public int OrderItemId { get; set; }
    public OrderItem? OrderItem { get; set; }

    public int Quantity { get; set; }
    /// <summary>
    /// The product name and unit price are kept on the return line itself, next to the OrderItem
    /// link, so the line carries its own values.
    /// </summary>
    [MaxLength(150)] public string ProductName { get; set; } = "";
    public decimal UnitPrice { get; set; }
}

public class ReturnMessage
{
    public int Id { get; set; }
    public int ReturnRequestId { get; set; }
    public ReturnRequest? ReturnRequest { get; set; }

    public bool FromAdmin { get; set; }
    [MaxLength(1000)] public string Body { get; set; } = "";
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Only unread messages from an admin count towards NeedsCustomerAttention; unread customer
    /// messages do not.
    /// </summary>
    public bool IsRead { get; set; }
}

/// <summary>
/// Holds an upload's raw bytes with its name and extension; ReturnPhoto keeps a FileName of at most
/// 80 characters apart from the OriginalName of up to 200.
/// </summary>
public record ReturnPhotoUpload(string Name, string Ext, byte[] Bytes);

public class ReturnPhoto
{
    public int Id { get; set; }
    public int ReturnRequestId { get; set; }
    public ReturnRequest? ReturnRequest { get; set; }

    [MaxLength(80)] public string FileName { get; set; } = "";
    [MaxLength(200)] public string OriginalName { get; set; } = "";
    public DateTime UploadedUtc { get; set; } = DateTime.UtcNow;
}

public class ReturnRequest
{
    public int Id { get; set; }
    [MaxLength(30)] public string ReturnNumber { get; set; } = "";

    public int OrderId { get; set; }
    public Order? Order { get; set; }
    public string UserId { get; set; } = "";

    [MaxLength(80)] public string Reason { get; set; } = "";
    [MaxLength(1000)] public string? Notes { get; set; }
    public ReturnStatus Status { get; set; }
    public decimal RefundAmount { get; set; }
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

    // Full-order (or full-remaining) return vs line selection.
    public bool IsEntireOrder { get; set; }
    // Has admin confirmed the goods are back in stock?
    public bool Restocked { get; set; }
    [MaxLength(1000)] public string? AdminNote { get; set; }

    // Refund-type decision: original payment method vs admin-approved gift voucher.
    public VoucherOfferStatus VoucherOffer { get; set; }
    public DateTime? VoucherOfferedUtc { get; set; }
    [MaxLength(30)] public string? RefundVoucherCode { get; set; }

    [MaxLength(80)] public string? LabelFileName { get; set; }
    [MaxLength(200)] public string? LabelOriginalName { get; set; }
    [MaxLength(80)] public string? ProofFileName { get; set; }
    [MaxLength(200)] public string? ProofOriginalName { get; set; }

    public List<ReturnItem> Items { get; set; } = new();
    public List<ReturnMessage> Messages { get; set; } = new();
    public List<ReturnPhoto> Photos { get; set; } = new();
    public List<ReturnHistory> History { get; set; } = new();

    /// <summary>
    /// Only Accepted and Offered get voucher wording; every other VoucherOffer value reads as a
    /// refund to the original payment method.
    /// </summary>
    public string RefundTypeText => VoucherOffer switch
    {
        VoucherOfferStatus.Accepted => "Gift voucher",
        VoucherOfferStatus.Offered => "Gift voucher offered (awaiting customer)",
        _ => "Original payment method"
    };

    /// <summary>
    /// True while a voucher offer awaits the customer or any admin message is unread. If Messages
    /// was not filled, it stays the empty list from its initialiser, so only the voucher check can
    /// make this true.
    /// </summary>
    public bool NeedsCustomerAttention =>
        VoucherOffer == VoucherOfferStatus.Offered || Messages.Any(m => m.FromAdmin && !m.IsRead);
}

public class ReturnSurvey
{
    public int Id { get; set; }
    public int ReturnRequestId { get; set; }
    public ReturnRequest? ReturnRequest { get; set; }

    [MaxLength(40)] public string Token { get; set; } = "";
    public DateTime SentUtc { get; set; } = DateTime.UtcNow;
    public DateTime? CompletedUtc { get; set; }

    /// <summary>
    /// The answers are nullable here, unlike the required fields on SurveyForm.
    /// </summary>
    public int? ProductQuality { get; set; }
    public int? DescriptionAccuracy { get; set; }
    public int? ValueForMoney { get; set; }
    [MaxLength(60)] public string? MainIssue { get; set; }
    public bool? WouldBuyAgain { get; set; }
    public int? WouldRecommend { get; set; }
    [MaxLength(1500)] public string? Comments { get; set; }
}

public class RewardTier
{
    public int Id { get; set; }
    [Required, StringLength(80)] public string Name { get; set; } = "";
    public PromoType RewardType { get; set; } = PromoType.AmountOff;
    [StringLength(200)] public string? Description { get; set; }
    public RewardMode Mode { get; set; }
    [Range(0, 100000)] public decimal Value { get; set; }
    [Range(0, 1000000)] public decimal MinOrder { get; set; }
    /// <summary>
    /// The range starts at 1, so a tier can never be free in petals; new tiers cost 250 unless set.
    /// </summary>
    [Range(1, 10000000)] public int PetalCost { get; set; } = 250;
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// NormalPrice defaults to 0 when a caller leaves it out.
/// </summary>
public record ShippingQuote(string Key, string Carrier, string Service, decimal Price, string Eta, bool IsFree,
    decimal NormalPrice = 0m);

public class SitePage
{
    public int Id { get; set; }
    [MaxLength(60)] public string Slug { get; set; } = "";
    [Required, StringLength(120)] public string Title { get; set; } = "";
    [Required] public string Body { get; set; } = ""; // HTML
    public DateTime UpdatedUtc { get; set; } = DateTime.UtcNow;
}

public class SiteSetting
{
    /// <summary>
    /// The key is the primary key, so each setting name has a single row, and its value is capped
    /// at 400 characters.
    /// </summary>
    [Key, MaxLength(60)] public string Key { get; set; } = "";
    [MaxLength(400)] public string Value { get; set; } = "";
}

public record SpinResult(string Message, int Petals, string VoucherCode);

public class StockMovement
{
    public int Id { get; set; }
    public int ProductId { get; set; }
    public Product? Product { get; set; }
    public int Delta { get; set; } // +stock in, -write-off/order deduction
    [MaxLength(200)] public string Reason { get; set; } = "";
    /// <summary>
    /// Nullable, so a movement can be saved without naming a user.
    /// </summary>
    [MaxLength(120)] public string? ByUser { get; set; }
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;
}

public class StoreOptions
{
    public string BaseUrl { get; set; } = "https://localhost:7001";
    public string OriginProvince { get; set; } = "Gauteng";
    public decimal FreeShippingThreshold { get; set; } = 1000m;
    /// <summary>
    /// The rate is a fraction: 0.15 on a 200 amount gives 30.
    /// </summary>
    public decimal VatRate { get; set; } = 0.15m;
}

public class SurveyForm
{
    /// <summary>
    /// An unanswered rating binds as 0, which is outside 1 to 5, so this message is shown.
    /// </summary>
    [Range(1, 5, ErrorMessage = "Please rate the product quality.")]
    public int ProductQuality { get; set; }

    [Range(1, 5, ErrorMessage = "Please tell us how accurate the description was.")]
    public int DescriptionAccuracy { get; set; }

    [Range(1, 5, ErrorMessage = "Please rate the value for money.")]
    public int ValueForMoney { get; set; }

    [Required(ErrorMessage = "Please choose the main reason for the return.")]
    public string MainIssue { get; set; } = "";

    /// <summary>
    /// Held as a string here, unlike the bool? used on ReturnSurvey.
    /// </summary>
    [Required(ErrorMessage = "Please tell us if you would buy from us again.")]
    public string? WouldBuyAgain { get; set; }

    /// <summary>
    /// Nullable with Required, so a missing answer fails validation; there is no range check, so
    /// any integer is accepted.
    /// </summary>
    [Required(ErrorMessage = "Please tell us how likely you are to recommend us.")]
    public int? WouldRecommend { get; set; }

    [StringLength(1500, ErrorMessage = "Please keep your comments under 1,500 characters.")]
    public string? Comments { get; set; }
}
