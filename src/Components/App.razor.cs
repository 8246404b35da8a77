/*
 * Renders the root HTML document for each request. The head carries the theme colour, favicon and
 * inline CSS from SiteThemeService, the Bootstrap and site stylesheets, and site.js. The body
 * hosts Routes followed by the Bootstrap bundle and the Blazor script. HeadOutlet and Routes get
 * the same render mode, which is chosen per request from the current endpoint's metadata. A
 * configuration flag is written onto the html element as a data attribute.
 */
using BriviRio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace BriviRio.Components;

public class App : ComponentBase
{
    /// <summary>
    /// Supplied as a cascading value during server rendering and read only by PageRenderMode to
    /// find the matched endpoint.
    /// </summary>
    [CascadingParameter] private HttpContext? HttpContext { get; set; }

    // Pages are interactive (InteractiveServer); endpoints that opt out of
    // interactive routing come back as null and render statically.
    private IComponentRenderMode? PageRenderMode
    {
        get
        {
            // If no endpoint has been matched, ep is null, the metadata check yields false, and
            // the page stays InteractiveServer.
            var ep = HttpContext.GetEndpoint();
            return ep?.Metadata.GetMetadata<ExcludeFromInteractiveRoutingAttribute>() is not null
                ? null
                : RenderMode.InteractiveServer;
        }
    }

    [Inject] private IConfiguration Cfg { get; set; } = default!;

    /// <summary>
    /// Browser theming: theme colour, favicon and the site's theme CSS.
    /// </summary>
    [Inject] private SiteThemeService Theme { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "en");
        // GetValue falls back to true when the key is absent, so the attribute is "1" unless
        // configuration sets the value to false explicitly.
        builder.AddAttribute(3, "data-bot-block", Cfg.GetValue("Security:BlockAutomation", true) ? "1" : "0");

        builder.OpenElement(4, "head");
        builder.AddMarkupContent(5, "<meta charset=\"utf-8\">\n    <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\n    ");
        builder.OpenElement(6, "meta");
        builder.AddAttribute(7, "id", "atu-theme-color");
        builder.AddAttribute(8, "name", "theme-color");
        builder.AddAttribute(9, "content", Theme.PrimaryColour);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n    <meta name=\"description\" content=\"Petal Post - proteas, fynbos and floral gifts delivered across South Africa.\">\n    <base href=\"/\">\n    ");
        builder.OpenElement(11, "link");
        builder.AddAttribute(12, "id", "atu-favicon");
        builder.AddAttribute(13, "rel", "icon");
        builder.AddAttribute(14, "href", Theme.FaviconHref);
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n    <link rel=\"stylesheet\" href=\"https://cdn.jsdelivr.net/npm/bootstrap@5.3.3/dist/css/bootstrap.min.css\" crossorigin=\"anonymous\">\n    <link rel=\"stylesheet\" href=\"https://cdn.jsdelivr.net/npm/bootstrap-icons@1.11.3/font/bootstrap-icons.min.css\" crossorigin=\"anonymous\">\n    <link rel=\"stylesheet\" href=\"css/site.css\">\n    ");
        builder.OpenElement(16, "style");
        builder.AddAttribute(17, "id", "atu-theme");
        // Casting to MarkupString inserts the returned CSS unescaped, so whatever Css() produces
        // goes into the style element verbatim.
        builder.AddContent(18, (MarkupString)Theme.Css());
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n    <script src=\"js/site.js\"></script>\n    ");
        builder.OpenComponent<HeadOutlet>(20);
        // HeadOutlet and Routes must share one mode, so head content set by a page follows the
        // same static or interactive rendering as the page body; a null mode renders statically.
        builder.AddComponentRenderMode(PageRenderMode);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(21, "\n");
        builder.OpenElement(22, "body");
        // Sequence numbers in this method are fixed literals and must stay unique and unchanged
        // per position, because the renderer diffs trees by them.
        builder.OpenComponent<Routes>(23);
        builder.AddComponentRenderMode(PageRenderMode);
        builder.CloseComponent();
        builder.AddMarkupContent(24, "\n    <script src=\"https://cdn.jsdelivr.net/npm/bootstrap@5.3.3/dist/js/bootstrap.bundle.min.js\" crossorigin=\"anonymous\"></script>\n    <script src=\"_framework/blazor.web.js\"></script>");
        builder.CloseElement();

        builder.CloseElement();
    }
}
