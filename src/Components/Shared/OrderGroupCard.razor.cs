using BriviRio.Models;
using Microsoft.AspNetCore.Components;

namespace BriviRio.Components.Shared;

/// <summary>
/// An order in an accordion: its summary row (number, status, date, amount, return count) opens onto
/// the compact order card and its return requests, newest first; a return that needs the customer's
/// attention starts open.
/// </summary>
public partial class OrderGroupCard : ComponentBase
{
    [Parameter, EditorRequired] public Order Order { get; set; } = null!;
    /// <summary>
    /// Return requests for this order; empty shows a count of zero and no return list.
    /// </summary>
    [Parameter] public List<ReturnRequest> Returns { get; set; } = [];
    /// <summary>
    /// Passed through untouched to every return card below.
    /// </summary>
    [Parameter] public HashSet<int> NewIds { get; set; } = [];
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Completed and any later statuses fall through to the success colour.
    /// </summary>
    private static string StatusClass(ReturnStatus s) => s switch
    {
        ReturnStatus.Requested => "text-bg-warning",
        ReturnStatus.Approved => "text-bg-primary",
        ReturnStatus.Rejected => "text-bg-danger",
        ReturnStatus.Received => "text-bg-info",
        _ => "text-bg-success",
    };
}
