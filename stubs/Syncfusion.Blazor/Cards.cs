// Stand-in for Syncfusion.Blazor.Cards: card, header, content and footer as plain divs.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Internal;

namespace Syncfusion.Blazor.Cards;

public class SfCard : ComponentBase
{
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? UnmatchedAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, UnmatchedAttributes);
        b.AddAttribute(2, "class", Sf.Css("e-card", CssClass));
        Sf.Hidden(b, 3, UnmatchedAttributes);
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}

public class CardHeader : ComponentBase
{
    /// <summary>
    /// Syncfusion's header also takes SubTitle and ImageUrl. This one renders only the title and
    /// the child content.
    /// </summary>
    [Parameter] public string? Title { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-card-header");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "e-card-header-title");
        b.AddContent(4, Title);
        b.CloseElement();
        b.AddContent(5, ChildContent);
        b.CloseElement();
    }
}

public class CardContent : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-card-content");
        b.AddContent(2, ChildContent);
        b.CloseElement();
    }
}

public class CardFooter : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-card-actions");
        b.AddContent(2, ChildContent);
        b.CloseElement();
    }
}
