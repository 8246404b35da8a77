using System.Security.Claims;
using System.Security.Cryptography;
using BriviRio.Data;
using BriviRio.Models;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;

namespace BriviRio.Services;

/// <summary>
/// A customer's returns: requesting one, the message thread, the answer to a gift voucher offer,
/// and the stored photos, waybills and proofs of payment.
/// </summary>
public class ReturnService(IDbContextFactory<AppDbContext> dbf, ClockService clock, IConfiguration cfg,
    IWebHostEnvironment env)
{
    /// <summary>Days after the order is placed during which a return can be requested.</summary>
    public const int ReturnDays = 30;

    private sealed record StoredFile(string? FileName, string Owner);

    public static bool CanReturnStatus(OrderStatus status) => status == OrderStatus.Delivered;

    /// <summary>Why the order can't be returned as a whole, or null when it can.</summary>
    public static string? WholeOrderBlockReason(Order order) => order.Items.Any(i => i.WasOnSale)
        ? "Sale items can't be returned, so this order can't be returned as a whole. You can still choose its other items."
        : null;

    /// <summary>
    /// The returns folder: Returns:FilesPath, under the content root by default. It never lies under
    /// wwwroot, where every file is served to anyone.
    /// </summary>
    private string FilesPath
    {
        get
        {
            var path = Path.GetFullPath(cfg["Returns:FilesPath"] is { Length: > 0 } p ? p : "App_Data/returns",
                env.ContentRootPath);
            if (env.WebRootPath != null && (path + "/").StartsWith(Path.GetFullPath(env.WebRootPath) + "/"))
                throw new InvalidOperationException("Returns:FilesPath must not be under wwwroot.");
            return path;
        }
    }

    /// <summary>The customer's orders, newest first, with their items and promotions.</summary>
    public async Task<List<Order>> CustomerOrdersAsync(string? userId)
    {
        await using var db = await dbf.CreateDbContextAsync();
        return await db.Orders.Include(o => o.Items).Include(o => o.Promotions).AsSplitQuery()
            .Where(o => o.UserId == userId).OrderByDescending(o => o.CreatedUtc).ToListAsync();
    }

    public async Task<List<ReturnRequest>> CustomerReturnsAsync(string? userId)
    {
        await using var db = await dbf.CreateDbContextAsync();
        return await db.ReturnRequests.Include(r => r.Order).Include(r => r.Items).Include(r => r.Messages)
            .Include(r => r.Photos).Include(r => r.History).AsSplitQuery()
            .Where(r => r.UserId == userId).ToListAsync();
    }

    /// <summary>The ids of the admin's messages that the customer hasn't read, which are now marked read.</summary>
    public async Task<HashSet<int>> TakeNewAdminMessageIdsAsync(string? userId)
    {
        await using var db = await dbf.CreateDbContextAsync();
        var ids = await db.ReturnMessages.Where(m => m.FromAdmin && !m.IsRead && m.ReturnRequest!.UserId == userId)
            .Select(m => m.Id).ToListAsync();
        await db.ReturnMessages.Where(m => ids.Contains(m.Id)).ExecuteUpdateAsync(s => s.SetProperty(m => m.IsRead, true));
        return ids.ToHashSet();
    }

    /// <summary>How many of each line of the order can still be returned: rejected requests give theirs back.</summary>
    public async Task<Dictionary<int, int>> RemainingAsync(Order order)
    {
        await using var db = await dbf.CreateDbContextAsync();
        var returned = await db.ReturnItems
            .Where(i => i.ReturnRequest!.OrderId == order.Id && i.ReturnRequest.Status != ReturnStatus.Rejected)
            .GroupBy(i => i.OrderItemId).Select(g => new { g.Key, Quantity = g.Sum(i => i.Quantity) })
            .ToDictionaryAsync(g => g.Key, g => g.Quantity);
        return order.Items.ToDictionary(i => i.Id, i => i.Quantity - returned.GetValueOrDefault(i.Id));
    }

    /// <summary>
    /// Makes a return request of the chosen quantities by order line, or of everything left on the
    /// order, with its photos. Gives the request, or the reason it was refused.
    /// </summary>
    public async Task<(ReturnRequest? Request, string? Error)> CreateAsync(string? userId, int orderId,
        bool entireOrder, IReadOnlyDictionary<int, int> quantities, string? reason, string? notes,
        IReadOnlyList<ReturnPhotoUpload> photos)
    {
        await using var db = await dbf.CreateDbContextAsync();
        var order = await db.Orders.Include(o => o.Items).FirstOrDefaultAsync(o => o.Id == orderId && o.UserId == userId);
        if (order == null) return (null, "Order not found.");
        if (!CanReturnStatus(order.Status)) return (null, "Only delivered orders can be returned.");
        if (clock.UtcNow > order.CreatedUtc.AddDays(ReturnDays))
            return (null, $"Returns can only be requested within {ReturnDays} days of ordering.");
        if (string.IsNullOrWhiteSpace(reason)) return (null, "Please choose a reason for the return.");

        var left = await RemainingAsync(order);
        var chosen = (entireOrder ? left : quantities).Where(q => q.Value > 0).ToList();
        if (chosen.Count == 0) return (null, "Please choose at least one item to return.");
        var request = new ReturnRequest
        {
            OrderId = order.Id, UserId = order.UserId, Status = ReturnStatus.Requested, IsEntireOrder = entireOrder,
            Reason = reason.Trim(), Notes = string.IsNullOrWhiteSpace(notes) ? null : notes.Trim(),
        };
        foreach (var (itemId, quantity) in chosen)
        {
            var item = order.Items.FirstOrDefault(i => i.Id == itemId);
            if (item == null) return (null, "That item isn't on this order.");
            if (item.WasOnSale) return (null, $"{item.ProductName} was bought on sale, and sale items can't be returned.");
            if (quantity > left[itemId]) return (null, $"Only {left[itemId]} of {item.ProductName} can still be returned.");
            request.Items.Add(new ReturnItem
                { OrderItemId = item.Id, Quantity = quantity, ProductName = item.ProductName, UnitPrice = item.UnitPrice });
        }
        request.RefundAmount = request.Items.Sum(i => i.Quantity * i.UnitPrice);
        request.History.Add(new ReturnHistory { Text = "Return requested" });

        do request.ReturnNumber = "RT-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
        while (await db.ReturnRequests.AnyAsync(r => r.ReturnNumber == request.ReturnNumber));

        Directory.CreateDirectory(FilesPath);
        foreach (var photo in photos)
        {
            var fileName = Guid.NewGuid().ToString("N") + photo.Ext;
            await File.WriteAllBytesAsync(Path.Combine(FilesPath, fileName), photo.Bytes);
            request.Photos.Add(new ReturnPhoto { FileName = fileName, OriginalName = photo.Name });
        }
        db.ReturnRequests.Add(request);
        await db.SaveChangesAsync();
        return (request, null);
    }

    /// <summary>Adds the customer's message to the return's thread. Gives the error text, or null.</summary>
    public async Task<string?> AddMessageAsync(int returnId, string body, string? userId)
    {
        if (string.IsNullOrWhiteSpace(body)) return "Please write a message.";
        body = body.Trim();
        if (body.Length > 1000) return "Messages can be up to 1,000 characters.";
        await using var db = await dbf.CreateDbContextAsync();
        if (!await db.ReturnRequests.AnyAsync(r => r.Id == returnId && r.UserId == userId))
            return "Return request not found.";
        db.ReturnMessages.Add(new ReturnMessage { ReturnRequestId = returnId, Body = body });
        await db.SaveChangesAsync();
        return null;
    }

    /// <summary>The customer's answer to a gift voucher offer in place of a refund.</summary>
    public async Task<(bool Ok, ReturnRequest? Request, string? Error)> RespondToOfferAsync(int returnId,
        string? userId, bool accept)
    {
        await using var db = await dbf.CreateDbContextAsync();
        var request = await db.ReturnRequests.FirstOrDefaultAsync(r => r.Id == returnId && r.UserId == userId);
        if (request == null) return (false, null, "Return request not found.");
        if (request.VoucherOffer != VoucherOfferStatus.Offered)
            return (false, request, "There is no gift voucher offer waiting on this return.");
        request.VoucherOffer = accept ? VoucherOfferStatus.Accepted : VoucherOfferStatus.Declined;
        request.History.Add(new ReturnHistory
        {
            Text = accept ? "Customer chose a gift voucher" : "Customer chose a refund to the original payment method"
        });
        await db.SaveChangesAsync();
        return (true, request, null);
    }

    /// <summary>
    /// A return's stored photo, waybill ("label") or proof of payment, for the customer whose return
    /// it is or an admin; null for anyone else or when there is no file.
    /// </summary>
    public async Task<(string Path, string ContentType)?> FindFileAsync(string kind, int id, ClaimsPrincipal user)
    {
        await using var db = await dbf.CreateDbContextAsync();
        var file = kind switch
        {
            "photo" => await db.ReturnPhotos.Where(p => p.Id == id)
                .Select(p => new StoredFile(p.FileName, p.ReturnRequest!.UserId)).FirstOrDefaultAsync(),
            "label" => await db.ReturnRequests.Where(r => r.Id == id)
                .Select(r => new StoredFile(r.LabelFileName, r.UserId)).FirstOrDefaultAsync(),
            "proof" => await db.ReturnRequests.Where(r => r.Id == id)
                .Select(r => new StoredFile(r.ProofFileName, r.UserId)).FirstOrDefaultAsync(),
            _ => null,
        };
        if (string.IsNullOrEmpty(file?.FileName)) return null;
        if (!user.IsInRole("Admin") && file.Owner != user.FindFirstValue(ClaimTypes.NameIdentifier)) return null;
        var path = Path.Combine(FilesPath, Path.GetFileName(file.FileName));
        if (!File.Exists(path)) return null;
        return (path, new FileExtensionContentTypeProvider().TryGetContentType(path, out var type)
            ? type : "application/octet-stream");
    }
}
