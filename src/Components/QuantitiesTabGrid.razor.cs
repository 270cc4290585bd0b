/*
 * Code-behind for a Blazor grid of property items that filters the Value column each time
 * parameters are set, hiding rows equal to the null placeholder when ShowNull is false.
 */
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Grids;
using System.Collections.ObjectModel;
using Action = Syncfusion.Blazor.Grids.Action;

namespace JoinWebUI.Components;

public partial class QuantitiesTabGrid : ComponentBase
{
    [Parameter] public ObservableCollection<PropertyItem> DataSource { get; set; } = [];
    [Parameter] public bool ShowNull { get; set; } = true;

    bool _showNull = true;

    private SfGrid<PropertyItem> _grid { get; set; } = new();

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        _showNull = ShowNull;

        // Filtering is skipped while the grid reports zero items.
        if (_grid.TotalItemCount > 0)
        {
            if (_showNull)
            {
                await _grid.ClearFilteringAsync("Value");
            }
            else
            {
                string col = "Value";
                // The enum name is lowercased, so NotEqual is passed as notequal.
                string op = Syncfusion.Blazor.Operator.NotEqual.ToString().ToLower();
                string val = FragmentsHelper.NullPlaceHolder;

                await _grid.FilterByColumnAsync(col,
                    op,
                    val);
            }

            // Flags the grid to refresh before re-rendering with the new filter.
            _grid.ForceUpdate = true;
            StateHasChanged();
        }
    }

    public void ForceUpdate()
    {
        _grid.ForceUpdate = true;
    }
}
