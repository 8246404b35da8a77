using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;

namespace BriviRio.Components.Shared;

/// <summary>Used by protected pages to send signed-out visitors to the sign-in page, returning them here afterwards.</summary>
public class RedirectToLogin : ComponentBase
{
    [CascadingParameter] private HttpContext? HttpContext { get; set; }
    [Inject] private NavigationManager Nav { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Keeps the current page as a path relative to the app base with a leading slash, escaped
        // so its own query string survives inside returnUrl.
        var target = "/login?returnUrl=" + Uri.EscapeDataString("/" + Nav.ToBaseRelativePath(Nav.Uri));
        // During static server rendering an HttpContext is present and an HTTP redirect is sent;
        // in interactive rendering it is null, so the navigation is forced to reload the page.
        if (HttpContext != null) HttpContext.Response.Redirect(target);
        else Nav.NavigateTo(target, true);
    }
}
