/*
 * Shows one return request to the customer: a summary, the reason, the items and photos, download
 * links for any waybill or proof of payment, the team's note, the voucher-or-refund choice, the
 * progress history, the message thread and a reply box. Two actions change data: Send posts the
 * reply text, and Respond records the voucher choice. Each calls ReturnService with the request id
 * and the signed-in user's NameIdentifier claim. On success it shows a toast and raises OnChanged;
 * the card never reloads Request itself, so fresh data has to come back in from the parent. On
 * failure the error text is shown under the reply box. The busy flag disables the buttons while a
 * call is pending.
 */
using BriviRio.Models;
using BriviRio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Security.Claims;

namespace BriviRio.Components.Shared;

public class ReturnCard : ComponentBase
{
    /// <summary>
    /// Must be set before the first render. Items, Photos, History and Messages are all iterated
    /// without null checks, while Order may be null.
    /// </summary>
    [Parameter] [EditorRequired] public ReturnRequest Request { get; set; } = null!;
    /// <summary>
    /// Raised only after a successful send or choice, so the parent can fetch the updated request
    /// and pass it back in.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>Message ids to flag as new, so the customer can spot what has changed since they last looked.</summary>
    [Parameter] public HashSet<int> NewIds { get; set; } = new();
    [Inject] private ToastService Toast { get; set; } = null!;
    [Inject] private ReturnService ReturnsSvc { get; set; } = null!;
    /// <summary>
    /// Dereferenced with ! in UserId, so the card has to sit inside a cascading authentication
    /// state.
    /// </summary>
    [CascadingParameter] private Task<AuthenticationState>? AuthTask { get; set; }

    /// <summary>
    /// draft backs the reply input. error holds the last failure text, and each action clears it
    /// when it starts.
    /// </summary>
    private string draft = "", error = "";
    /// <summary>
    /// True while a service call is in flight; it disables both voucher buttons and Send.
    /// </summary>
    private bool busy;

    private async Task<string?> UserId()
    {
        // Yields null when the user has no NameIdentifier claim, and that null is passed on to the
        // service unchanged.
        var u = (await AuthTask!).User;
        return u.Claims.FirstOrDefault(c => c.Type == ClaimTypes.NameIdentifier)?.Value;
    }

    private async Task Send()
    {
        busy = true;
        error = "";
        // There is no local check for empty text. The service's return value is read as an error
        // message, where null means success.
        var err = await ReturnsSvc.AddMessageAsync(Request.Id, draft, await UserId());
        // Reset before the result is checked, so the controls re-enable on both the success and
        // the failure path.
        busy = false;
        if (err != null) { error = err; return; }
        // Cleared only on success, so a failed reply stays in the box for another try.
        draft = "";
        Toast.Show("Message sent.");
        await OnChanged.InvokeAsync();
    }

    private async Task Respond(bool accept)
    {
        busy = true;
        error = "";
        // The middle value of the returned tuple is not used here; only the success flag and the
        // error text matter.
        var (ok, _, err) = await ReturnsSvc.RespondToOfferAsync(Request.Id, await UserId(), accept);
        busy = false;
        // Falls back to a generic message when the service reports failure without any text.
        if (!ok) { error = err ?? "Something went wrong."; return; }
        Toast.Show(accept
            ? "Thanks - we'll issue your gift voucher once your return has been examined and refunded."
            : "Thanks - we'll refund your original payment method.");
        await OnChanged.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diff can match frames between renders. A
        // new element needs its own unused number rather than one computed or reused.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "return-card");
        // Gives each card a stable anchor, such as "return-42" for request 42.
        builder.AddAttribute(2, "id", $"return-{Request.Id}");

        // Summary line
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "small text-muted mb-2");
        builder.AddContent(5, "Order ");
        // Renders nothing after "Order " when the request has no linked order.
        builder.AddContent(6, Request.Order?.OrderNumber);
        builder.AddContent(7, " • Refund value ");
        builder.AddContent(8, Fmt.R(Request.RefundAmount));
        builder.AddContent(9, " • Refund by: ");
        builder.AddContent(10, Request.RefundTypeText);
        if (Request.Order != null)
        {
            builder.AddContent(11, " • ");
            builder.OpenElement(12, "a");
            builder.AddAttribute(13, "href", "/track-order?order=" + Request.Order.OrderNumber);
            builder.AddContent(14, "Track order");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n    ");

        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "small mb-1");
        builder.AddMarkupContent(18, "<strong>Reason:</strong> ");
        builder.AddContent(19, Request.Reason);
        // Notes are appended after " - " only when present; otherwise only the reason is shown.
        builder.AddContent(20, string.IsNullOrEmpty(Request.Notes) ? "" : " - " + Request.Notes);
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n    ");

