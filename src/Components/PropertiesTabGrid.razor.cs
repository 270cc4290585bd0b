/*
 * Renders a read-only name/value property grid, built in code rather than markup, and adds a
 * clickable link column when any item carries a LinkKey. Parameters come from the parent. Each
 * parameter update applies ShowNull as a filter on the Value column of the captured grid, but only
 * once that grid reports items. Clicking a link combines the current model key with the link
 * number and asks the helper to load that object's properties. ForceUpdate lets the parent mark
 * the grid for refresh.
 */
using JoinWebUI.Pages;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Grids;
using System.Collections.ObjectModel;

namespace JoinWebUI.Components
{
    public class PropertiesTabGrid : ComponentBase
    {
        /// <summary>
        /// Hides the column headers and sets the cell font size; it is emitted as raw markup after
        /// the grid.
        /// </summary>
        private const string GridStyle =
            "<style>\r\n    .e-grid .e-gridcontent .e-rowcell {\r\n        font-size: 13px !important;\r\n    }\r\n\r\n" +
            "    .e-grid .e-gridheader .e-columnheader {\r\n        display: none;\r\n    }\r\n\r\n</style>";

        /// <summary>
        /// Key of current Ifc Model
        /// </summary>
        [Parameter]
        public string IfcModelKey { get; set; } = string.Empty;

        /// <summary>
        /// DataSource of grid
        /// </summary>
        [Parameter]
        public ObservableCollection<PropertyItem> DataSource { get; set; } = new ObservableCollection<PropertyItem>();

        /// <summary>
        /// Helper. Note: must be set by the caller.
        /// </summary>
        [Parameter]
        public FragmentsHelper Helper { get; set; } = null!;

        /// <summary>
        /// True to show null properties
        /// </summary>
        [Parameter]
        public bool ShowNull { get; set; } = true;
        /// <summary>
        /// Copy of ShowNull taken on each parameter update, which decides whether the Value column
        /// is filtered.
        /// </summary>
        private bool _showNull = true;

        /// <summary>
        /// This unrendered placeholder is replaced by the reference capture in BuildRenderTree, so
        /// calls made before the first render reach this instance instead of the live grid.
        /// </summary>
        private SfGrid<PropertyItem> _grid { get; set; } = new SfGrid<PropertyItem>();

        /// <summary>
        /// Sequence numbers are literals tied to each call site, so the renderer can match frames
        /// between renders; nested fragments continue the numbering rather than reusing it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfGrid<PropertyItem>>(0);
            builder.AddComponentParameter(1, "DataSource", DataSource);
            builder.AddComponentParameter(2, "AllowSelection", true);
            builder.AddComponentParameter(3, "AllowGrouping", false);
            builder.AddComponentParameter(4, "AllowFiltering", true);
            builder.AddComponentParameter(5, "AllowReordering", false);
            builder.AddComponentParameter(6, "AllowResizing", false);
            builder.AddComponentParameter(7, "AllowSorting", false);
            builder.AddComponentParameter(8, "AllowMultiSorting", false);
            builder.AddComponentParameter(9, "RowHeight", 24d);
            // The grid invokes this fragment to collect its selection, edit and filter settings
            // and its column definitions.
            builder.AddAttribute(10, "ChildContent", (RenderFragment)RenderGridContent);
            // Runs after render and points _grid at the live grid, which OnParametersSetAsync and
            // ForceUpdate then act on.
            builder.AddComponentReferenceCapture(52, grid => _grid = (SfGrid<PropertyItem>)grid);
            builder.CloseComponent();
            builder.AddMarkupContent(53, "\r\n\r\n");
            builder.AddMarkupContent(54, GridStyle);
        }

        private void RenderGridContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridSelectionSettings>(11);
            builder.AddComponentParameter(12, "Type", SelectionType.Single);
            builder.AddComponentParameter(13, "EnableSimpleMultiRowSelection", false);
            builder.AddComponentParameter(14, "CheckboxOnly", false);
            builder.AddComponentParameter(15, "Mode", SelectionMode.Both);
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\r\n    ");

            builder.OpenComponent<GridEditSettings>(17);
            builder.AddComponentParameter(18, "AllowAdding", false);
            builder.AddComponentParameter(19, "AllowDeleting", false);
            builder.AddComponentParameter(20, "AllowEditing", false);
            builder.AddComponentParameter(21, "ShowDeleteConfirmDialog", true);
            // Batch mode is set, but adding, deleting and editing are all switched off, so the
            // grid stays read-only.
            builder.AddComponentParameter(22, "Mode", EditMode.Batch);
            builder.AddComponentParameter(23, "AllowEditOnDblClick", false);
            builder.CloseComponent();
            builder.AddMarkupContent(24, "\r\n    ");

