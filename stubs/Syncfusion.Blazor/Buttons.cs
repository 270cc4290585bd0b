// Stand-in for Syncfusion.Blazor.Buttons: button, icon, check box and switch as plain HTML.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Internal;

namespace Syncfusion.Blazor.Buttons
{
    /// <summary>
    /// Only Left and Right exist here. Syncfusion's IconPosition also has Top and Bottom, which put
    /// the icon above or below the text.
    /// </summary>
    public enum IconPosition { Left, Right }
    /// <summary>
    /// Only After exists here. Syncfusion also has Before, which puts the label ahead of the box.
    /// </summary>
    public enum LabelPosition { After }

    public class ChangeEventArgs<T> { public T Checked { get; set; } = default!; }

    public class SfButton : ComponentBase
    {
        [Parameter] public string? CssClass { get; set; }
        [Parameter] public string? IconCss { get; set; }
        [Parameter] public IconPosition IconPosition { get; set; }
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public bool IsPrimary { get; set; }
        [Parameter] public string? Content { get; set; }
        [Parameter] public string? Type { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public Dictionary<string, object>? HtmlAttributes { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? UnmatchedAttributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "button");
            b.AddMultipleAttributes(1, HtmlAttributes);
            b.AddMultipleAttributes(2, UnmatchedAttributes);
            b.AddAttribute(3, "type", Type ?? (HtmlAttributes?.GetValueOrDefault("type") as string) ?? "button");
            b.AddAttribute(4, "class", Sf.Css("e-btn", CssClass, IsPrimary ? "e-primary" : null));
            b.AddAttribute(5, "disabled", Disabled);
            Sf.Hidden(b, 6, UnmatchedAttributes);
            b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Disabled ? Task.CompletedTask : OnClick.InvokeAsync(e)));
            if (IconCss != null && IconPosition == IconPosition.Left) Icon(b, 8, "e-icon-left");
            b.AddContent(10, Content);
            b.AddContent(11, ChildContent);
            if (IconCss != null && IconPosition == IconPosition.Right) Icon(b, 12, "e-icon-right");
            b.CloseElement();
        }

        private void Icon(RenderTreeBuilder b, int seq, string side)
        {
            b.OpenElement(seq, "span");
            b.AddAttribute(seq + 1, "class", Sf.Css("e-btn-icon", IconCss, side));
            b.CloseElement();
        }
    }

    public class SfIcon : ComponentBase
    {
        [Parameter] public string? IconCss { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", Sf.Css("e-icons", IconCss));
            b.CloseElement();
        }
    }

    public class SfCheckBox<TChecked> : SfToggle<TChecked>
    {
        [Parameter] public string? CssClass { get; set; }
        [Parameter] public string? Label { get; set; }
        [Parameter] public LabelPosition LabelPosition { get; set; }
        [Parameter] public EventCallback<ChangeEventArgs<TChecked>> ValueChange { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }

        internal override string Kind => Sf.Css("e-checkbox-wrapper", CssClass);
        internal override Task Changed() => ValueChange.InvokeAsync(new ChangeEventArgs<TChecked> { Checked = Checked });
        internal override void Caption(RenderTreeBuilder b)
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "e-label");
            b.AddContent(2, Label);
            b.AddContent(3, ChildContent);
            b.CloseElement();
        }
    }

    /// <summary>
    /// Unlike Syncfusion's switch, this one has no ValueChange event and no OnLabel or OffLabel
    /// text. It raises only CheckedChanged, and a ValueChange passed to it is captured among the
    /// unmatched attributes and written onto the input.
    /// </summary>
    public class SfSwitch<TChecked> : SfToggle<TChecked>
    {
        internal override string Kind => "e-switch-wrapper";
    }
}

namespace Syncfusion.Blazor.Internal
{
    // Check box and switch: a checkbox input bound two ways through Checked/CheckedChanged.
    public abstract class SfToggle<TChecked> : ComponentBase
    {
        [Parameter] public TChecked Checked { get; set; } = default!;
        [Parameter] public EventCallback<TChecked> CheckedChanged { get; set; }
        [Parameter] public Expression<Func<TChecked>>? CheckedExpression { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? UnmatchedAttributes { get; set; }
        [CascadingParameter] private EditContext? EditContext { get; set; }
        private TChecked? _supplied;

        internal abstract string Kind { get; }
        internal virtual Task Changed() => Task.CompletedTask;
        internal virtual void Caption(RenderTreeBuilder b) { }

        public override Task SetParametersAsync(ParameterView parameters)
        {
            var current = Checked;
            var keep = Sf.Unchanged(parameters, nameof(Checked), ref _supplied);
            parameters.SetParameterProperties(this);
            if (keep) Checked = current;
            return base.SetParametersAsync(ParameterView.Empty);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "label");
            b.AddAttribute(1, "class", Kind);
            b.OpenElement(2, "input");
            b.AddMultipleAttributes(3, UnmatchedAttributes);
            b.AddAttribute(4, "type", "checkbox");
            b.AddAttribute(5, "checked", Checked is true);
            b.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Toggle));
            b.CloseElement();
            b.OpenRegion(7);
            Caption(b);
            b.CloseRegion();
            b.CloseElement();
        }

        private async Task Toggle(ChangeEventArgs e)
        {
            Checked = Sf.To<TChecked>(e.Value is bool v ? v : Checked is not true);
            await CheckedChanged.InvokeAsync(Checked);
            if (CheckedExpression != null) EditContext?.NotifyFieldChanged(FieldIdentifier.Create(CheckedExpression));
            await Changed();
            if (UnmatchedAttributes?.GetValueOrDefault("onchange") is EventCallback<ChangeEventArgs> onchange) await onchange.InvokeAsync(e);
        }
    }
}