        builder.OpenElement(22, "ul");
        builder.AddAttribute(23, "class", "small mb-2");
        foreach (var item in Request.Items)
        {
            builder.OpenElement(24, "li");
            builder.AddContent(25, item.Quantity);
            builder.AddContent(26, " × ");
            builder.AddContent(27, item.ProductName);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The whole photos section, heading included, is left out when there are no photos.
        if (Request.Photos.Count > 0)
        {
            builder.AddMarkupContent(28, "<h4 class=\"h6\">Your photos</h4>\n        ");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "d-flex flex-wrap gap-2 mb-2");
            // An index loop so the alt text can number the photos from 1: the first photo (i = 0)
            // reads "Your photo 1 …".
            for (var i = 0; i < Request.Photos.Count; i++)
            {
                var photo = Request.Photos[i];
                // The same URL serves both the thumbnail and the link, which opens the full image
                // in a new tab.
                var photoUrl = $"/returns/photo/{photo.Id}";
                builder.OpenElement(31, "a");
                builder.AddAttribute(32, "href", photoUrl);
                builder.AddAttribute(33, "target", "_blank");
                builder.AddAttribute(34, "rel", "noopener noreferrer");
                builder.OpenElement(35, "img");
                builder.AddAttribute(36, "src", photoUrl);
                builder.AddAttribute(37, "alt", $"Your photo {i + 1} of the damage or fault");
                builder.AddAttribute(38, "class", "thumb-square rounded border");
                builder.AddAttribute(39, "width", "96");
                builder.AddAttribute(40, "height", "96");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The link points at the request id, not the file name; the name only decides whether the
        // button appears.
        if (!string.IsNullOrEmpty(Request.LabelFileName))
        {
            builder.OpenElement(41, "p");
            builder.AddAttribute(42, "class", "mb-2");
            builder.OpenElement(43, "a");
            builder.AddAttribute(44, "class", "btn btn-sm btn-outline-primary");
            builder.AddAttribute(45, "href", $"/returns/label/{Request.Id}");
            builder.AddMarkupContent(46, "<i class=\"bi bi-file-earmark-pdf\" aria-hidden=\"true\"></i> Download your waybill (PDF)");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Follows the same pattern as the waybill: shown only when a proof file name is set, and
        // linked by request id.
        if (!string.IsNullOrEmpty(Request.ProofFileName))
        {
            builder.OpenElement(47, "p");
            builder.AddAttribute(48, "class", "mb-2");
            builder.OpenElement(49, "a");
            builder.AddAttribute(50, "class", "btn btn-sm btn-outline-success");
            builder.AddAttribute(51, "href", $"/returns/proof/{Request.Id}");
            builder.AddMarkupContent(52, "<i class=\"bi bi-receipt\" aria-hidden=\"true\"></i> Download your proof of payment");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(Request.AdminNote))
        {
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "small mb-2");
            builder.AddMarkupContent(55, "<strong>Our note:</strong> ");
            builder.AddContent(56, Request.AdminNote);
            builder.CloseElement();
        }

        // Voucher offer
        if (Request.VoucherOffer == VoucherOfferStatus.Offered)
        {
            // In the Offered state the customer gets both choices. Accepted shows either the
            // voucher code or a pending note, Declined shows a fixed line, and any other status
            // renders nothing here.
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "alert alert-warning");
            builder.AddAttribute(59, "role", "group");
            builder.AddAttribute(60, "aria-label", "Refund choice for " + Request.ReturnNumber);

            builder.OpenElement(61, "p");
            builder.AddAttribute(62, "class", "mb-2");
            builder.AddMarkupContent(63, "<strong>Action needed:</strong> Would you like your ");
            builder.AddContent(64, Fmt.R(Request.RefundAmount));
            builder.AddContent(65, " refund as an BriviRio gift voucher instead of a refund to your original payment method?");
            builder.CloseElement();
            builder.AddMarkupContent(66, "\n            ");

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "d-flex gap-2 flex-wrap");

            builder.OpenElement(69, "button");
            builder.AddAttribute(70, "type", "button");
            builder.AddAttribute(71, "class", "btn btn-primary btn-sm");
            builder.AddAttribute(72, "disabled", busy);
            // Respond(true) accepts the voucher and Respond(false) asks for a refund to the
            // original payment method.
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Respond(true)));
            builder.AddContent(74, "Yes, give me the gift voucher");
            builder.CloseElement();
            builder.AddMarkupContent(75, "\n                ");

            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "type", "button");
            builder.AddAttribute(78, "class", "btn btn-outline-secondary btn-sm");
            builder.AddAttribute(79, "disabled", busy);
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Respond(false)));
            builder.AddContent(81, "No, refund my original payment method");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Request.VoucherOffer == VoucherOfferStatus.Accepted)
        {
            builder.OpenElement(82, "p");
            builder.AddAttribute(83, "class", "small text-success mb-2");
            builder.AddMarkupContent(84, "<i class=\"bi bi-check-circle-fill\" aria-hidden=\"true\"></i>\n            ");
            // An empty RefundVoucherCode means the voucher was chosen but not yet issued.
            builder.AddContent(85, string.IsNullOrEmpty(Request.RefundVoucherCode)
                ? "You chose a gift voucher. We'll issue it as soon as your returned items have been examined and the refund is approved."
                : "You chose a gift voucher. Your code is " + Request.RefundVoucherCode + " - find it under My account > Loyalty and Vouchers.");
            builder.CloseElement();
        }
        else if (Request.VoucherOffer == VoucherOfferStatus.Declined)
        {
            builder.AddMarkupContent(86, "<p class=\"small text-muted mb-2\">You chose a refund to your original payment method.</p>");
        }

        // Progress history
        builder.OpenElement(87, "details");
        builder.AddAttribute(88, "class", "mb-2");
        // A details element without an open attribute starts collapsed, so the history stays
        // folded until the customer expands it.
        builder.AddMarkupContent(89, "<summary class=\"fw-semibold\">Progress history</summary>\n        ");
        builder.OpenElement(90, "ol");
        builder.AddAttribute(91, "class", "history-list small");
        // Sorted oldest first by CreatedUtc whatever order the collection holds.
        foreach (var entry in Request.History.OrderBy(h => h.CreatedUtc))
        {
            builder.OpenElement(92, "li");
            builder.OpenElement(93, "span");
            builder.AddAttribute(94, "class", "text-muted");
            builder.AddContent(95, Fmt.DateTimeSast(entry.CreatedUtc));
            builder.CloseElement();
            builder.AddContent(96, " - ");
            builder.AddContent(97, entry.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(98, "\n\n    ");

        // Messages
        builder.AddMarkupContent(99, "<h4 class=\"h6\">Messages</h4>");
        // The empty-state text is added, but the empty list below is still rendered.
        if (Request.Messages.Count == 0)
            builder.AddMarkupContent(100, "<p class=\"small text-muted\">No messages yet.</p>");

        builder.OpenElement(101, "ul");
        builder.AddAttribute(102, "class", "msg-list list-unstyled");
        foreach (var msg in Request.Messages.OrderBy(m => m.CreatedUtc))
        {
            builder.OpenElement(103, "li");
            // The class follows the FromAdmin flag, which lets styling set the team's messages
            // apart from the customer's.
            builder.AddAttribute(104, "class", "msg " + (msg.FromAdmin ? "from-admin" : "from-me"));

            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "small text-muted");
            builder.AddContent(107, msg.FromAdmin ? "BriviRio" : "You");
            builder.AddContent(108, " • ");
            builder.AddContent(109, Fmt.DateTimeSast(msg.CreatedUtc));
            // NewIds defaults to an empty set, so no message is flagged unless the parent passes
            // ids.
            if (NewIds.Contains(msg.Id))
                builder.AddMarkupContent(110, "<span class=\"badge text-bg-danger ms-1\">New</span>");
            builder.CloseElement();
            builder.AddMarkupContent(111, "\n                ");

            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "msg-body");
            builder.AddContent(114, msg.Body);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(115, "\n    ");

        // Reply box
        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "input-group input-group-sm");

        builder.OpenElement(118, "input");
        builder.AddAttribute(119, "class", "form-control");
        // Limits typing in the browser only; Send itself does not check the length.
        builder.AddAttribute(120, "maxlength", "1000");
        builder.AddAttribute(121, "aria-label", "Reply about " + Request.ReturnNumber);
        builder.AddAttribute(122, "placeholder", "Write a reply...");
        builder.AddAttribute(123, "value", BindConverter.FormatValue(draft));
        // This is a manual two-way bind on the change event, so draft updates when the input
        // commits its value (on blur or Enter), not on every keystroke.
        builder.AddAttribute(124, "onchange", EventCallback.Factory.CreateBinder(this, value => draft = value, draft));
        // Tells the renderer that the browser also changes value, so the diff does not overwrite
        // what the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(125, "\n        ");

        builder.OpenElement(126, "button");
        builder.AddAttribute(127, "class", "btn btn-outline-primary");
        builder.AddAttribute(128, "type", "button");
        builder.AddAttribute(129, "disabled", busy);
        builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Send));
        builder.AddContent(131, "Send");
        builder.CloseElement();

        builder.CloseElement();

        // Shows the last failure from Send or Respond; it is cleared when either action starts
        // again.
        if (!string.IsNullOrEmpty(error))
        {
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "alert alert-danger mt-2 py-2");
            builder.AddAttribute(134, "role", "alert");
            builder.AddContent(135, error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