            builder.OpenComponent<GridFilterSettings>(25);
            // Excel-style filtering is the grid filter type in force when OnParametersSetAsync
            // filters the Value column.
            builder.AddComponentParameter(26, "Type", Syncfusion.Blazor.Grids.FilterType.Excel);
            builder.CloseComponent();
            builder.AddMarkupContent(27, "\r\n    ");

            builder.OpenComponent<GridColumns>(28);
            builder.AddAttribute(29, "ChildContent", (RenderFragment)RenderColumns);
            builder.CloseComponent();
        }

        private void RenderColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumn>(30);
            builder.AddComponentParameter(31, "Field", "Name");
            builder.AddComponentParameter(32, "Type", ColumnType.String);
            builder.AddComponentParameter(33, "AllowEditing", false);
            builder.AddComponentParameter(34, "Width", "40%");
            builder.CloseComponent();
            builder.AddMarkupContent(35, "\r\n        ");

            builder.OpenComponent<GridColumn>(36);
            builder.AddComponentParameter(37, "Field", "Value");
            builder.AddComponentParameter(38, "Type", ColumnType.String);
            builder.AddComponentParameter(39, "AllowEditing", false);
            builder.AddComponentParameter(40, "Width", "60%");
            builder.CloseComponent();

            // HasLink is checked on every render, so the link column appears or disappears as
            // DataSource changes.
            if (HasLink)
            {
                builder.OpenComponent<GridColumn>(41);
                builder.AddComponentParameter(42, "Field", "LinkKey");
                builder.AddComponentParameter(43, "Type", ColumnType.Long);
                builder.AddComponentParameter(44, "AllowEditing", false);
                builder.AddComponentParameter(45, "Width", "20%");
                // Each link cell is drawn by RenderLinkCell, with the row item passed as the
                // context.
                builder.AddAttribute(46, "Template", (RenderFragment<object>)RenderLinkCell);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Draws nothing when the context is not a PropertyItem or its LinkKey is null; otherwise
        /// it draws an anchor whose text is "#" plus the key, e.g. LinkKey 42 shows "#42".
        /// </summary>
        private RenderFragment RenderLinkCell(object context) => builder =>
        {
            long? linkKey = (context as PropertyItem)?.LinkKey;
            if (!linkKey.HasValue) return;

            // Copied to a local so the click lambda captures this row's value.
            long key = linkKey.Value;
            builder.OpenElement(47, "a");
            // The href keeps the browser from navigating, leaving the onclick callback to handle
            // the click.
            builder.AddAttribute(48, "href", "javascript:void(null);");
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnLinkClick(key)));
            builder.AddContent(50, "#");
            builder.AddContent(51, key);
            builder.CloseElement();
        };

        /// <summary>
        /// Events of grid
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            _showNull = ShowNull;

            // Skipped when the grid has no rows, including before the reference capture has
            // replaced the placeholder.
            if (_grid.TotalItemCount > 0)
            {
                if (_showNull)
                {
                    // Showing nulls removes any filter on the Value column.
                    await _grid.ClearFilteringAsync("Value");
                }
                else
                {
                    // Enum.GetName yields "NotEqual", so op becomes "notequal"; rows whose Value
                    // equals the helper's null placeholder are hidden.
                    string op = (Enum.GetName(Operator.NotEqual) ?? string.Empty).ToLower();
                    await _grid.FilterByColumnAsync("Value", op, FragmentsHelper.NullPlaceHolder);
                }

                // Flags the grid for refresh, and StateHasChanged re-renders this component so the
                // filter change shows.
                _grid.ForceUpdate = true;

                StateHasChanged();
            }
        }

        private bool HasLink
        {
            get
            {
                // True when at least one item has a LinkKey; an empty DataSource gives false.
                return DataSource.Any(item => item.LinkKey != null);
            }
        }

        /// <summary>
        /// Force update of the grid
        /// </summary>
        public void ForceUpdate()
        {
            // Only sets the grid's flag and does not request a render from this component.
            _grid.ForceUpdate = true;
        }

        private void OnLinkClick(long linkKey)
        {
            // Link clicks do nothing when no helper was supplied.
            if (Helper == null) return;

            // The link number is resolved within the current model by pairing it with IfcModelKey.
            ObjectKey newId = new ObjectKey(IfcModelKey, linkKey);

            Helper.LoadProperties(newId, true);
        }
    }
}
