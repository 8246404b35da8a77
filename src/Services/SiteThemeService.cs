using System.Text.RegularExpressions;
using BriviRio.Data;
using Microsoft.EntityFrameworkCore;

namespace BriviRio.Services;

/// <summary>The browser theme from the SiteSettings table: theme colour, favicon and theme CSS.</summary>
public class SiteThemeService(IDbContextFactory<AppDbContext> dbf)
{
    public const string ColourKey = "Theme:PrimaryColour";
    public const string FaviconKey = "Theme:Favicon";
    public const string DefaultColour = "#A61E4D";
    public const string DefaultFavicon = "favicon.svg";

    private Dictionary<string, string>? settings;

    private string Setting(string key)
    {
        if (settings == null)
        {
            using var db = dbf.CreateDbContext();
            settings = db.SiteSettings.AsNoTracking()
                .Where(s => s.Key == ColourKey || s.Key == FaviconKey)
                .ToDictionary(s => s.Key, s => s.Value);
        }
        return settings.GetValueOrDefault(key, "");
    }

    /// <summary>A hex colour; anything else falls back to the default, as it goes into CSS unencoded.</summary>
    public string PrimaryColour =>
        Setting(ColourKey) is var colour && Regex.IsMatch(colour, "^#[0-9A-Fa-f]{3,8}$") ? colour : DefaultColour;

    public string FaviconHref => Setting(FaviconKey) is { Length: > 0 } href ? href : DefaultFavicon;

    /// <summary>Custom properties that css/site.css reads.</summary>
    public string Css() => $":root{{--atu-primary:{PrimaryColour};--bs-primary:{PrimaryColour};--bs-link-color:{PrimaryColour};}}";
}
