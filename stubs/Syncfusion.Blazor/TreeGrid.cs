// Stand-in for Syncfusion.Blazor.TreeGrid: the grid stand-in showing each record's children (found
// through ChildMapping) indented under it, with an expander in column TreeColumnIndex.
using System.Collections;
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Internal;

namespace Syncfusion.Blazor.TreeGrid;

public class TreeGridColumns : GridColumns { }
public class TreeGridColumn : GridColumn { }
public class TreeGridSelectionSettings : GridSelectionSettings { }

public class TreeGridEvents<TValue> : GridEvents<TValue>
{
    // Raised after the data was bound or bound again.
    [Parameter] public EventCallback<BeforeDataBoundArgs<TValue>> OnDataBound { get; set; }
}

public class SfTreeGrid<TValue> : SfGrid<TValue>
{
    [Parameter] public string? ChildMapping { get; set; }
    [Parameter] public int TreeColumnIndex { get; set; }
    /// <summary>
    /// AllowPaging is read nowhere here, so all rows show at once, whereas Syncfusion splits them
    /// into pages when it is true.
    /// </summary>
    [Parameter] public bool AllowPaging { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }

    private readonly HashSet<object> _collapsed = new(ReferenceEqualityComparer.Instance);
    private List<TValue> _bound = new();
    private bool _dataBound;

    public Task<List<TValue>> GetSelectedRecordsAsync() => Task.FromResult(SelectedRecords.ToList());

    private protected override string? RootStyle => $"width:{Width};height:{Height};overflow:auto";
    private protected override int TreeColumn => TreeColumnIndex;
    private protected override bool IsCollapsed(TValue item) => item != null && _collapsed.Contains(item);
    private protected override void Expand(TValue item) { if (item != null && !_collapsed.Remove(item)) _collapsed.Add(item); }

    private IEnumerable<TValue> Children(TValue item) => (Sf.Read(item, ChildMapping) as IEnumerable)?.OfType<TValue>() ?? [];

    private protected override IEnumerable<TValue> AllRecords()
    {
        var stack = new Stack<TValue>((DataSource ?? []).Reverse());
        while (stack.TryPop(out var item))
        {
            yield return item;
            foreach (var child in Children(item).Reverse()) stack.Push(child);
        }
    }

    private protected override List<Row> BuildView()
    {
        var rows = new List<Row>();
        void Add(IEnumerable<TValue> items, int level)
        {
            foreach (var item in items)
            {
                var children = Children(item).ToList();
                rows.Add(new Row(item, level, children.Count > 0));
                if (!IsCollapsed(item)) Add(children, level + 1);
            }
        }
        Add(DataSource ?? [], 0);
        return rows;
    }

    private protected override void Body(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder b)
    {
        var records = AllRecords().ToList();
        if (!Rendered || !records.SequenceEqual(_bound))
        {
            _bound = records;
            _dataBound = true;
        }
        base.Body(b);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (!_dataBound) return;
        _dataBound = false;
        await ((Events as TreeGridEvents<TValue>)?.OnDataBound.InvokeAsync(new BeforeDataBoundArgs<TValue>()) ?? Task.CompletedTask);
    }
}
