// Stand-in for Syncfusion.Blazor.SplitButtons: a drop-down button whose menu opens on click and
// reports the chosen item through ItemSelected.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Internal;

namespace Syncfusion.Blazor.SplitButtons;

public enum SplitButtonIconPosition { Top }

public class MenuEventArgs { public DropDownMenuItem Item { get; set; } = null!; }

public class SfDropDownButton : SfHost
{
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool EnableRtl { get; set; }
    [Parameter] public SplitButtonIconPosition IconPosition { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal bool Open;

    private void Toggle(bool open)
    {
        Open = open;
        foreach (var menu in All<DropDownMenuItems>()) menu.Update();
    }

    internal async Task Select(DropDownMenuItem item)
    {
        Toggle(false);
        StateHasChanged();
        await (Get<DropDownButtonEvents>()?.ItemSelected.InvokeAsync(new MenuEventArgs { Item = item }) ?? Task.CompletedTask);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // The root is a div with role button, where Syncfusion renders a button element.
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, UnmatchedAttributes);
        b.AddAttribute(2, "class", Sf.Css("e-dropdown-btn e-btn", CssClass));
        b.AddAttribute(3, "role", "button");
        b.AddAttribute(4, "style", "position:relative;display:inline-block;cursor:pointer");
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(!Open)));
        // While the menu is open, a transparent fixed layer covers the page; a click on it bubbles
        // to this root and closes the menu, in place of Syncfusion's own handling of clicks
        // outside the popup.
        if (Open)
        {
            b.OpenElement(6, "div");
            b.AddAttribute(7, "style", "position:fixed;inset:0;z-index:1050");
            b.CloseElement();
        }
        Host(b, 8, this, ChildContent, _ => { });
        b.CloseElement();
    }
}

public class DropDownButtonEvents : SfSetting
{
    [Parameter] public EventCallback<MenuEventArgs> ItemSelected { get; set; }
}

public class DropDownMenuItems : SfSetting
{
    [CascadingParameter] private SfDropDownButton? Button { get; set; }
    internal void Update() => InvokeAsync(StateHasChanged);
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Button?.Open != true) return;
        b.OpenElement(0, "ul");
        b.AddAttribute(1, "class", "e-dropdown-popup e-ul");
        b.AddAttribute(2, "style", "position:absolute;right:0;z-index:1051;background:#fff;border:1px solid #ccc;list-style:none;margin:0;padding:4px 0;min-width:12rem;text-align:left");
        b.AddContent(3, ChildContent);
        b.CloseElement();
    }
}

public class DropDownMenuItem : ComponentBase
{
    [CascadingParameter] private SfDropDownButton? Button { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? IconCss { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool Separator { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? UnmatchedAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Sf.IsHidden(UnmatchedAttributes)) return;
        b.OpenElement(0, "li");
        if (Separator)
        {
            b.AddAttribute(1, "class", "e-item e-separator");
            b.AddAttribute(2, "style", "border-top:1px solid #ccc;margin:4px 0");
            b.CloseElement();
            return;
        }
        b.AddAttribute(3, "id", Id);
        b.AddAttribute(4, "class", Sf.Css("e-item", Disabled ? "e-disabled" : null));
        b.AddAttribute(5, "style", "padding:0 1rem;white-space:nowrap" + (Disabled ? ";opacity:.5" : ""));
        b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Disabled || Button == null ? Task.CompletedTask : Button.Select(this)));
        b.AddEventStopPropagationAttribute(7, "onclick", true);
        if (IconCss != null)
        {
            b.OpenElement(8, "span");
            b.AddAttribute(9, "class", Sf.Css("e-menu-icon", IconCss));
            b.CloseElement();
        }
        b.AddContent(10, " ");
        b.AddContent(11, Text);
        b.CloseElement();
    }
}
