// Stand-in for Syncfusion.Blazor.Popups: a div dialog (modal overlay, header, content, footer
// buttons) and the alert/confirm dialog service shown through SfDialogProvider.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Internal;

namespace Syncfusion.Blazor.Popups;

/// <summary>
/// Renders SfDialog as a fixed div filled from DialogTemplates, DialogButtons and DialogEvents,
/// with a click-catching overlay when it is modal. SfDialogService queues alert and confirm
/// requests, and SfDialogProvider shows the first one and settles it with the button that was
/// clicked. Animation, dragging, resizing and Target placement are not done.
/// </summary>
public enum DialogEffect { FadeZoom }
public enum ResizeDirection { All }
public enum ButtonType { Button, Submit, Reset }

public class OverlayModalClickEventArgs { }

public class SfDialog : SfHost
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public bool ShowCloseIcon { get; set; }
    [Parameter] public bool IsModal { get; set; }
    [Parameter] public bool CloseOnEscape { get; set; } = true;
    /// <summary>
    /// EnableResize, AllowDragging, EnablePersistence, AllowPrerender and Target are ignored, so
    /// the dialog is always centred in the viewport and can't be moved or resized, unlike
    /// Syncfusion's.
    /// </summary>
    [Parameter] public bool EnableResize { get; set; }
    [Parameter] public bool EnablePersistence { get; set; }
    [Parameter] public bool AllowDragging { get; set; }
    [Parameter] public bool AllowPrerender { get; set; }
    [Parameter] public string? Target { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? FooterTemplate { get; set; }
    [Parameter] public ResizeDirection[]? ResizeHandles { get; set; }
    [Parameter] public double ZIndex { get; set; } = 1000;
    [Parameter] public RenderFragment? ChildContent { get; set; }

    private bool _shown, _suppliedVisible, _closedPending;

    // Only a change of the Visible parameter shows or hides the dialog: a parent that passes the
    // same value on every render leaves a dialog opened through ShowAsync open.
    public override Task SetParametersAsync(ParameterView parameters)
    {
        if (parameters.TryGetValue<bool>(nameof(Visible), out var visible) && visible != _suppliedVisible)
        {
            _suppliedVisible = visible;
            _closedPending |= _shown && !visible;
            _shown = visible;
        }
        return base.SetParametersAsync(parameters);
    }

    public Task ShowAsync()
    {
        _shown = true;
        return InvokeAsync(StateHasChanged);
    }

    public async Task HideAsync()
    {
        if (!_shown) return;
        _shown = false;
        await InvokeAsync(StateHasChanged);
        await RaiseClosed();
    }

    private async Task CloseByUser()
    {
        if (!_shown) return;
        _shown = _suppliedVisible = false;
        await VisibleChanged.InvokeAsync(false);
        (UnmatchedAttributes?.GetValueOrDefault("onclose") as Delegate)?.DynamicInvoke();
        await RaiseClosed();
    }

    private Task RaiseClosed() => Get<DialogEvents>()?.Closed.InvokeAsync(null) ?? Task.CompletedTask;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_closedPending) return;
        _closedPending = false;
        await RaiseClosed();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var z = (int)ZIndex;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-dlg-container");
        b.AddAttribute(2, "style", _shown ? null : "display:none");
        if (_shown && IsModal)
        {
            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "e-dlg-overlay");
            b.AddAttribute(5, "style", $"position:fixed;inset:0;background:rgba(0,0,0,.3);z-index:{z}");
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                Get<DialogEvents>()?.OnOverlayModalClick.InvokeAsync(new OverlayModalClickEventArgs()) ?? Task.CompletedTask));
            b.CloseElement();
        }
        b.OpenElement(7, "div");
        b.AddMultipleAttributes(8, UnmatchedAttributes?.Where(a => a.Key != "onclose"));
        b.AddAttribute(9, "id", ID);
        b.AddAttribute(10, "class", Sf.Css("e-dialog e-popup", CssClass));
        b.AddAttribute(11, "role", "dialog");
        b.AddAttribute(12, "tabindex", "-1");
        b.AddAttribute(13, "style", $"position:fixed;inset:0;margin:auto;width:{Width ?? "fit-content"};height:{Height ?? "fit-content"};max-width:100%;max-height:100%;{(Height == null ? "" : "overflow:auto;")}background:#fff;z-index:{z + 1}");
        b.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => CloseOnEscape && e.Key == "Escape" ? CloseByUser() : Task.CompletedTask));
        Host(b, 15, this, ChildContent, Body);
        b.CloseElement();
        b.CloseElement();
    }

    private void Body(RenderTreeBuilder b)
    {
        if (!_shown) return;
        var templates = Get<DialogTemplates>();
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-dlg-header-content");
        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "e-dlg-header");
        b.AddContent(4, templates?.Header);
        b.CloseElement();
        if (ShowCloseIcon)
        {
            b.OpenElement(5, "button");
            b.AddAttribute(6, "type", "button");
            b.AddAttribute(7, "class", "e-dlg-closeicon-btn");
            b.AddAttribute(8, "title", "Close");
            b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseByUser));
            b.AddContent(10, "×");
            b.CloseElement();
        }
        b.CloseElement();
        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "e-dlg-content");
        b.AddContent(13, templates?.Content);
        b.CloseElement();
        var buttons = Get<DialogButtons>();
        if (buttons != null || FooterTemplate != null)
        {
            b.OpenElement(14, "div");
            b.AddAttribute(15, "class", "e-footer-content");
            b.AddContent(16, FooterTemplate);
            b.AddContent(17, buttons?.ChildContent);
            b.CloseElement();
        }
    }
}

