/*
 * Renders a card holding a Syncfusion data grid of untyped records, with a header row of New,
 * Edit, Download, Delete and Refresh buttons that pass the current selection to the parent through
 * event callbacks. Columns come from ColumnInfo, in its order. Names listed in StandardFields are
 * bound directly, while other names are looked up on DataType by reflection and drawn through a
 * template. The grid instance is captured into _grid during rendering, and both the buttons'
 * Disabled flags and the click handlers read the selection from it. After each handler a re-render
 * is queued, so the buttons follow the new selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Grids;
using GridRowSelectEventArgs = Syncfusion.Blazor.Grids.RowSelectEventArgs<object>;
using GridRowDeselectEventArgs = Syncfusion.Blazor.Grids.RowDeselectEventArgs<object>;
using SfButton = Syncfusion.Blazor.Buttons.SfButton;
using SfIcon = Syncfusion.Blazor.Buttons.SfIcon;
using IconPosition = Syncfusion.Blazor.Buttons.IconPosition;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;

namespace JoinWebUI.Components
{
    /// <summary>
    /// Markup is built in code by BuildRenderTree, so every parameter below is read again on each
    /// render.
    /// </summary>
    public class DataGridCard : ComponentBase
    {
        /// <summary>
        /// Records shown by the grid. Non-standard columns read each record through DataType's
        /// PropertyInfo, so every item should be an instance of that type.
        /// </summary>
        [Parameter]
        public IEnumerable<object> DataSource   { get; set; }
        /// <summary>
        /// Type searched by name for each column outside StandardFields. It must be set whenever
        /// ColumnInfo holds such a column, since GetProperty is called on it.
        /// </summary>
        [Parameter]
        public Type DataType                    { get; set; }

        /// <summary>
        /// This property declares which model fields are visible.
        /// A model field will be visible only if it's declared here.
        /// Postion of a model field here is also respected in the datagrid.
        /// Example 
        /// ColumnInfo = new VisibleColumnsList
        ///     {
        ///         new ColumnDefinition("Id"       , "ID"            , "70"),
        ///         new ColumnDefinition("Nome"     , L["name"       ] , "100"),
        ///         new ColumnDefinition("UserGUID" , L["UserGUID"   ] , "170"),
        ///     };
        /// </summary>
        [Parameter]
        public VisibleColumnsList ColumnInfo    { get; set; }

        /// <summary>
        /// A handler both makes the New button visible and is required to enable it. The callback
        /// gets no record.
        /// </summary>
        [Parameter]
        public EventCallback OnClickNew { get; set; }
        
        /// <summary>
        /// Receives the one selected record. The Edit button is enabled only when exactly one row
        /// is selected.
        /// </summary>
        [Parameter]
        public EventCallback<object> OnClickEdit { get; set; }

        /// <summary>
        /// Receives a copy of every selected record. The grid's selection is cleared after the
        /// handler finishes.
        /// </summary>
        [Parameter]
        public EventCallback<object[]> OnClickDelete { get; set; }

        /// <summary>
        /// Receives a copy of every selected record. Unlike delete, the selection is kept
        /// afterwards.
        /// </summary>
        [Parameter]
        public EventCallback<object[]>  OnClickDownload { get; set; }

        /// <summary>
        /// Runs after the grid's selection has been cleared. Without a handler, Refresh only clears
        /// the selection.
        /// </summary>
        [Parameter]
        public EventCallback OnClickRefresh { get; set; }

        private GridSelectionSettings _selectionSettings { get { return new GridSelectionSettings(){Type =( MultiSelect ? SelectionType.Multiple : SelectionType.Single) , EnableSimpleMultiRowSelection = true, CheckboxOnly = this.ShowCheckbox, Mode =  SelectionMode.Row}; } }
        /// <summary>
        /// Gets the whole current selection as an array after each select or deselect, not just the
        /// row that changed.
        /// </summary>
        [Parameter]
        public EventCallback<object[]> OnRowSelectionChanged { get; set; }

        /// <summary>
        /// Gets the data item of the double-clicked row.
        /// </summary>
        [Parameter]
        public EventCallback<object> OnRecordDoubleClick { get; set; }



        /// <summary>
        /// Besides disabling the New button, this also turns off AllowAdding in the grid's edit
        /// settings.
        /// </summary>
        [Parameter] public bool DisableNew { get; set; } = false;
        [Parameter] public bool DisableEdit { get; set; } = false;
        /// <summary>
        /// Besides disabling the Delete button, this also turns off AllowDeleting in the grid's
        /// edit settings.
        /// </summary>
        [Parameter] public bool DisableDelete { get; set; } = false;
        [Parameter] public bool DisableDownload { get; set; } = false;
        [Parameter] public bool DisableRefresh { get; set; } = false;
        /// <summary>
        /// Switches the grid between single and multiple selection. Edit still needs exactly one
        /// selected row either way.
        /// </summary>
        [Parameter] public bool MultiSelect { get; set; } = false;
        [Parameter] public bool ShowCheckbox { get; set; } = false;
        /// <summary>
        /// Grid-wide editing switch. Columns narrow it further: standard fields are never editable,
        /// and reflected fields only when the property has a setter.
        /// </summary>
        [Parameter] public bool AllowEditing { get; set; } = false;
        /// <summary>
        /// Used as both min-width and max-width of the outer div, so it fixes the card's width.
        /// </summary>
        [Parameter] public string Width { get; set; }
        [Parameter] public string Height { get; set; }
        [Parameter] public string Title { get; set; } = "[Titolo]";
        [Parameter] public string MinHeight { get; set; } 
        [Parameter] public string NoRecordsString { get; set; } = "[Nessun elemento trovato]";

        private List<GridColumn> _columns = new List<GridColumn>();



        bool IsNewDisabled { get { return !OnClickNew.HasDelegate || DisableNew; } }
        /// <summary>
        /// Edit needs exactly one selected row. Before the grid is captured the count is null, and
        /// null != 1 is true, so the button starts disabled.
        /// </summary>
        bool IsEditDisabled { get { return !OnClickEdit.HasDelegate || DisableEdit || _grid?.SelectedRecords?.Count() != 1; } }
        /// <summary>
        /// The lifted comparison null &lt; 1 is false, so while _grid or its selection is null this
        /// rule alone does not disable the button. Only a real empty selection does.
        /// </summary>
        bool IsDownloadDisabled { get { return !OnClickDownload.HasDelegate || DisableDownload || _grid?.SelectedRecords?.Count() < 1; } }
        bool IsDelDisabled { get { return !OnClickDelete.HasDelegate || DisableDelete || _grid?.SelectedRecords?.Count() < 1; } }

        
        
        
        /// <summary>
        /// Field names bound straight to the grid without a DataType lookup, a template or editing.
        /// See the column loop in BuildRenderTree.
        /// </summary>
        public static ReadOnlyCollection<string> StandardFields = new List<string>
        {
            "Nome",
            "Descrizione",
            "Valore"
        }.AsReadOnly();
        
        
        /// <summary>
        /// This class declares which model fields are visible, and also their position.
        /// </summary>
        public class VisibleColumnsList : KeyedCollection<string, ColumnDefinition>
        {
            /// <summary>
            /// Makes FieldName the key, so ColumnInfo[name] finds a definition by field name.
            /// Adding two definitions with the same FieldName throws an ArgumentException.
            /// </summary>
            protected override string GetKeyForItem(ColumnDefinition item)
            {
                return item.FieldName;
            }
        }

        /// <summary>
        /// This struct declares the visililty for a model field, and also its displayed header text.
        /// </summary>
        public struct ColumnDefinition
        {
            public string FieldName;
            public string HeaderText;
            /// <summary>
            /// Width string handed unchanged to the grid column, for example "70".
            /// </summary>
            public string Width;
            public ColumnDefinition(string fieldName, string headerText, string width)
            {
                FieldName = fieldName;
                HeaderText = headerText;
                Width = width;
            }
        };

    #region Layout
    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position. This lets the renderer
    /// diff the same structure between renders, even inside loops that emit many columns.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col my-3");
        // Null parameters leave an empty value here. For example, Width "300px" with Height null
        // gives "min-width:300px;max-width:300px;height:;min-height:".
        builder.AddAttribute(2, "style", "min-width:" + Width + ";max-width:" + Width + ";height:" + Height + ";min-height:" + MinHeight);
        builder.OpenComponent<SfCard>(3);
        builder.AddComponentParameter(4, "CssClass", "e-card");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<CardHeader>(6);
            cardBuilder.AddComponentParameter(7, "Title", Title);
            cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(9, "div");

                headerBuilder.OpenComponent<SfButton>(10);
                headerBuilder.AddComponentParameter(11, "CssClass", "e-btn-blue");
                headerBuilder.AddComponentParameter(12, "IconCss", "e-icons icon-aggiungi-plus");
                headerBuilder.AddComponentParameter(13, "IconPosition", IconPosition.Left);
                // The button is hidden when the caller gives no handler, and only disabled when a
                // handler exists but the flag or selection rule blocks it. Refresh is always
                // shown, and disabled only by its flag.
                headerBuilder.AddComponentParameter(14, "hidden", !OnClickNew.HasDelegate);
                headerBuilder.AddComponentParameter(15, "Disabled", IsNewDisabled);
                headerBuilder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickNew));
                headerBuilder.CloseComponent();

                headerBuilder.OpenComponent<SfButton>(18);
                headerBuilder.AddComponentParameter(19, "CssClass", "e-btn-blue");
                headerBuilder.AddComponentParameter(20, "IconCss", "e-icons icon-edita");
                headerBuilder.AddComponentParameter(21, "IconPosition", IconPosition.Left);
                headerBuilder.AddComponentParameter(22, "hidden", !OnClickEdit.HasDelegate);
                headerBuilder.AddComponentParameter(23, "Disabled", IsEditDisabled);
                headerBuilder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickEdit));
                headerBuilder.CloseComponent();

                headerBuilder.OpenComponent<SfButton>(26);
                headerBuilder.AddComponentParameter(27, "CssClass", "e-btn-blue");
                headerBuilder.AddComponentParameter(28, "IconCss", "e-icons icon-download-file");
                headerBuilder.AddComponentParameter(29, "IconPosition", IconPosition.Left);
                headerBuilder.AddComponentParameter(30, "hidden", !OnClickDownload.HasDelegate);
                headerBuilder.AddComponentParameter(31, "Disabled", IsDownloadDisabled);
                headerBuilder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickDownload));
                headerBuilder.CloseComponent();

                headerBuilder.OpenComponent<SfButton>(34);
                headerBuilder.AddComponentParameter(35, "CssClass", "e-btn-blue");
                headerBuilder.AddComponentParameter(36, "IconCss", "e-icons icon-elimina");
                headerBuilder.AddComponentParameter(37, "IconPosition", IconPosition.Left);
                headerBuilder.AddComponentParameter(38, "hidden", !OnClickDelete.HasDelegate);
                headerBuilder.AddComponentParameter(39, "Disabled", IsDelDisabled);
                headerBuilder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickDelete));
                headerBuilder.CloseComponent();

                headerBuilder.OpenComponent<SfButton>(42);
                headerBuilder.AddComponentParameter(43, "CssClass", "e-btn-blue");
                headerBuilder.AddComponentParameter(44, "IconCss", "e-icons icon-aggiorna");
                headerBuilder.AddComponentParameter(45, "IconPosition", IconPosition.Left);
                headerBuilder.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickRefresh));
                headerBuilder.AddComponentParameter(47, "Disabled", DisableRefresh);
                headerBuilder.CloseComponent();

                headerBuilder.CloseElement();
            }));
            cardBuilder.CloseComponent();

            cardBuilder.OpenComponent<CardContent>(48);
            cardBuilder.AddAttribute(49, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                // DataSource is passed as given, so the grid shows whatever sequence the parent
                // supplies on each render.
                contentBuilder.OpenComponent<SfGrid<object>>(50);
                contentBuilder.AddComponentParameter(51, "DataSource", DataSource);
                contentBuilder.AddComponentParameter(52, "AllowSelection", true);
                contentBuilder.AddComponentParameter(53, "AllowGrouping", false);
                contentBuilder.AddComponentParameter(54, "AllowFiltering", false);
                contentBuilder.AddComponentParameter(55, "AllowReordering", true);
                contentBuilder.AddComponentParameter(56, "AllowResizing", true);
                contentBuilder.AddComponentParameter(57, "AllowSorting", true);
                contentBuilder.AddComponentParameter(58, "AllowMultiSorting", true);
                contentBuilder.AddAttribute(59, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    // Grid-level editing follows the same flags as the New and Delete buttons, and
                    // asks for confirmation before deleting.
                    gridBuilder.OpenComponent<GridEditSettings>(60);
                    gridBuilder.AddComponentParameter(61, "AllowAdding", !DisableNew);
                    gridBuilder.AddComponentParameter(62, "AllowDeleting", !DisableDelete);
                    gridBuilder.AddComponentParameter(63, "AllowEditing", AllowEditing);
                    gridBuilder.AddComponentParameter(64, "ShowDeleteConfirmDialog", true);
                    gridBuilder.CloseComponent();

                    // Selection mode is rebuilt from MultiSelect and ShowCheckbox on every render.
                    // ShowCheckbox is passed through as CheckboxOnly.
                    gridBuilder.OpenComponent<GridSelectionSettings>(66);
                    gridBuilder.AddComponentParameter(67, "Type", MultiSelect ? SelectionType.Multiple : SelectionType.Single);
                    gridBuilder.AddComponentParameter(68, "EnableSimpleMultiRowSelection", false);
                    gridBuilder.AddComponentParameter(69, "CheckboxOnly", ShowCheckbox);
                    gridBuilder.AddComponentParameter(70, "Mode", SelectionMode.Row);
                    gridBuilder.CloseComponent();

                    // Routes the grid's selection and double-click events to the handlers below,
                    // which forward them to the parent.
                    gridBuilder.OpenComponent<GridEvents<object>>(72);
                    gridBuilder.AddComponentParameter(73, "RowSelected", EventCallback.Factory.Create<GridRowSelectEventArgs>(this, RowSelected));
                    gridBuilder.AddComponentParameter(74, "RowDeselected", EventCallback.Factory.Create<GridRowDeselectEventArgs>(this, RowDeselected));
                    gridBuilder.AddComponentParameter(75, "OnRecordDoubleClick", EventCallback.Factory.Create<RecordDoubleClickEventArgs<object>>(this, RecordDoubleClick));
                    gridBuilder.CloseComponent();

                    gridBuilder.OpenComponent<GridColumns>(77);
                    gridBuilder.AddAttribute(78, "ChildContent", (RenderFragment)(columnsBuilder =>
                    {
                        // ColumnInfo must not be null, because foreach dereferences it. Its order
                        // sets the column order.
                        foreach (ColumnDefinition column in ColumnInfo)
                        {
                            // Standard names skip reflection, get the grid's default cell display
                            // and are never editable. The keyed lookup returns this same
                            // definition, so the header and width match column's own.
                            if (StandardFields.Contains(column.FieldName))
                            {
                                columnsBuilder.OpenComponent<GridColumn>(79);
                                columnsBuilder.AddComponentParameter(80, "Field", column.FieldName);
                                columnsBuilder.AddComponentParameter(81, "HeaderText", ColumnInfo[column.FieldName].HeaderText);
                                columnsBuilder.AddComponentParameter(82, "Width", ColumnInfo[column.FieldName].Width);
                                columnsBuilder.AddComponentParameter(83, "AllowEditing", false);
                                columnsBuilder.CloseComponent();
                            }
                            else
                            {
                                // GetProperty matches a public property by its exact name. If the
                                // type lacks that property, it returns null and the column is left
                                // out with no error.
                                PropertyInfo property = DataType.GetProperty(column.FieldName);
                                if (property != null)
                                {
                                    columnsBuilder.OpenComponent<GridColumn>(84);
                                    columnsBuilder.AddComponentParameter(85, "Field", column.FieldName);
                                    columnsBuilder.AddComponentParameter(86, "HeaderText", column.HeaderText);
                                    // Only a field named exactly "Id" is marked as the grid's
                                    // primary key.
                                    columnsBuilder.AddComponentParameter(87, "IsPrimaryKey", column.FieldName == "Id");
                                    // A read-only property gives a column that cannot be edited,
                                    // even when AllowEditing is true.
                                    columnsBuilder.AddComponentParameter(88, "AllowEditing", property.CanWrite);
                                    // These columns opt out of the sorting enabled at grid level.
                                    columnsBuilder.AddComponentParameter(89, "AllowSorting", false);
                                    columnsBuilder.AddComponentParameter(90, "Width", column.Width);
                                    // property is declared inside the loop, so each column's
                                    // template closes over its own PropertyInfo rather than the
                                    // last one.
                                    columnsBuilder.AddAttribute(91, "Template", (RenderFragment<object>)(context => templateBuilder =>
                                    {
                                        // Only a non-nullable bool takes this branch. A bool?
                                        // property goes to the span branch and shows its text.
                                        if (property.PropertyType == typeof(bool))
                                        {
                                            // A true value shows a tick icon. False, or null,
                                            // leaves the cell empty.
                                            if ((bool)(property.GetValue(context) ?? false))
                                            {
                                                templateBuilder.OpenComponent<SfIcon>(92);
                                                templateBuilder.AddComponentParameter(93, "IconCss", "e-inherit e-icons pe-sm-3 icon-conferma e-grid-tick color-green");
                                                templateBuilder.CloseComponent();
                                            }
                                        }
                                        else
                                        {
                                            templateBuilder.OpenElement(94, "span");
                                            // AddContent renders the value's text form. A null
                                            // value renders nothing.
                                            templateBuilder.AddContent(95, property.GetValue(context));
                                            templateBuilder.CloseElement();
                                        }
                                    }));
                                    columnsBuilder.CloseComponent();
                                }
                            }
                        }
                    }));
                    gridBuilder.CloseComponent();
                }));
                // Stores the grid once it has rendered. Until then _grid is null, which is why the
                // Disabled properties use null-conditional access. The click handlers assume it is
                // set, because their buttons exist only after this render.
                contentBuilder.AddComponentReferenceCapture(96, value => _grid = (SfGrid<object>)value);
                contentBuilder.CloseComponent();
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        // A plain style element is not scoped. Removing the padding therefore affects every
        // .e-card-content in the page while this component is shown.
        builder.AddMarkupContent(98, "<style>\r\n    .e-card-content {\r\n        padding: 0px !important;\r\n    }\r\n</style>");
    }
    #endregion

    #region Eventi
    /// <summary>
    /// Source of truth for the selection. The handlers and the Disabled properties all read
    /// SelectedRecords from it.
    /// </summary>
    private SfGrid<object> _grid;

    private async Task ClickNew()
    {
        await this.OnClickNew.InvokeAsync();
        // Queues a re-render without awaiting it, so the Disabled flags are recomputed from the
        // grid's current selection.
        this.InvokeAsync(this.StateHasChanged);
    }

    private async Task ClickEdit()
    {
        // The button is enabled only with exactly one row selected, so index 0 is that row.
        await this.OnClickEdit.InvokeAsync(_grid.SelectedRecords?[0]);
        this.InvokeAsync(this.StateHasChanged);
    }
    private async Task ClickDelete()
    {
        // ToArray copies the selection before it is cleared. The array the handler received keeps
        // its records even after ClearSelectionAsync runs.
        await this.OnClickDelete.InvokeAsync(_grid.SelectedRecords.ToArray());
        // Clearing the selection puts Edit, Delete and Download back into their disabled state for
        // the next render.
        await _grid.ClearSelectionAsync();
        this.InvokeAsync(this.StateHasChanged);
    }

    private async Task ClickDownload()
    {
        // Selection is passed as a copy and left in place, so repeated downloads use the same
        // rows.
        if (this.OnClickDownload.HasDelegate)
            await this.OnClickDownload.InvokeAsync(_grid.SelectedRecords.ToArray());
        this.InvokeAsync(this.StateHasChanged);
    }

    private async Task ClickRefresh()
    {
        // Clearing comes first, so the buttons return to their no-selection state before the
        // parent reloads the data.
        await _grid.ClearSelectionAsync();
        if (this.OnClickRefresh.HasDelegate)
            await this.OnClickRefresh.InvokeAsync();
        this.InvokeAsync(this.StateHasChanged);
    }


    /// <summary>
    /// Reports the full selection read from the grid, not just args, so the parent always sees the
    /// complete set.
    /// </summary>
    private async Task RowSelected(GridRowSelectEventArgs args)
    {
        if (OnRowSelectionChanged.HasDelegate)
           await OnRowSelectionChanged.InvokeAsync(_grid?.SelectedRecords?.ToArray());
        this.InvokeAsync(this.StateHasChanged);
    }
    

    /// <summary>
    /// Same as RowSelected: after a deselect the array holds the rows still selected, and is empty
    /// once the last row is deselected.
    /// </summary>
    private async Task RowDeselected(GridRowDeselectEventArgs args)
    {
        if (OnRowSelectionChanged.HasDelegate)
           await OnRowSelectionChanged.InvokeAsync(_grid?.SelectedRecords?.ToArray());
        // Re-rendering here is what disables Edit once the selection no longer holds exactly one
        // row.
        this.InvokeAsync(this.StateHasChanged);
    }

    

    /// <summary>
    /// Passes the row's data object to the parent. A re-render follows even when there is no
    /// handler.
    /// </summary>
    private async Task RecordDoubleClick(RecordDoubleClickEventArgs<object> args)
    {
        if (this.OnRecordDoubleClick.HasDelegate)
        {
            await this.OnRecordDoubleClick.InvokeAsync(args.RowData);
        }
        this.InvokeAsync(this.StateHasChanged);
    }

    #endregion
}
}
