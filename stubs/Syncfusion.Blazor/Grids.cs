// Stand-in for Syncfusion.Blazor.Grids: a plain table of the DataSource rows through the columns and
// their templates, with row selection, sorting, filtering and the grid events the app handles.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Internal;

namespace Syncfusion.Blazor.Grids;

public enum SortDirection { Ascending, Descending }
public enum SelectionType { Single, Multiple }
public enum SelectionMode { Row, Cell, Both }
public enum EditMode { Batch, Dialog }
public enum FilterType { Excel, CheckBox, FilterBar }
public enum FilterBarMode { Immediate }
public enum ColumnType { String, Boolean, Number, DateOnly, Long, None }
public enum EditType { DefaultEdit, BooleanEdit }
public enum ClipMode { Clip, EllipsisWithTooltip }
/// <summary>
/// Has no members in this stub, unlike Syncfusion's Action enum, which names grid actions such as
/// adding, editing and saving.
/// </summary>
public enum Action { }

public struct SortColumn
{
    public string? Field { get; set; }
    public SortDirection Direction { get; set; }
}

public class RowSelectEventArgs<T> { public T Data { get; set; } = default!; }
/// <summary>
/// Carries no data in this stub, unlike Syncfusion's, which gives the deselected record, so a
/// handler learns only that some row was deselected.
/// </summary>
public class RowDeselectEventArgs<T> { }
public class RecordClickEventArgs<T> { public T RowData { get; set; } = default!; }
public class RecordDoubleClickEventArgs<T> : RecordClickEventArgs<T> { }
public class BeforeDataBoundArgs<T> { }

public class CellSelectEventArgs<T>
{
    // Index of the cell's column among all columns, hidden ones included.
    public int CellIndex { get; set; }
    public int RowIndex { get; set; }
    public T Data { get; set; } = default!;
}

