/*
 * Renders a column holding a Syncfusion card: the header shows Title and a toolbar of five icon
 * buttons (new, edit, download, delete, refresh), and the body shows the caller's Content
 * fragment. BuildRenderTree passes BuildCardBody as the card's child content, and BuildCardBody in
 * turn passes BuildToolbar as the header's child content. Each button is drawn by AddButton and
 * wired to a Click method that awaits the matching EventCallback parameter, if the parent bound
 * one, and then queues a rerender. Each button has a Hide and a Disable flag, and hiding a button
 * also disables it.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using System.Threading.Tasks;

namespace JoinWebUI.Components;

public class GenericCard : ComponentBase
{
    /// <summary>
    /// Whitespace markup placed between adjacent toolbar buttons, matching the text node Razor
    /// emits when buttons sit on separate lines.
    /// </summary>
    private const string ButtonSpacing = "\r\n                ";

    [Parameter]
    public RenderFragment Content { get; set; }

    [Parameter]
    public EventCallback OnClickNew { get; set; }
    [Parameter]
    public EventCallback OnClickEdit { get; set; }
    [Parameter]
    public EventCallback OnClickDownload { get; set; }
    [Parameter]
    public EventCallback OnClickDelete { get; set; }
    [Parameter]
    public EventCallback OnClickRefresh { get; set; }
    
    
    [Parameter]
    public bool DisableNew { get; set; } = false;
    [Parameter]
    public bool HideNew { get; set; } = false;
    
    [Parameter]
    public bool DisableEdit { get; set; } = false;
    [Parameter]
    public string Width { get; set; }
    [Parameter]
    public string Height { get; set; }
    [Parameter]
    public string MinHeight { get; set; }
    [Parameter]
    public bool HideEdit { get; set; } = false;
    
    
    [Parameter]
    public bool DisableDownload { get; set; } = false;
    [Parameter]
    public bool HideDownload { get; set; } = false;
    
    [Parameter]
    public bool DisableDelete { get; set; } = false;
    [Parameter]
    public bool HideDelete { get; set; } = false;

    [Parameter]
    public bool DisableRefresh { get; set; } = false;
    [Parameter]
    public bool HideRefresh { get; set; } = false;
    
    /// <summary>
    /// Shown in the card header whenever the parent supplies no Title.
    /// </summary>
    [Parameter]
    public string Title { get; set; } = "[Titolo]";

    // Disabilita i pulsanti se:
    // hide è true oppure disable è true
    private bool IsNewDisabled => HideNew || DisableNew;
    private bool IsEditDisabled => HideEdit || DisableEdit;
    private bool IsDownloadDisabled => HideDownload || DisableDownload;
    private bool IsDelDisabled => HideDelete || DisableDelete;
    private bool IsRefreshDisabled => HideRefresh || DisableRefresh;

    /// <summary>
    /// Sequence numbers here only need to be unique within this method, because each nested
    /// fragment has its own numbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col my-3");
        // Width feeds both min-width and max-width, so it fixes the column width; for example,
        // "300px" gives min-width:300px;max-width:300px. A null parameter leaves an empty value
        // such as "height:", which the browser ignores.
        builder.AddAttribute(2, "style", $"min-width:{Width};max-width:{Width};height:{Height};min-height:{MinHeight}");
        builder.OpenComponent<SfCard>(3);
        builder.AddComponentParameter(4, "CssClass", "e-card");
        // The cast turns the method group into a RenderFragment delegate, which the card invokes
        // to render its body.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildCardBody);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n\r\n\r\n");
        // The style block is not scoped, so it removes padding from every .e-card-content on the
        // page, not only this card's.
        builder.AddMarkupContent(7, "<style>\r\n    .e-card-content {\r\n        padding: 0px !important;\r\n    }\r\n\r\n</style>");
    }

    private void BuildCardBody(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CardHeader>(0);
        builder.AddComponentParameter(1, "Title", Title);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n        ");
        builder.OpenComponent<CardContent>(4);
        // Wraps the caller's Content in a fragment so it renders inside CardContent.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, Content)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Toolbar sequences 1, 3, 5, 7 and 9 are the buttons' region positions, and 2, 4, 6 and 8 are
    /// the spacers between them.
    /// </summary>
    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        AddButton(builder, 1, "e-icons icon-aggiungi-plus", ClickNew, HideNew, IsNewDisabled);
        builder.AddMarkupContent(2, ButtonSpacing);
        AddButton(builder, 3, "e-icons icon-edita", ClickEdit, HideEdit, IsEditDisabled);
        builder.AddMarkupContent(4, ButtonSpacing);
        AddButton(builder, 5, "e-icons icon-download-file", ClickDownload, HideDownload, IsDownloadDisabled);
        builder.AddMarkupContent(6, ButtonSpacing);
        AddButton(builder, 7, "e-icons icon-elimina", ClickDelete, HideDelete, IsDelDisabled);
        builder.AddMarkupContent(8, ButtonSpacing);
        AddButton(builder, 9, "e-icons icon-aggiorna", ClickRefresh, HideRefresh, IsRefreshDisabled);
        builder.CloseElement();
    }

    /// <summary>
    /// The region gives the button's frames their own numbering from 0, so the fixed numbers 0–6
    /// inside do not clash with the toolbar's numbers. Every toolbar call passes both flags.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int sequence, string iconCss, Func<Task> onClick, bool? hidden = null, bool? disabled = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SfButton>(0);
        builder.AddComponentParameter(1, "CssClass", "e-btn-blue");
        builder.AddComponentParameter(2, "IconCss", iconCss);
        builder.AddComponentParameter(3, "IconPosition", IconPosition.Left);
        // A null argument leaves the parameter out entirely rather than setting it to false.
        if (hidden.HasValue)
            builder.AddComponentParameter(4, "hidden", hidden.Value);
        if (disabled.HasValue)
            builder.AddComponentParameter(5, "Disabled", disabled.Value);
        // The MouseEventArgs are discarded; only onClick runs, with this component as the callback
        // receiver.
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // Gestore dei click con task
    private async Task ClickNew()
    {
        // With no bound handler, a click only triggers the rerender below.
        if (OnClickNew.HasDelegate)
            await OnClickNew.InvokeAsync();
        
        // Queues a rerender of this card through its dispatcher after the parent's handler has
        // finished; the returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    private async Task ClickEdit()
    {
        // Same pattern as ClickNew, for the edit button.
        if (OnClickEdit.HasDelegate)
            await OnClickEdit.InvokeAsync();
        
        InvokeAsync(StateHasChanged);
    }

    private async Task ClickDownload()
    {
        // Same pattern as ClickNew, for the download button.
        if (OnClickDownload.HasDelegate)
            await OnClickDownload.InvokeAsync();
        
        InvokeAsync(StateHasChanged);
    }

    private async Task ClickDelete()
    {
        // Same pattern as ClickNew, for the delete button.
        if (OnClickDelete.HasDelegate)
            await OnClickDelete.InvokeAsync();
        
        InvokeAsync(StateHasChanged);
    }

    private async Task ClickRefresh()
    {
        // Same pattern as ClickNew, for the refresh button.
        if (OnClickRefresh.HasDelegate)
            await OnClickRefresh.InvokeAsync();
        
        InvokeAsync(StateHasChanged);
    }
}
