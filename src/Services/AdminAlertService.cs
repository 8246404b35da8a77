/*
 * Counts what needs the admin's attention and keeps the latest counts for listeners. RefreshAsync
 * runs four counts on one new context, replaces Current, and only then raises Changed so
 * subscribers redraw from the new values.
 */
using BriviRio.Data;
using BriviRio.Models;
using Microsoft.EntityFrameworkCore;

namespace BriviRio.Services;

public record AdminAlerts(int StockCount, int NewOrders, int PendingReturns, int UnreadCustomerMessages)
{
    public int Total => StockCount + NewOrders + PendingReturns + UnreadCustomerMessages;
}

/// <summary>What needs the admin's attention, for AdminNav's markers.</summary>
public class AdminAlertService(IDbContextFactory<AppDbContext> dbf)
{
    public AdminAlerts Current { get; private set; } = new(0, 0, 0, 0);

    public event Action? Changed;

    public async Task RefreshAsync()
    {
        await using var db = await dbf.CreateDbContextAsync();
        // A product counts as low when its stock equals the threshold too: stock 2 with threshold
        // 2 is flagged.
        Current = new AdminAlerts(
            await db.Products.CountAsync(p => p.Stock <= p.LowStockThreshold),
            await db.Orders.CountAsync(o => o.Status == OrderStatus.Paid),
            await db.ReturnRequests.CountAsync(r => r.Status == ReturnStatus.Requested),
            await db.ReturnMessages.CountAsync(m => !m.FromAdmin && !m.IsRead));
        Changed?.Invoke();
    }
}
