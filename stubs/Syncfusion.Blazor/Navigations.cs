// Stand-in for Syncfusion.Blazor.Navigations: tabs and accordion that switch on click, breadcrumb
// links and an app bar, as plain HTML.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Internal;

namespace Syncfusion.Blazor.Navigations;

/// <summary>
/// Renders tabs, an accordion, a breadcrumb and an app bar as plain HTML. SfTab and SfAccordion
/// gather their TabItem and AccordionItem settings through All&lt;T&gt;() and redraw on a header
/// click, keeping the selection in their own fields.
/// </summary>
public enum HeaderPosition { Top }
public enum ExpandMode { Multiple }
public enum AppBarPosition { Top }
public enum AppBarMode { Regular }
public enum AppBarColor { Inherit }

public class SfTab : SfHost
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public HeaderPosition HeaderPlacement { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    // Index of the active tab.
    public int SelectedItem { get; private set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, UnmatchedAttributes);
        b.AddAttribute(2, "id", ID);
        b.AddAttribute(3, "class", Sf.Css("e-tab", CssClass));
        b.AddAttribute(4, "style", Height == null ? null : "height:" + Height);
        Host(b, 5, this, ChildContent, Body);
        b.CloseElement();
    }

    private void Body(RenderTreeBuilder b)
    {
        var items = All<TabItem>().ToList();
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-tab-header e-toolbar-items");
        b.AddAttribute(2, "role", "tablist");
        b.AddAttribute(3, "style", "display:flex;gap:2px");
        for (var i = 0; i < items.Count; i++)
        {
            var index = i;
            b.OpenElement(4, "div");
            b.SetKey(items[i]);
            b.AddAttribute(5, "class", Sf.Css("e-toolbar-item", i == SelectedItem ? "e-active" : null));
            b.AddAttribute(6, "role", "tab");
            b.AddAttribute(7, "aria-selected", i == SelectedItem ? "true" : "false");
            b.AddAttribute(8, "style", "cursor:pointer;padding:.5rem 1rem" + (i == SelectedItem ? ";border-bottom:2px solid currentColor" : ""));
            b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectedItem = index));
            b.AddContent(10, items[i].ChildContent);
            b.CloseElement();
        }
        b.CloseElement();
        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "e-content");
        for (var i = 0; i < items.Count; i++)
        {
            b.OpenElement(13, "div");
            b.SetKey(items[i]);
            b.AddAttribute(14, "class", Sf.Css("e-item", i == SelectedItem ? "e-active" : null));
            b.AddAttribute(15, "role", "tabpanel");
            b.AddAttribute(16, "style", i == SelectedItem ? null : "display:none");
            b.AddContent(17, items[i].ContentTemplate);
            b.CloseElement();
        }
        b.CloseElement();
    }
}

public class TabItems : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

// Its ChildContent (holding the TabHeader) is the tab's header; ContentTemplate is its page.
public class TabItem : SfSetting
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? ContentTemplate { get; set; }
}

public class TabHeader : ComponentBase
{
    [Parameter] public string? Text { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "e-tab-text");
        b.AddContent(2, Text);
        b.CloseElement();
    }
}

