/*
 * Renders a labelled rating scale as one radio button per whole number from Min to Max inclusive,
 * followed by a key line that names the two ends. The component keeps no selection of its own: the
 * parent's Value decides which radio is checked, and picking a radio only reports the number
 * through ValueChanged, so the parent must store it and pass it back in for the mark to stay. All
 * radios share Name, so the browser treats them as one group.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BriviRio.Components.Shared;

/// <summary>A one-to-five style rating, drawn as radio buttons.</summary>
public class RatingQuestion : ComponentBase
{
    [Parameter] [EditorRequired] public string Legend { get; set; } = "";
    [Parameter] public int? Value { get; set; }
    [Parameter] public EventCallback<int?> ValueChanged { get; set; }
    [Parameter] [EditorRequired] public string Name { get; set; } = "";
    [Parameter] public int Min { get; set; } = 1;
    [Parameter] public int Max { get; set; } = 5;
    [Parameter] public string LowLabel { get; set; } = "Very poor";
    [Parameter] public string HighLabel { get; set; } = "Excellent";

    /// <summary>
    /// Only forwards the picked number; nothing re-renders as checked until the parent updates
    /// Value.
    /// </summary>
    private Task Pick(int v) => ValueChanged.InvokeAsync(v);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "class", "mb-4");

        builder.OpenElement(2, "legend");
        builder.AddAttribute(3, "class", "h6");
        builder.AddContent(4, Legend);
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n    ");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "d-flex flex-wrap gap-3");
        // With the defaults this draws five options, 1 to 5; if Min is greater than Max the loop
        // draws none.
        for (var i = Min; i <= Max; i++)
        {
            // The lambda below captures this per-iteration copy, since a C# for-loop variable is
            // shared across iterations and would read Max + 1 by the time a click runs.
            var v = i;
            // For Name "q1" and v = 3 this gives "q1-3", which the label's for attribute points
            // at.
            var optionId = $"{Name}-{v}";
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "form-check form-check-inline m-0");

            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "class", "form-check-input");
            builder.AddAttribute(12, "type", "radio");
            builder.AddAttribute(13, "name", Name);
            builder.AddAttribute(14, "id", optionId);
            // A null Value matches no option, so nothing starts checked.
            builder.AddAttribute(15, "checked", Value == v);
            builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Pick(v)));
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n                ");

            builder.OpenElement(18, "label");
            builder.AddAttribute(19, "class", "form-check-label");
            builder.AddAttribute(20, "for", optionId);
            builder.AddContent(21, v);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(22, "\n    ");

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "small text-muted mt-1");
        // With the defaults this reads "1 = Very poor • 5 = Excellent", with non-breaking spaces
        // around the bullet.
        builder.AddContent(25, Min);
        builder.AddContent(26, " = ");
        builder.AddContent(27, LowLabel);
        builder.AddContent(28, " \u00A0•\u00A0 ");
        builder.AddContent(29, Max);
        builder.AddContent(30, " = ");
        builder.AddContent(31, HighLabel);
        builder.CloseElement();

        builder.CloseElement();
    }
}