public class DialogTemplates : SfSetting
{
    [Parameter] public RenderFragment? Header { get; set; }
    [Parameter] public RenderFragment? Content { get; set; }
}

public class DialogButtons : SfSetting
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
}

public class DialogEvents : SfSetting
{
    [Parameter] public EventCallback<OverlayModalClickEventArgs> OnOverlayModalClick { get; set; }
    [Parameter] public EventCallback<object> Closed { get; set; }
}

/// <summary>
/// Renders nothing and applies no effect, so the dialog appears and disappears at once.
/// </summary>
public class DialogAnimationSettings : ComponentBase
{
    [Parameter] public DialogEffect Effect { get; set; }
    [Parameter] public double Duration { get; set; }
}

public class DialogButton : ComponentBase
{
    [Parameter] public string? Content { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool IsPrimary { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public ButtonType Type { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", Type.ToString().ToLowerInvariant());
        b.AddAttribute(2, "class", Sf.Css("e-btn", CssClass, IsPrimary ? "e-primary" : null));
        b.AddAttribute(3, "disabled", Disabled);
        b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Disabled ? Task.CompletedTask : OnClick.InvokeAsync(e)));
        b.AddContent(5, Content);
        b.CloseElement();
    }
}

// The options the app's presets pass as the third argument of AlertAsync/ConfirmAsync.
public class DialogOptions
{
    public string? Width { get; set; }
    public bool ShowCloseIcon { get; set; } = true;
    public DialogButtonOptions? PrimaryButtonOptions { get; set; }
    public DialogButtonOptions? CancelButtonOptions { get; set; }
}

public class DialogButtonOptions
{
    public string? Content { get; set; }
}

public class SfDialogService
{
    internal sealed record Request(string Content, string? Title, DialogOptions? Options, bool Confirm)
    {
        public readonly TaskCompletionSource<bool> Answer = new();
    }

    internal readonly List<Request> Requests = new();
    internal event Action? Changed;

    public Task AlertAsync(string content, string? title = null, DialogOptions? options = null) => Show(new(content, title, options, false));

    public Task<bool> ConfirmAsync(string content, string? title = null, DialogOptions? options = null) => Show(new(content, title, options, true));

    private Task<bool> Show(Request request)
    {
        Requests.Add(request);
        Changed?.Invoke();
        return request.Answer.Task;
    }

    internal void Answer(Request request, bool ok)
    {
        Requests.Remove(request);
        Changed?.Invoke();
        request.Answer.TrySetResult(ok);
    }
}

// Shows the service's alerts and confirms, one at a time, and returns the button the user clicked.
public class SfDialogProvider : ComponentBase, IDisposable
{
    [Inject] private SfDialogService Service { get; set; } = null!;

    protected override void OnInitialized() => Service.Changed += Update;
    public void Dispose() => Service.Changed -= Update;
    private void Update() => InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var r = Service.Requests.FirstOrDefault();
        if (r == null) return;
        var o = r.Options;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-dlg-overlay");
        b.AddAttribute(2, "style", "position:fixed;inset:0;background:rgba(0,0,0,.3);z-index:1100");
        b.CloseElement();
        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "e-dialog e-popup e-dlg-service");
        b.AddAttribute(5, "role", "dialog");
        b.AddAttribute(6, "tabindex", "-1");
        b.AddAttribute(7, "style", $"position:fixed;inset:0;margin:auto;width:{o?.Width ?? "400px"};height:fit-content;max-width:100%;background:#fff;z-index:1101");
        b.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => { if (e.Key == "Escape") Service.Answer(r, false); }));
        b.OpenElement(9, "div");
        b.AddAttribute(10, "class", "e-dlg-header-content");
        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "e-dlg-header");
        b.AddContent(13, r.Title);
        b.CloseElement();
        if (o?.ShowCloseIcon ?? true) AddButton(b, 14, "e-dlg-closeicon-btn", "×", r, false);
        b.CloseElement();
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "e-dlg-content");
        b.AddAttribute(22, "style", "white-space:pre-line");
        b.AddContent(23, r.Content);
        b.CloseElement();
        b.OpenElement(24, "div");
        b.AddAttribute(25, "class", "e-footer-content");
        AddButton(b, 26, "e-btn e-primary", o?.PrimaryButtonOptions?.Content ?? "OK", r, true);
        if (r.Confirm) AddButton(b, 32, "e-btn", o?.CancelButtonOptions?.Content ?? "Cancel", r, false);
        b.CloseElement();
        b.CloseElement();
    }

    private void AddButton(RenderTreeBuilder b, int seq, string css, string text, SfDialogService.Request r, bool ok)
    {
        b.OpenElement(seq, "button");
        b.AddAttribute(seq + 1, "type", "button");
        b.AddAttribute(seq + 2, "class", css);
        b.AddAttribute(seq + 3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Service.Answer(r, ok)));
        b.AddContent(seq + 4, text);
        b.CloseElement();
    }
}
