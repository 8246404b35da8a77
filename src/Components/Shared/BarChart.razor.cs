/*
 * Renders Values as a bar chart labelled by Labels, matched by index. When Horizontal is set it
 * produces a list of CSS-width bars; otherwise it produces SVG columns in a 640-wide viewBox whose
 * height is Height. Both layouts scale each value against the largest value. An empty or all-zero
 * series shows a placeholder message instead. Values are formatted as currency through Fmt.R when
 * Money is set; otherwise they use up to one decimal place.
 */
using System.Globalization;
using System.Linq;
using BriviRio.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BriviRio.Components.Shared;

/// <summary>
/// A dependency-free bar chart: SVG columns by default, CSS bars when Horizontal.
/// Pass Labels and Values; Money switches the value labels to currency format.
/// </summary>
public class BarChart : ComponentBase
{
    /// <summary>
    /// The invariant culture keeps a '.' decimal separator in SVG attributes and CSS widths
    /// whatever the server culture, which those formats require.
    /// </summary>
    private static readonly CultureInfo CI = CultureInfo.InvariantCulture;
    [Parameter] public List<string> Labels { get; set; } = new();
    [Parameter] public List<decimal> Values { get; set; } = new();
    [Parameter] public bool Horizontal { get; set; }
    [Parameter] public string Color { get; set; } = "#A61E4D";
    [Parameter] public int Height { get; set; } = 220;
    [Parameter] public bool Money { get; set; }
    [Parameter] public string? Title { get; set; }
    /// <summary>
    /// "0.#" drops trailing zeros, so 12.34 becomes "12.3" and 5 becomes "5".
    /// </summary>
    private string FormatValue(decimal v) => Money ? Fmt.R(v) : v.ToString("0.#", CI);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Values.Count == 0 || Values.All(v => v == 0m))
        {
            builder.AddMarkupContent(0, "<p class=\"text-muted small mb-0\">Nothing to show yet.</p>");
            return;
        }

        if (Horizontal)
        {
            var top = Values.Max();
            builder.OpenElement(1, "ul");
            builder.AddAttribute(2, "class", "hbars");
            builder.AddAttribute(3, "aria-label", Title);
            for (var i = 0; i < Labels.Count; i++)
            {
                // Each bar is a share of the largest value: with top 200, a value of 50 gives 25,
                // written as "width:25%". The zero check avoids dividing by zero.
                var percent = top == 0m ? 0d : (double)(Values[i] / top) * 100d;
                builder.OpenElement(4, "li");
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "hb-label");
                builder.AddContent(7, Labels[i]);
                builder.CloseElement();
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "hb-track");
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "hb-bar");
                builder.AddAttribute(12, "style", "width:" + percent.ToString("0.#", CI) + "%;background:" + Color);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "hb-value");
                builder.AddContent(15, FormatValue(Values[i]));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        // Flooring the scale at 1 keeps small series small: if the largest value is 0.5, the
        // tallest column fills half the plot height.
        var max = Math.Max(1m, Values.Max());
        const int width = 640;
        var height = Height;
        const int padX = 8;
        const int padBottom = 30;
        const int padTop = 14;
        const double gap = 3d;
        // Each value gets an equal slot of the 624 units inside the side padding. For example, 12
        // values give slots of 52, bars 49 wide, and the first bar at x = 9.5.
        var slot = (double)(width - padX * 2) / Values.Count;

        builder.OpenElement(16, "figure");
        builder.AddAttribute(17, "class", "atu-chart");
        builder.OpenElement(18, "svg");
        builder.AddAttribute(19, "viewBox", "0 0 " + width + " " + height);
        builder.AddAttribute(20, "role", "img");
        builder.AddAttribute(21, "aria-label", Title ?? "Bar chart");
        builder.AddAttribute(22, "preserveAspectRatio", "xMidYMid meet");
        for (var i = 0; i < Values.Count; i++)
        {
            // The plot height is Height minus both paddings, 176 for 220. A value equal to max is
            // 176 tall, and its top sits at y = 220 − 30 − 176 = 14, which is padTop.
            var barHeight = (height - padBottom - padTop) * (double)(Values[i] / max);
            var x = padX + slot * i + gap / 2d;

            builder.OpenElement(23, "rect");
            builder.AddAttribute(24, "x", x.ToString("0.#", CI));
            builder.AddAttribute(25, "y", (height - padBottom - barHeight).ToString("0.#", CI));
            // The 2-unit minimum keeps bars visible once slot − gap drops below 2, which happens
            // from 125 values upward.
            builder.AddAttribute(26, "width", Math.Max(2d, slot - gap).ToString("0.#", CI));
            builder.AddAttribute(27, "height", barHeight.ToString("0.#", CI));
            builder.AddAttribute(28, "rx", "3");
            builder.AddAttribute(29, "fill", Color);
            builder.OpenElement(30, "title");
            builder.AddContent(31, Labels[i]);
            builder.AddContent(32, ": ");
            builder.AddContent(33, FormatValue(Values[i]));
            builder.CloseElement();
            builder.CloseElement();

            // Up to 12 values are all labelled; beyond that only every ceil(n/10)-th value is. For
            // example, 30 values give a step of 3 and labels at 0, 3, …, 27.
            if (Values.Count <= 12 || i % Math.Ceiling(Values.Count / 10d) == 0d)
            {
                builder.OpenElement(34, "svg");
                builder.OpenElement(35, "text");
                builder.AddAttribute(36, "x", (x + (slot - gap) / 2d).ToString("0.#", CI));
                // Labels sit 10 units above the bottom edge, inside the 30-unit bottom padding
                // that is reserved below the bars.
                builder.AddAttribute(37, "y", height - 10);
                builder.AddAttribute(38, "text-anchor", "middle");
                builder.AddAttribute(39, "class", "chart-label");
                builder.AddContent(40, Labels[i]);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