public class GridColumns : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class GridColumn : SfSetting
{
    [Parameter] public string? Field { get; set; }
    [Parameter] public string? HeaderText { get; set; }
    [Parameter] public bool IsPrimaryKey { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public ColumnType Type { get; set; }
    [Parameter] public EditType EditType { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public bool DisplayAsCheckBox { get; set; }
    [Parameter] public RenderFragment<object>? Template { get; set; }
    [Parameter] public RenderFragment<object>? FilterTemplate { get; set; }
    [Parameter] public ClipMode ClipMode { get; set; }
    [Parameter] public bool AllowEditing { get; set; } = true;
    [Parameter] public bool AllowSorting { get; set; } = true;
}

/// <summary>
/// Nothing in this stub reads these settings, so rows cannot be added, edited or deleted here,
/// unlike Syncfusion's grid, which edits in the chosen Mode.
/// </summary>
public class GridEditSettings : SfSetting
{
    [Parameter] public bool AllowAdding { get; set; }
    [Parameter] public bool AllowDeleting { get; set; }
    [Parameter] public bool AllowEditing { get; set; }
    [Parameter] public bool ShowDeleteConfirmDialog { get; set; }
    [Parameter] public bool AllowEditOnDblClick { get; set; } = true;
    [Parameter] public EditMode Mode { get; set; }
}

public class GridSelectionSettings : SfSetting
{
    [Parameter] public SelectionType Type { get; set; }
    [Parameter] public bool EnableSimpleMultiRowSelection { get; set; }
    [Parameter] public bool CheckboxOnly { get; set; }
    [Parameter] public SelectionMode Mode { get; set; }
}

public class GridFilterSettings : SfSetting
{
    [Parameter] public FilterType Type { get; set; }
    [Parameter] public FilterBarMode Mode { get; set; }
    [Parameter] public int ImmediateModeDelay { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

public class GridFilterColumns : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddContent(0, ChildContent);
}

// An initial filter of the grid.
public class GridFilterColumn : SfSetting
{
    [Parameter] public string? Field { get; set; }
    [Parameter] public Operator Operator { get; set; }
    [Parameter] public string? Predicate { get; set; }
    [Parameter] public object? Value { get; set; }
}

public class GridEvents<TValue> : SfSetting
{
    [Parameter] public EventCallback<RowSelectEventArgs<TValue>> RowSelected { get; set; }
    [Parameter] public EventCallback<RowDeselectEventArgs<TValue>> RowDeselected { get; set; }
    [Parameter] public EventCallback<RecordDoubleClickEventArgs<TValue>> OnRecordDoubleClick { get; set; }
    [Parameter] public EventCallback<CellSelectEventArgs<TValue>> CellSelected { get; set; }
    [Parameter] public EventCallback<object> Created { get; set; }
}

public class SfGrid<TValue> : SfHost
{
    [Parameter] public IEnumerable<TValue>? DataSource { get; set; }
    [Parameter] public bool AllowSelection { get; set; } = true;
    /// <summary>
    /// AllowGrouping, AllowReordering and AllowResizing are never read in this stub, unlike
    /// Syncfusion's grid, which groups, moves and resizes columns when they are set.
    /// </summary>
    [Parameter] public bool AllowGrouping { get; set; }
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public bool AllowReordering { get; set; }
    [Parameter] public bool AllowResizing { get; set; }
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public bool AllowMultiSorting { get; set; }
    [Parameter] public double RowHeight { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    private protected sealed record Row(TValue Item, int Level, bool HasChildren);
    private protected List<Row> View = new();
    private readonly List<SortColumn> _sorts = new();
    private readonly List<(string Field, string Op, object? Value)> _filters = new();
    private readonly HashSet<GridFilterColumn> _seeded = new();
    private bool _created;

    public List<TValue> SelectedRecords { get; private set; } = new();
    public List<int> SelectedRowIndexes => SelectedRecords.Select(r => View.FindIndex(v => Same(v.Item, r))).Where(i => i >= 0).ToList();
    public int TotalItemCount => DataSource?.Count() ?? 0;
    // The grid reads DataSource again on every render; setting this renders it again now.
    public bool ForceUpdate { get => false; set { if (value) Refresh(); } }

    private protected GridEvents<TValue>? Events => Get<GridEvents<TValue>>();
    private protected List<GridColumn> Columns => All<GridColumn>().ToList();
    private protected static bool Same(TValue a, TValue b) => EqualityComparer<TValue>.Default.Equals(a, b);

    public async Task ClearSelectionAsync()
    {
        if (SelectedRecords.Count == 0) return;
        SelectedRecords = new();
        Refresh();
        await (Events?.RowDeselected.InvokeAsync(new RowDeselectEventArgs<TValue>()) ?? Task.CompletedTask);
    }

    public Task SortColumnsAsync(List<SortColumn> columns)
    {
        _sorts.Clear();
        _sorts.AddRange(columns);
        Refresh();
        return Task.CompletedTask;
    }

    // op is the lower-case name of an Operator ("equal", "notequal", "isnull").
    public Task FilterByColumnAsync(string field, string op, object value)
    {
        _filters.RemoveAll(f => f.Field == field);
        _filters.Add((field, op.ToLowerInvariant(), value));
        Refresh();
        return Task.CompletedTask;
    }

    public Task ClearFilteringAsync(string field)
    {
        _filters.RemoveAll(f => f.Field == field);
        Refresh();
        return Task.CompletedTask;
    }

    // One entry for each column, hidden ones and those without a field ("") included.
    public Task<List<string>> GetColumnFieldNamesAsync() => Task.FromResult(Columns.Select(c => c.Field ?? "").ToList());

    public Task UpdateRowAsync(int rowIndex, TValue data)
    {
        if (rowIndex < 0 || rowIndex >= View.Count) return Task.CompletedTask;
        var old = View[rowIndex].Item;
        if (DataSource is IList<TValue> list && list.IndexOf(old) is var i and >= 0) list[i] = data;
        var s = SelectedRecords.FindIndex(r => Same(r, old));
        if (s >= 0) SelectedRecords[s] = data;
        Refresh();
        return Task.CompletedTask;
    }

    internal override void OnSettingsChanged()
    {
        foreach (var f in All<GridFilterColumn>())
            if (_seeded.Add(f) && f.Field != null) _filters.Add((f.Field, f.Operator.ToString().ToLowerInvariant(), f.Value));
    }

    // Every record, for dropping selected ones that left the data.
    private protected virtual IEnumerable<TValue> AllRecords() => DataSource ?? [];

    private protected virtual List<Row> BuildView()
    {
        IEnumerable<TValue> rows = (DataSource ?? []).Where(r => _filters.All(f => Matches(r, f.Field, f.Op, f.Value)));
        IOrderedEnumerable<TValue>? sorted = null;
        foreach (var s in _sorts)
        {
            Func<TValue, object?> key = r => Sf.Read(r, s.Field);
            var comparer = Comparer<object?>.Create(Sf.Compare);
            sorted = s.Direction == SortDirection.Ascending
                ? sorted?.ThenBy(key, comparer) ?? rows.OrderBy(key, comparer)
                : sorted?.ThenByDescending(key, comparer) ?? rows.OrderByDescending(key, comparer);
        }
        return (sorted ?? rows).Select(r => new Row(r, 0, false)).ToList();
    }

    // A filter whose value cannot stand for the field's type (-1 on a bool, "is null" on a
    // non-nullable field) does not apply.
    private static bool Matches(TValue row, string field, string op, object? value)
    {
        var (v, type) = Sf.Member(row, field);
        if (type == null) return true;
        switch (op)
        {
            case "isnull":
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null || v == null;
            case "startswith":
                return Sf.Text(v).StartsWith(Sf.Text(value), StringComparison.CurrentCultureIgnoreCase);
            case "equal":
            case "notequal":
                if (!Sf.TryConvert(value, type, out var target)) return true;
                return Sf.Equal(v, target) == (op == "equal");
            // Any other operator, such as contains or greaterthan, keeps every row in this stub,
            // whereas Syncfusion's grid applies it.
            default:
                return true;
        }
    }

    private protected virtual int TreeColumn => -1;
    private protected virtual void Expand(TValue item) { }

    private async Task CellClick(int rowIndex, int cellIndex, MouseEventArgs e)
    {
        if (!AllowSelection || rowIndex >= View.Count || e.Detail > 1) return;
        var row = View[rowIndex].Item;
        var settings = Get<GridSelectionSettings>();
        // Cell mode selects the cell alone: no row is selected and no row event is raised.
        if (settings?.Mode == SelectionMode.Cell)
        {
            await (Events?.CellSelected.InvokeAsync(new CellSelectEventArgs<TValue> { CellIndex = cellIndex, RowIndex = rowIndex, Data = row }) ?? Task.CompletedTask);
            return;
        }
        var multiple = settings?.Type == SelectionType.Multiple;
        var selected = SelectedRecords.Any(r => Same(r, row));
        var before = SelectedRecords;
        if (multiple && (e.CtrlKey || e.MetaKey || settings!.EnableSimpleMultiRowSelection))
            SelectedRecords = selected ? before.Where(r => !Same(r, row)).ToList() : [.. before, row];
        else
            SelectedRecords = selected && before.Count == 1 ? [] : [row];
        var events = Events;
        if (before.Any(r => !SelectedRecords.Any(s => Same(s, r))))
            await (events?.RowDeselected.InvokeAsync(new RowDeselectEventArgs<TValue>()) ?? Task.CompletedTask);
        if (SelectedRecords.Any(r => Same(r, row)) && !selected)
            await (events?.RowSelected.InvokeAsync(new RowSelectEventArgs<TValue> { Data = row }) ?? Task.CompletedTask);
        if (settings?.Mode is SelectionMode.Cell or SelectionMode.Both)
            await (events?.CellSelected.InvokeAsync(new CellSelectEventArgs<TValue> { CellIndex = cellIndex, RowIndex = rowIndex, Data = row }) ?? Task.CompletedTask);
    }

    private Task DoubleClick(int rowIndex) => rowIndex < View.Count
        ? Events?.OnRecordDoubleClick.InvokeAsync(new RecordDoubleClickEventArgs<TValue> { RowData = View[rowIndex].Item }) ?? Task.CompletedTask
        : Task.CompletedTask;

    private void Sort(GridColumn column, MouseEventArgs e)
    {
        var i = _sorts.FindIndex(s => s.Field == column.Field);
        var next = i < 0 ? SortDirection.Ascending : _sorts[i].Direction == SortDirection.Ascending ? (SortDirection?)SortDirection.Descending : null;
        if (!(AllowMultiSorting && (e.CtrlKey || e.MetaKey))) _sorts.RemoveAll(s => s.Field != column.Field);
        _sorts.RemoveAll(s => s.Field == column.Field);
        if (next is { } d) _sorts.Add(new SortColumn { Field = column.Field, Direction = d });
    }

    private void FilterText(string field, string? text)
    {
        _filters.RemoveAll(f => f.Field == field);
        if (!string.IsNullOrEmpty(text)) _filters.Add((field, "startswith", text));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_created) return;
        _created = true;
        await (Events?.Created.InvokeAsync(null) ?? Task.CompletedTask);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, UnmatchedAttributes);
        b.AddAttribute(2, "class", "e-grid");
        b.AddAttribute(3, "style", RootStyle);
        Host(b, 4, this, ChildContent, Body);
        b.CloseElement();
    }

    private protected virtual string? RootStyle => null;

    private protected virtual void Body(RenderTreeBuilder b)
    {
        View = BuildView();
        var all = AllRecords().ToList();
        SelectedRecords.RemoveAll(r => !all.Any(a => Same(a, r)));
        var columns = Columns;
        var visible = columns.Where(c => c.Visible).ToList();
        b.OpenElement(0, "table");
        b.AddAttribute(1, "class", "e-table");
        b.AddAttribute(2, "style", "width:100%;border-collapse:collapse;table-layout:fixed");
        b.OpenElement(3, "thead");
        b.OpenElement(4, "tr");
        b.AddAttribute(5, "class", "e-columnheader");
        foreach (var c in visible)
        {
            var sort = _sorts.FindIndex(s => s.Field == c.Field);
            var sortable = AllowSorting && c.AllowSorting && c.Field != null;
            b.OpenElement(6, "th");
            b.AddAttribute(7, "class", "e-headercell");
            b.AddAttribute(8, "style", $"text-align:left;width:{c.Width}" + (sortable ? ";cursor:pointer" : ""));
            if (sortable) b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Sort(c, e)));
            b.AddContent(10, c.HeaderText ?? c.Field);
            if (sort >= 0) b.AddContent(11, _sorts[sort].Direction == SortDirection.Ascending ? " ▲" : " ▼");
            b.CloseElement();
        }
        b.CloseElement();
        // Only the FilterBar type draws filter UI in this stub. Excel and CheckBox draw nothing,
        // unlike Syncfusion's grid, which opens a filter menu from each header.
        if (AllowFiltering && Get<GridFilterSettings>()?.Type == FilterType.FilterBar)
        {
            b.OpenElement(12, "tr");
            b.AddAttribute(13, "class", "e-filterbar");
            foreach (var c in visible)
            {
                b.OpenElement(14, "th");
                b.AddAttribute(15, "class", "e-filterbarcell");
                // Without a FilterTemplate, this stub gives an input only to string columns,
                // whereas Syncfusion's filter bar also filters number, date and boolean columns.
                if (c.FilterTemplate != null) b.AddContent(16, c.FilterTemplate(c));
                else if (c.Field != null && c.Type is ColumnType.String)
                {
                    var field = c.Field;
                    b.OpenElement(17, "input");
                    b.AddAttribute(18, "class", "e-input");
                    b.AddAttribute(19, "value", _filters.FirstOrDefault(f => f.Field == field && f.Op == "startswith").Value);
                    b.AddAttribute(20, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => FilterText(field, e.Value as string)));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.OpenElement(21, "tbody");
        if (View.Count == 0)
        {
            b.OpenElement(22, "tr");
            b.AddAttribute(23, "class", "e-emptyrow");
            b.OpenElement(24, "td");
            b.AddAttribute(25, "colspan", Math.Max(1, visible.Count));
            b.AddContent(26, "No records to display");
            b.CloseElement();
            b.CloseElement();
        }
        for (var r = 0; r < View.Count; r++)
        {
            var row = View[r];
            var rowIndex = r;
            var selected = SelectedRecords.Any(s => Same(s, row.Item));
            b.OpenElement(27, "tr");
            b.AddAttribute(28, "class", Sf.Css("e-row", selected ? "e-active" : null));
            b.AddAttribute(29, "aria-selected", selected ? "true" : "false");
            b.AddAttribute(30, "style", (RowHeight > 0 ? $"height:{RowHeight}px;" : "") + (selected ? "background:#e0ecff" : ""));
            b.AddAttribute(31, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoubleClick(rowIndex)));
            for (var v = 0; v < visible.Count; v++)
            {
                var c = visible[v];
                var cellIndex = columns.IndexOf(c);
                b.OpenElement(32, "td");
                b.AddAttribute(33, "class", "e-rowcell");
                b.AddAttribute(34, "style", "overflow:hidden;text-overflow:ellipsis" + (v == TreeColumn ? $";padding-left:{row.Level * 20}px" : ""));
                b.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => CellClick(rowIndex, cellIndex, e)));
                var value = c.Field == null ? null : Sf.Read(row.Item, c.Field);
                if (c.Template == null && c.ClipMode == ClipMode.EllipsisWithTooltip) b.AddAttribute(36, "title", Sf.Text(value));
                if (v == TreeColumn)
                {
                    b.OpenElement(37, "span");
                    b.AddAttribute(38, "class", "e-treegridexpand");
                    b.AddAttribute(39, "style", "display:inline-block;width:1.2em;cursor:pointer");
                    if (row.HasChildren)
                    {
                        b.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Expand(row.Item)));
                        b.AddEventStopPropagationAttribute(41, "onclick", true);
                        b.AddContent(42, IsCollapsed(row.Item) ? "▸" : "▾");
                    }
                    b.CloseElement();
                }
                if (c.Template != null) b.AddContent(43, c.Template(row.Item!));
                else if (c.DisplayAsCheckBox)
                {
                    b.OpenElement(44, "input");
                    b.AddAttribute(45, "type", "checkbox");
                    b.AddAttribute(46, "disabled", true);
                    b.AddAttribute(47, "checked", value is true);
                    b.CloseElement();
                }
                else b.AddContent(48, Sf.Text(value));
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }

    private protected virtual bool IsCollapsed(TValue item) => false;
}
