// Stand-in for the 3D viewer's canvas: draws no 3D. In the element DivId it lists the shown elements of every
// model, marks the highlighted ones and reports a click on one as a pick.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace IfcViewer;

public sealed record IfcPick(string ModelKey, long ExpressId, bool Ctrl);

public class IfcView : ComponentBase
{
    [Parameter] public string DivId { get; set; } = "";
    [Parameter] public IReadOnlyDictionary<string, IfcModel> Models { get; set; } = new Dictionary<string, IfcModel>();
    [Parameter] public ISet<(string ModelKey, long ExpressId)> Shown { get; set; } = new HashSet<(string, long)>();
    [Parameter] public ISet<(string ModelKey, long ExpressId)> Highlighted { get; set; } = new HashSet<(string, long)>();
    [Parameter] public EventCallback<IfcPick> OnPick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "id", DivId);
        b.AddAttribute(2, "class", "ifc-view");
        b.AddAttribute(3, "style", "height:100%;overflow-y:auto");
        b.OpenElement(4, "ul");
        b.AddAttribute(5, "style", "list-style:none;padding:0;margin:0");
        foreach (var (key, model) in Models)
            foreach (var e in model.Elements.Where(e => Shown.Contains((key, e.Id))))
            {
                var on = Highlighted.Contains((key, e.Id));
                b.OpenElement(6, "li");
                b.SetKey((key, e.Id));
                b.AddAttribute(7, "class", on ? "ifc-element ifc-highlighted" : "ifc-element");
                b.AddAttribute(8, "data-express-id", e.Id);
                b.AddAttribute(9, "style", "cursor:pointer;padding:2px 6px" + (on ? ";background:#cfe2ff;font-weight:bold" : ""));
                b.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, m => OnPick.InvokeAsync(new IfcPick(key, e.Id, m.CtrlKey))));
                b.AddContent(11, e.Type + " " + e.Name);
                b.CloseElement();
            }
        b.CloseElement();
        b.CloseElement();
    }
}
