// Stand-in for Syncfusion.Blazor.Layouts (the splitter package): panes side by side at their sizes.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Layouts;

/// <summary>
/// Panes sit side by side in a flex row; unlike the Syncfusion splitter, there are no drag bars, so
/// panes can't be resized.
/// </summary>
public class SfSplitter : ComponentBase
{
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-splitter e-splitter-horizontal");
        b.AddAttribute(2, "style", $"display:flex;height:{Height};width:{Width}");
        b.AddContent(3, ChildContent);
        b.CloseElement();
    }
}

public class SplitterPanes : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class SplitterPane : ComponentBase
{
    [Parameter] public string? Size { get; set; }
    [Parameter] public string? Min { get; set; }
    [Parameter] public string? Max { get; set; }
    [Parameter] public RenderFragment? ContentTemplate { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-pane");
        b.AddAttribute(2, "style", $"flex:0 1 {Size ?? "auto"};min-width:{Min};max-width:{Max};overflow:auto");
        b.AddContent(3, ContentTemplate);
        b.CloseElement();
    }
}