public class SfAccordion : SfHost
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public int[]? ExpandedIndices { get; set; }
    [Parameter] public EventCallback<int[]> ExpandedIndicesChanged { get; set; }
    [Parameter] public ExpandMode ExpandMode { get; set; }
    /// <summary>
    /// Both flags are ignored in this stub. Expanded state is not kept across reloads, and every
    /// item's content is rendered up front, hidden with display:none, rather than on first expand.
    /// </summary>
    [Parameter] public bool EnablePersistence { get; set; }
    [Parameter] public bool LoadOnDemand { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    private HashSet<int> _open = new();
    private int[]? _supplied;
    private readonly HashSet<AccordionItem> _seen = new();

    // The expanded items change with ExpandedIndices only when the parent passes other indices.
    public override Task SetParametersAsync(ParameterView parameters)
    {
        if (parameters.TryGetValue<int[]>(nameof(ExpandedIndices), out var indices) && !(indices ?? []).SequenceEqual(_supplied ?? []))
        {
            _supplied = indices;
            _open = new(indices ?? []);
        }
        return base.SetParametersAsync(parameters);
    }

    internal override void OnSettingsChanged()
    {
        var items = All<AccordionItem>().ToList();
        for (var i = 0; i < items.Count; i++)
            if (_seen.Add(items[i]) && items[i].Expanded) _open.Add(i);
    }

    private async Task Toggle(int index)
    {
        if (!_open.Remove(index)) _open.Add(index);
        ExpandedIndices = _open.Order().ToArray();
        await ExpandedIndicesChanged.InvokeAsync(ExpandedIndices);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, UnmatchedAttributes);
        b.AddAttribute(2, "id", ID);
        b.AddAttribute(3, "class", Sf.Css("e-accordion", UnmatchedAttributes?.GetValueOrDefault("class") as string));
        b.AddAttribute(4, "style", $"height:{Height};width:{Width};overflow:auto");
        Host(b, 5, this, ChildContent, Body);
        b.CloseElement();
    }

    private void Body(RenderTreeBuilder b)
    {
        var items = All<AccordionItem>().ToList();
        for (var i = 0; i < items.Count; i++)
        {
            if (!items[i].Visible) continue;
            var index = i;
            var open = _open.Contains(i);
            b.OpenElement(0, "div");
            b.SetKey(items[i]);
            b.AddAttribute(1, "class", Sf.Css("e-acrdn-item", open ? "e-expand-state e-selected" : null));
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "e-acrdn-header");
            b.AddAttribute(4, "style", "cursor:pointer");
            b.AddAttribute(5, "aria-expanded", open ? "true" : "false");
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(index)));
            b.AddContent(7, items[i].HeaderTemplate);
            b.CloseElement();
            b.OpenElement(8, "div");
            b.AddAttribute(9, "class", "e-acrdn-panel");
            b.AddAttribute(10, "style", open ? null : "display:none");
            b.OpenElement(11, "div");
            b.AddAttribute(12, "class", "e-acrdn-content");
            b.AddContent(13, items[i].ContentTemplate);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
    }
}

public class AccordionItems : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class AccordionItem : SfSetting
{
    [Parameter] public RenderFragment? HeaderTemplate { get; set; }
    [Parameter] public RenderFragment? ContentTemplate { get; set; }
    [Parameter] public bool Expanded { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
}

public class SfBreadcrumb : ComponentBase
{
    /// <summary>
    /// Ignored in this stub, so every item, the current one included, renders as a link with a
    /// separator after it, unlike Syncfusion, which leaves the active item unlinked unless this is
    /// set.
    /// </summary>
    [Parameter] public bool EnableActiveItemNavigation { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "nav");
        b.AddAttribute(1, "class", "e-breadcrumb");
        b.OpenElement(2, "ol");
        b.AddAttribute(3, "style", "display:flex;flex-wrap:wrap;gap:.25rem;list-style:none;margin:0;padding:0");
        b.AddContent(4, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }
}

public class BreadcrumbItems : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class BreadcrumbItem : ComponentBase
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Url { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "li");
        b.AddAttribute(1, "class", "e-breadcrumb-item");
        b.OpenElement(2, "a");
        b.AddAttribute(3, "href", Url);
        b.AddContent(4, Text);
        b.CloseElement();
        b.AddMarkupContent(5, "<span class=\"e-breadcrumb-separator\"> / </span>");
        b.CloseElement();
    }
}

public class SfAppBar : ComponentBase
{
    [Parameter] public bool IsSticky { get; set; }
    /// <summary>
    /// Position, Mode and ColorMode are ignored, and only IsSticky changes the markup.
    /// </summary>
    [Parameter] public AppBarPosition Position { get; set; }
    [Parameter] public AppBarMode Mode { get; set; }
    [Parameter] public AppBarColor ColorMode { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "header");
        b.AddAttribute(1, "class", "e-appbar");
        b.AddAttribute(2, "style", "display:flex;align-items:center" + (IsSticky ? ";position:sticky;top:0;z-index:1000" : ""));
        b.AddContent(3, ChildContent);
        b.CloseElement();
    }
}

public class AppBarSpacer : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-appbar-spacer");
        b.AddAttribute(2, "style", "flex-grow:1");
        b.CloseElement();
    }
}
