/*
 * Renders the admin section navigation, with a warning banner above it when the test clock is
 * overridden. On initialization it subscribes to AdminAlertService.Changed and re-renders whenever
 * the event fires, and it unsubscribes in Dispose. Products, Orders and Returns show a "!" tag and
 * a screen-reader note when their counts in Alerts.Current are positive. Those checks are lambdas
 * evaluated at render time, so each re-render reads the latest counts.
 */
using BriviRio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BriviRio.Components.Shared;

public class AdminNav : ComponentBase, IDisposable
{
    [Inject] private AdminAlertService Alerts { get; set; } = default!;
    [Inject] private ClockService Clock { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        Alerts.Changed += OnChanged;
        // A Total of zero is treated as not yet loaded, so an admin with genuinely nothing pending
        // triggers a refresh on every mount of this component.
        if (Alerts.Current.Total == 0) await Alerts.RefreshAsync();
    }

    /// <summary>
    /// InvokeAsync dispatches StateHasChanged onto the component's renderer context, which is
    /// required when Changed is raised from another thread.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Removing the handler stops the service from holding this component and calling
    /// StateHasChanged on it after disposal.
    /// </summary>
    public void Dispose() => Alerts.Changed -= OnChanged;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Clock.IsOverridden)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "alert alert-warning py-2 small");
            builder.AddAttribute(2, "role", "status");
            builder.AddMarkupContent(3, "<i class=\"bi bi-clock-history\" aria-hidden=\"true\"></i> ");
            builder.AddMarkupContent(4, "<strong>Test clock is ON.</strong> Return time limits are using ");
            // Shows the overridden time that return limits use, formatted by Fmt.DateTimeSast, so
            // admins can see which date is in effect.
            builder.AddContent(5, Fmt.DateTimeSast(Clock.UtcNow));
            builder.AddContent(6, " instead of the real date. ");
            builder.AddMarkupContent(7, "<a href=\"/admin/developer\">Change</a>");
            builder.CloseElement();
        }

        builder.OpenElement(8, "nav");
        builder.AddAttribute(9, "aria-label", "Admin sections");
        builder.AddAttribute(10, "class", "admin-nav mb-4");
        builder.OpenElement(11, "ul");
        builder.AddAttribute(12, "class", "nav nav-pills flex-wrap gap-1");

        // NavLinkMatch.All highlights Dashboard only on exactly "admin"; the other links use the
        // Prefix default, so a path like admin/orders/42 keeps the Orders link active.
        NavItem(builder, 13, "admin", Icon("bi-speedometer2", "Dashboard"), NavLinkMatch.All);
        NavItem(builder, 14, "admin/products",
            Tagged("Products ", () => Alerts.Current.StockCount > 0, "stock needs attention"));
        NavItem(builder, 15, "admin/categories", Text("Categories"));
        NavItem(builder, 16, "admin/promotions", Text("Promotions"));
        NavItem(builder, 17, "admin/vouchers", Text("Vouchers"));
        NavItem(builder, 18, "admin/orders",
            Tagged("Orders ", () => Alerts.Current.NewOrders > 0, "new orders"));
        NavItem(builder, 19, "admin/returns",
            Tagged("Returns ", () => Alerts.Current.PendingReturns + Alerts.Current.UnreadCustomerMessages > 0, "returns waiting"));
        NavItem(builder, 20, "admin/surveys", Text("Surveys"));
        NavItem(builder, 21, "admin/users", Text("Clients"));
        NavItem(builder, 22, "admin/rewards", Text("Rewards"));
        NavItem(builder, 23, "admin/eggs", Icon("bi-egg", "Easter eggs"));
        NavItem(builder, 24, "admin/site", Text("Site"));
        NavItem(builder, 25, "admin/pages", Text("Pages"));
        NavItem(builder, 26, "admin/developer", Icon("bi-code-slash", "Developer"));

        builder.CloseElement();
        builder.CloseElement();
    }

    private static void NavItem(RenderTreeBuilder builder, int sequence, string href, RenderFragment content,
        NavLinkMatch match = NavLinkMatch.Prefix)
    {
        // OpenRegion gives each item its own sequence space, so the inner literals 0–6 can repeat
        // across calls while the outer sequence tells the items apart.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "nav-item");
        builder.OpenComponent<NavLink>(2);
        builder.AddComponentParameter(3, "class", "nav-link");
        builder.AddComponentParameter(4, "href", href);
        builder.AddComponentParameter(5, "Match", match);
        builder.AddAttribute(6, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static RenderFragment Text(string text) => b => b.AddContent(0, text);

    private static RenderFragment Icon(string icon, string text) =>
        b => b.AddMarkupContent(0, $"<i class=\"bi {icon}\" aria-hidden=\"true\"></i> {text}");

    /// <summary>
    /// needsAttention runs when the fragment renders, not when Tagged is called. The "!" is
    /// aria-hidden, and the visually-hidden span carries the meaning to screen readers instead.
    /// </summary>
    private static RenderFragment Tagged(string text, Func<bool> needsAttention, string hiddenNote) => b =>
    {
        b.AddContent(0, text);
        if (needsAttention())
        {
            b.AddMarkupContent(1, "<span class=\"alert-tag\" aria-hidden=\"true\">!</span>");
            b.AddMarkupContent(2, $"<span class=\"visually-hidden\"> - {hiddenNote}</span>");
        }
    };
}
