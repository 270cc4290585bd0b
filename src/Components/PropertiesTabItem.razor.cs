/*
 * Code-behind for a Blazor component that receives named groups of property items, a helper and
 * display flags, and lets a parent re-render it through ForceUpdate.
 */
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components;
using System.Collections.ObjectModel;
using Syncfusion.Blazor;

namespace JoinWebUI.Components;

public partial class PropertiesTabItem : ComponentBase
{
    /// <summary>
    /// Each entry pairs a collection name with its property items.
    /// </summary>
    [Parameter]
    public ObservableCollection<(string Collection, ObservableCollection<PropertyItem> Properties)> DataSource { get; set; } = [];

    [Parameter]
    public FragmentsHelper Helper { get; set; } = null!;

    [Parameter]
    public bool ShowNull { get; set; } = true;

    [Parameter]
    public bool IsQuantities { get; set; } = false;

    protected override void OnParametersSet()
    {
    }

    private List<PropertiesTabGrid> items = new();

    public void ForceUpdate()
    {
        StateHasChanged();
    }


}
