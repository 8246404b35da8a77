/*
 * Wires up routing. Router scans the app's assembly for routable components, and each match is
 * rendered through AuthorizeRouteView with MainLayout as the default layout. FocusOnNavigate then
 * moves focus to the first h1 after each navigation. A failed authorization sends signed-out users
 * through RedirectToLogin and shows signed-in users an access-denied panel, while a status message
 * covers the time authorization is still being checked.
 */
using BriviRio.Components.Layout;
using BriviRio.Components.Shared;
using BriviRio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BriviRio.Components;

public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, "AppAssembly", typeof(Program).Assembly);
        // Router invokes this fragment with the matched RouteData on every navigation that
        // resolves to a component.
        builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)Found);
        builder.CloseComponent();
    }

    private RenderFragment Found(RouteData routeData) => builder =>
    {
        builder.OpenComponent<AuthorizeRouteView>(0);
        builder.AddComponentParameter(1, "RouteData", routeData);
        builder.AddComponentParameter(2, "DefaultLayout", typeof(MainLayout));
        builder.AddAttribute(3, "NotAuthorized", (RenderFragment<AuthenticationState>)NotAuthorized);
        builder.AddAttribute(4, "Authorizing", (RenderFragment)(b =>
            b.AddMarkupContent(0, "<p class=\"container py-5\" role=\"status\">Checking your account&hellip;</p>")));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n        ");
        builder.OpenComponent<FocusOnNavigate>(6);
        builder.AddComponentParameter(7, "RouteData", routeData);
        // Focusing the page's h1 after navigation gives screen-reader and keyboard users a defined
        // starting point on the new page.
        builder.AddComponentParameter(8, "Selector", "h1");
        builder.CloseComponent();
    };

    private static RenderFragment NotAuthorized(AuthenticationState context) => builder =>
    {
        // Comparing with != true treats a null Identity the same as an unauthenticated one, so a
        // user with no identity is redirected to login instead of seeing access denied.
        if (context.User.Identity?.IsAuthenticated != true)
        {
            builder.OpenComponent<RedirectToLogin>(0);
            builder.CloseComponent();
            return;
        }
        builder.AddMarkupContent(1, "<div class=\"container py-5\"><h1>Access denied</h1>\n                        <p>Your account doesn't have permission to view this page.</p>\n                        <a class=\"btn btn-primary\" href=\"/\">Back to the shop</a></div>");
    };
}
