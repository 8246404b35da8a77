using System.ComponentModel.DataAnnotations;

namespace BriviRio.Models;

public enum OrderStatus { Pending, Paid, Shipped, Delivered, Cancelled }

/// <summary>The ways a customer can pay; Fmt.PaymentName gives each its name.</summary>
public enum PaymentMethod { Card, Eft }

/// <summary>
/// An order as the shop's checkout saves it. The checkout is not part of this code, so orders
/// arrive as rows of the Orders table.
/// </summary>
public class Order
{
    public int Id { get; set; }
    [MaxLength(30)] public string OrderNumber { get; set; } = "";
    public string UserId { get; set; } = "";
    [MaxLength(120)] public string? Title { get; set; }
    public OrderStatus Status { get; set; }
    public DateTime CreatedUtc { get; set; } = DateTime.UtcNow;

    public List<OrderItem> Items { get; set; } = new();
    public List<OrderPromotion> Promotions { get; set; } = new();

    public decimal Subtotal { get; set; }
    public decimal Discount { get; set; }
    public decimal ShippingCost { get; set; }
    public decimal Total { get; set; }
    [MaxLength(40)] public string? PromoCode { get; set; }

    // A gift voucher spent on this order, or the voucher this order bought.
    public bool IsVoucherPurchase { get; set; }
    [MaxLength(30)] public string? VoucherCode { get; set; }
    public decimal VoucherApplied { get; set; }

    [MaxLength(120)] public string RecipientName { get; set; } = "";
    [MaxLength(200)] public string Address1 { get; set; } = "";
    [MaxLength(200)] public string? Address2 { get; set; }
    [MaxLength(100)] public string Suburb { get; set; } = "";
    [MaxLength(100)] public string City { get; set; } = "";
    [MaxLength(60)] public string Province { get; set; } = "";
    [MaxLength(10)] public string PostalCode { get; set; } = "";
    [MaxLength(30)] public string Phone { get; set; } = "";
    [MaxLength(60)] public string Carrier { get; set; } = "";
    [MaxLength(60)] public string ShippingService { get; set; } = "";
    [MaxLength(60)] public string? TrackingNumber { get; set; }

    public PaymentMethod PaymentMethod { get; set; }
    public DateTime? PaidUtc { get; set; }
    [MaxLength(80)] public string? PaymentRef { get; set; }
    public int PetalsEarned { get; set; }
}

public class OrderItem
{
    public int Id { get; set; }
    public int OrderId { get; set; }
    [MaxLength(150)] public string ProductName { get; set; } = "";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public bool WasOnSale { get; set; }
    [MaxLength(80)] public string? PromotionName { get; set; }

    public decimal LineTotal => UnitPrice * Quantity;
}

/// <summary>A promotion that was applied to an order.</summary>
public class OrderPromotion
{
    public int Id { get; set; }
    public int OrderId { get; set; }
    [MaxLength(80)] public string PromotionName { get; set; } = "";
}

public class Product
{
    public int Id { get; set; }
    [MaxLength(150)] public string Name { get; set; } = "";
    public int Stock { get; set; }
    public int LowStockThreshold { get; set; }
}

public enum ReturnStatus { Requested, Approved, Rejected, Received, Completed }

public enum VoucherOfferStatus { None, Offered, Accepted, Declined }

// The members below belong to the promotions, rewards and egg sections, which this code doesn't hold.
public enum PromoType { AmountOff }

public enum RewardMode { }

public enum EggPrizeKind { }
