using BriviRio.Models;
using Microsoft.AspNetCore.Components;

namespace BriviRio.Components.Shared;

/// <summary>
/// An order summary card - order number, status badge, date, total, track and payment links, and
/// (expandable) the item list and payment/shipping details.
/// </summary>
public partial class OrderCard
{
    /// <summary>
    /// Required; the card reads it on every render, so a null order fails as soon as the card
    /// renders.
    /// </summary>
    [Parameter, EditorRequired] public Order Order { get; set; } = null!;

    /// <summary>Start expanded?</summary>
    [Parameter] public bool StartExpanded { get; set; }

    /// <summary>No header row and no toggle, with the details always shown; for listing orders alongside their returns.</summary>
    [Parameter] public bool Compact { get; set; }

    /// <summary>Offer return requests on the expanded details. On by default.</summary>
    [Parameter] public bool ShowReturns { get; set; } = true;

    private bool expanded;
    /// <summary>
    /// Amount the customer actually paid: order total less any gift voucher, e.g. 500 - 150 = 350.
    /// VAT is worked out from this.
    /// </summary>
    private decimal Cash => Order.Total - Order.VoucherApplied;

    /// <summary>
    /// Copied once at start, so changing StartExpanded later does not collapse or open a card
    /// already shown.
    /// </summary>
    protected override void OnInitialized() => expanded = StartExpanded;

    internal static string StatusClass(OrderStatus status) => status switch
    {
        OrderStatus.Pending => "text-bg-warning",
        OrderStatus.Cancelled => "text-bg-secondary",
        OrderStatus.Delivered => "text-bg-success",
        _ => "text-bg-primary",
    };
}
