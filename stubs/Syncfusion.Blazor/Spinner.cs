// Stand-in for Syncfusion.Blazor.Spinner: a plain busy indicator with its label, shown while Visible.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Spinner;

public enum SpinnerType { Material, Fabric, Bootstrap5 }

public class SfSpinner : ComponentBase
{
    [Parameter] public SpinnerType Type { get; set; }
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public string? Size { get; set; }
    [Parameter] public string? Label { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // While Visible is false nothing renders here; the Syncfusion spinner keeps its pane in
        // the page and hides it by CSS class.
        if (!Visible) return;
        var size = Size ?? "36";
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-spinner-pane e-spin-show");
        b.AddAttribute(2, "role", "progressbar");
        b.AddAttribute(3, "style", "display:flex;flex-direction:column;align-items:center;gap:8px");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "e-spinner-inner e-spin-" + Type.ToString().ToLowerInvariant());
        b.AddAttribute(6, "style", $"width:{size}px;height:{size}px;border:3px solid #ccc;border-top-color:#555;border-radius:50%");
        b.CloseElement();
        if (Label != null)
        {
            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "e-spin-label");
            b.AddContent(9, Label);
            b.CloseElement();
        }
        b.CloseElement();
    }
}
