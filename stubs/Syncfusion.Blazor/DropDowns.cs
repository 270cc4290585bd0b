// Stand-in for Syncfusion.Blazor.DropDowns: drop-down list, combo box and list box as plain HTML,
// bound two ways, with the items mapped through the field settings (Text, Value, GroupBy) by name.
using System.Collections;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Internal;

namespace Syncfusion.Blazor.DropDowns
{
    /// <summary>
    /// Syncfusion also has Descending, which this enum lacks.
    /// </summary>
    public enum SortOrder { None, Ascending }
    /// <summary>
    /// Syncfusion also offers StartsWith, its default for the combo box, and EndsWith. This stub
    /// always filters by Contains, whatever FilterType says.
    /// </summary>
    public enum FilterType { Contains }
    public enum SelectionMode { Single, Multiple }
    /// <summary>
    /// Syncfusion also has Right. Here the check box is always drawn ahead of the item text.
    /// </summary>
    public enum CheckBoxPosition { Left }

    public class ChangeEventArgs<TValue, TItem>
    {
        public TValue Value { get; set; } = default!;
        public TItem ItemData { get; set; } = default!;
        public TItem PreviousItemData { get; set; } = default!;
    }

    /// <summary>
    /// Syncfusion's SelectEventArgs and BeforeOpenEventArgs carry Cancel, which stops the selection
    /// or the opening. These have none, so OnValueSelect and OnOpen handlers cannot stop anything.
    /// </summary>
    public class SelectEventArgs<TItem> { public TItem ItemData { get; set; } = default!; }
    public class BeforeOpenEventArgs { }
    /// <summary>
    /// Only Value is filled. Syncfusion also passes the changed Items.
    /// </summary>
    public class ListBoxChangeEventArgs<TValue, TItem> { public TValue Value { get; set; } = default!; }

    // The context of a group header: Text is the group's key.
    public class ComposedItemModel<T> { public string Text { get; set; } = ""; }

    /// <summary>
    /// Syncfusion's drop-down list fields also take GroupBy. Here there is none and Group stays
    /// null, so the drop-down list is never grouped.
    /// </summary>
    public class DropDownListFieldSettings : SfFieldSettings { }

    public class ComboBoxFieldSettings : SfFieldSettings
    {
        [Parameter] public string? GroupBy { get; set; }
        internal override string? Group => GroupBy;
    }

    public class ListBoxFieldSettings : SfFieldSettings
    {
        [Parameter] public string? GroupBy { get; set; }
        internal override string? Group => GroupBy;
    }

    public class DropDownListEvents<TValue, TItem> : SfSetting
    {
        [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }
        [Parameter] public EventCallback<SelectEventArgs<TItem>> OnValueSelect { get; set; }
    }

    /// <summary>
    /// Syncfusion's combo box events also include ValueChange. Here a new value raises only
    /// ValueChanged, plus IndexChanged when the index moves.
    /// </summary>
    public class ComboBoxEvents<TValue, TItem> : SfSetting
    {
        [Parameter] public EventCallback<SelectEventArgs<TItem>> OnValueSelect { get; set; }
        [Parameter] public EventCallback<BeforeOpenEventArgs> OnOpen { get; set; }
        [Parameter] public EventCallback<object> Focus { get; set; }
    }

    public class DropDownListTemplates<TItem> : SfSetting
    {
        [Parameter] public RenderFragment<TItem>? ValueTemplate { get; set; }
        [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }
    }

    public class ComboBoxTemplates<TItem> : SfSetting
    {
        [Parameter] public RenderFragment<ComposedItemModel<TItem>>? GroupTemplate { get; set; }
        [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }
        [Parameter] public RenderFragment? FooterTemplate { get; set; }
        [Parameter] public RenderFragment? NoRecordsTemplate { get; set; }
        [Parameter] public RenderFragment? ActionFailureTemplate { get; set; }
    }

    [CascadingTypeParameter(nameof(TItem))]
    public class SfDropDownList<TValue, TItem> : SfDropDownBase<TValue, TItem>
    {
        [Parameter] public string? ID { get; set; }
        [Parameter] public bool Readonly { get; set; }
        [Parameter] public string? Width { get; set; }

        private DropDownListTemplates<TItem>? Templates => Get<DropDownListTemplates<TItem>>();
        private DropDownListEvents<TValue, TItem>? Events => Get<DropDownListEvents<TValue, TItem>>();
        internal override string Kind => "e-ddl e-control-wrapper e-input-group";
        internal override bool Active => !Readonly;
        internal override string? WidthStyle => Width;
        internal override RenderFragment<TItem>? ItemTemplate => Templates?.ItemTemplate;

        internal override Task OnSelect(TItem item) => Events?.OnValueSelect.InvokeAsync(new SelectEventArgs<TItem> { ItemData = item }) ?? Task.CompletedTask;

        internal override Task OnChange(TValue value, TItem item, TItem previous) =>
            Events?.ValueChange.InvokeAsync(new ChangeEventArgs<TValue, TItem> { Value = value, ItemData = item, PreviousItemData = previous }) ?? Task.CompletedTask;

        /// <summary>
        /// Only a span is rendered, so AllowFiltering has no effect on the drop-down list.
        /// Syncfusion instead adds a search box to its popup.
        /// </summary>
        internal override void RenderInput(RenderTreeBuilder b, (bool Found, TItem Item, int Index) selected)
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "id", ID);
            b.AddAttribute(2, "class", Sf.Css("e-input", selected.Found ? null : "e-placeholder", Readonly ? "e-readonly" : null));
            b.AddAttribute(3, "role", "listbox");
            b.AddAttribute(4, "tabindex", "0");
            b.AddAttribute(5, "style", "display:inline-block;min-width:8rem;min-height:1.5em;cursor:pointer");
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetOpen(!Open)));
            if (!selected.Found) b.AddContent(7, Placeholder);
            else if (Templates?.ValueTemplate is { } template) b.AddContent(8, template(selected.Item));
            else b.AddContent(9, TextOf(selected.Item));
            b.CloseElement();
        }
    }

    public class SfComboBox<TValue, TItem> : SfDropDownBase<TValue, TItem>
    {
        [Parameter] public string? CssClass { get; set; }
        /// <summary>
        /// EnablePersistence, FloatLabelType and Autofill are accepted but never read. So, unlike
        /// Syncfusion, the value is not kept across reloads, the placeholder never floats and typed
        /// text is not completed.
        /// </summary>
        [Parameter] public bool EnablePersistence { get; set; }
        [Parameter] public Inputs.FloatLabelType FloatLabelType { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public bool AllowCustom { get; set; } = true;
        [Parameter] public int TabIndex { get; set; }
        [Parameter] public FilterType FilterType { get; set; }
        [Parameter] public bool Autofill { get; set; }
        [Parameter] public string? PopupWidth { get; set; }
        [Parameter] public string? PopupHeight { get; set; }
        // Position of the selected item in DataSource.
        [Parameter] public int? Index { get; set; }
        [Parameter] public EventCallback<int?> IndexChanged { get; set; }

        private int? _suppliedIndex;
        private ElementReference _input;
        private ComboBoxTemplates<TItem>? Templates => Get<ComboBoxTemplates<TItem>>();
        private ComboBoxEvents<TValue, TItem>? Events => Get<ComboBoxEvents<TValue, TItem>>();
        internal override string Kind => "e-combobox e-control-wrapper e-input-group";
        internal override string? CssStyle => CssClass;
        internal override bool Active => Enabled;
        internal override string? PopupWidthStyle => PopupWidth;
        internal override string? PopupHeightStyle => PopupHeight;
        internal override RenderFragment<TItem>? ItemTemplate => Templates?.ItemTemplate;
        internal override RenderFragment<ComposedItemModel<TItem>>? GroupTemplate => Templates?.GroupTemplate;
        internal override RenderFragment? FooterTemplate => Templates?.FooterTemplate;
        internal override RenderFragment? NoRecordsTemplate => Templates?.NoRecordsTemplate;

        public async Task FocusAsync()
        {
            if (Rendered) await _input.FocusAsync();
        }

        public Task HidePopupAsync()
        {
            Open = false;
            Filter = null;
            Refresh();
            return Task.CompletedTask;
        }

        // A new Index from the parent selects that item; otherwise Index follows the value.
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            if (Index != _suppliedIndex)
            {
                _suppliedIndex = Index;
                var items = Items;
                Value = Index is int i && i >= 0 && i < items.Count ? ValueOf(items[i]) : default!;
            }
            else _ = ReportIndex();
        }

        private Task ReportIndex()
        {
            var selected = Selected(Items);
            int? index = selected.Found ? selected.Index : null;
            if (index == Index) return Task.CompletedTask;
            Index = _suppliedIndex = index;
            return IndexChanged.InvokeAsync(index);
        }

        internal override Task OnOpening() => Events?.OnOpen.InvokeAsync(new BeforeOpenEventArgs()) ?? Task.CompletedTask;
        internal override Task OnSelect(TItem item) => Events?.OnValueSelect.InvokeAsync(new SelectEventArgs<TItem> { ItemData = item }) ?? Task.CompletedTask;
        internal override Task OnChange(TValue value, TItem item, TItem previous) => ReportIndex();

        /// <summary>
        /// Typed text only filters the popup and never becomes Value, even with AllowCustom on.
        /// Syncfusion's combo box keeps unmatched text as a custom value.
        /// </summary>
        private async Task Typed(ChangeEventArgs e)
        {
            Filter = e.Value as string ?? "";
            if (!Open) await SetOpen(true);
        }

        /// <summary>
        /// No key handling is attached. Arrow keys, Enter and Escape neither move through nor pick
        /// items, as they do in Syncfusion.
        /// </summary>
        internal override void RenderInput(RenderTreeBuilder b, (bool Found, TItem Item, int Index) selected)
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "class", "e-input");
            b.AddAttribute(2, "value", Filter ?? (selected.Found ? TextOf(selected.Item) : ""));
            b.AddAttribute(3, "placeholder", Placeholder);
            b.AddAttribute(4, "disabled", !Enabled);
            b.AddAttribute(5, "tabindex", TabIndex);
            b.AddAttribute(6, "autocomplete", "off");
            b.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Typed));
            b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetOpen(true)));
            b.AddAttribute(9, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => Events?.Focus.InvokeAsync(null) ?? Task.CompletedTask));
            b.AddElementReferenceCapture(10, r => _input = r);
            b.CloseElement();
        }
    }

    public class ListBoxSelectionSettings : SfSetting
    {
        [Parameter] public SelectionMode Mode { get; set; }
        [Parameter] public bool ShowCheckbox { get; set; }
        [Parameter] public CheckBoxPosition CheckboxPosition { get; set; }
    }

    public class ListBoxTemplates<TItem> : SfSetting
    {
        [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }
        [Parameter] public RenderFragment? NoRecordsTemplate { get; set; }
    }

    public class ListBoxEvents<TValue, TItem> : SfSetting
    {
        [Parameter] public EventCallback<ListBoxChangeEventArgs<TValue, TItem>> ValueChange { get; set; }
        [Parameter] public EventCallback<object> Created { get; set; }
    }

    // Value is the collection (string[], List<Guid> ...) of the selected items' Fields.Value,
    // converted to the collection's element type.
    public class SfListBox<TValue, TItem> : SfHost
    {
        [Parameter] public IEnumerable<TItem>? DataSource { get; set; }
        [Parameter] public string? Height { get; set; }
        [Parameter] public TValue Value { get; set; } = default!;
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [CascadingParameter] private EditContext? EditContext { get; set; }

        private TValue? _supplied;
        private bool _created;
        private static readonly Type Element = typeof(TValue).IsArray ? typeof(TValue).GetElementType()! : typeof(TValue).GetGenericArguments().FirstOrDefault() ?? typeof(object);
        private ListBoxSelectionSettings? Selection => Get<ListBoxSelectionSettings>();
        private ListBoxEvents<TValue, TItem>? Events => Get<ListBoxEvents<TValue, TItem>>();

        public override Task SetParametersAsync(ParameterView parameters)
        {
            var current = Value;
            var keep = Sf.Unchanged(parameters, nameof(Value), ref _supplied);
            parameters.SetParameterProperties(this);
            if (keep) Value = current;
            return base.SetParametersAsync(ParameterView.Empty);
        }

        public Task SelectAllAsync(bool select)
        {
            Value = Make(select ? (DataSource ?? []).Select(KeyOf) : []);
            Refresh();
            return Task.CompletedTask;
        }

        public Task SelectItemsAsync(TValue values)
        {
            var chosen = ((IEnumerable?)values)?.Cast<object?>() ?? [];
            Value = Make(Selection?.Mode == SelectionMode.Multiple ? Keys().Union(chosen) : chosen.Take(1));
            Refresh();
            return Task.CompletedTask;
        }

        private object? KeyOf(TItem item)
        {
            var fields = Get<SfFieldSettings>();
            return Sf.TryConvert(fields?.Value == null ? item : Sf.Read(item, fields.Value), Element, out var key) ? key : null;
        }

        private List<object?> Keys() => ((IEnumerable?)Value)?.Cast<object?>().ToList() ?? [];

        private static TValue Make(IEnumerable<object?> keys)
        {
            var list = keys.ToList();
            if (typeof(TValue).IsArray)
            {
                var array = Array.CreateInstance(Element, list.Count);
                for (var i = 0; i < list.Count; i++) array.SetValue(list[i], i);
                return (TValue)(object)array;
            }
            var collection = (IList)Activator.CreateInstance(typeof(TValue))!;
            foreach (var key in list) collection.Add(key);
            return (TValue)collection;
        }

        private async Task Click(TItem item, MouseEventArgs e)
        {
            var key = KeyOf(item);
            var keys = Keys();
            var selected = keys.Contains(key);
            if (Selection?.Mode == SelectionMode.Multiple && (Selection.ShowCheckbox || e.CtrlKey || e.MetaKey))
            {
                if (selected) keys.Remove(key); else keys.Add(key);
            }
            else if (selected && keys.Count == 1) return;
            else keys = [key];
            Value = Make(keys);
            await ValueChanged.InvokeAsync(Value);
            if (ValueExpression != null) EditContext?.NotifyFieldChanged(FieldIdentifier.Create(ValueExpression));
            await (Events?.ValueChange.InvokeAsync(new ListBoxChangeEventArgs<TValue, TItem> { Value = Value }) ?? Task.CompletedTask);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Created fires once, after the first render that has a non-empty DataSource.
            // Syncfusion raises it once when the component is created, whatever the data.
            if (_created || DataSource?.Any() != true) return;
            _created = true;
            await (Events?.Created.InvokeAsync(null) ?? Task.CompletedTask);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddMultipleAttributes(1, UnmatchedAttributes);
            b.AddAttribute(2, "class", "e-listbox-wrapper e-listbox-container");
            b.AddAttribute(3, "style", Sf.Css(UnmatchedAttributes?.GetValueOrDefault("style") as string, Height == null ? null : $";height:{Height};overflow:auto"));
            Host(b, 4, this, ChildContent, Body);
            b.CloseElement();
        }

        private void Body(RenderTreeBuilder b)
        {
            var items = DataSource?.ToList() ?? [];
            var templates = Get<ListBoxTemplates<TItem>>();
            if (items.Count == 0)
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "e-list-nrt");
                b.AddContent(2, templates?.NoRecordsTemplate);
                b.CloseElement();
                return;
            }
            var keys = Keys();
            var group = Get<SfFieldSettings>()?.Group;
            b.OpenElement(3, "ul");
            b.AddAttribute(4, "class", "e-list-parent e-ul");
            b.AddAttribute(5, "role", "listbox");
            b.AddAttribute(6, "style", "list-style:none;margin:0;padding:0");
            foreach (var g in items.GroupBy(i => group == null ? "" : Sf.Text(Sf.Read(i, group))))
            {
                if (group != null)
                {
                    b.OpenElement(7, "li");
                    b.AddAttribute(8, "class", "e-list-group-item");
                    b.AddContent(9, g.Key);
                    b.CloseElement();
                }
                foreach (var item in g)
                {
                    var selected = keys.Contains(KeyOf(item));
                    b.OpenElement(10, "li");
                    b.AddAttribute(11, "class", Sf.Css("e-list-item", selected ? "e-selected e-active" : null));
                    b.AddAttribute(12, "role", "option");
                    b.AddAttribute(13, "aria-selected", selected ? "true" : "false");
                    b.AddAttribute(14, "style", "cursor:pointer" + (selected ? ";background:#e0ecff" : ""));
                    b.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Click(item, e)));
                    if (Selection?.ShowCheckbox == true)
                    {
                        b.OpenElement(16, "input");
                        b.AddAttribute(17, "type", "checkbox");
                        b.AddAttribute(18, "class", "e-checkbox");
                        b.AddAttribute(19, "checked", selected);
                        b.AddAttribute(20, "tabindex", "-1");
                        b.CloseElement();
                    }
                    if (templates?.ItemTemplate is { } template) b.AddContent(21, template(item));
                    else b.AddContent(22, Sf.Text(Get<SfFieldSettings>()?.Text is { } t ? Sf.Read(item, t) : item));
                    b.CloseElement();
                }
            }
            b.CloseElement();
        }
    }
}

namespace Syncfusion.Blazor.Internal
{
    public abstract class SfFieldSettings : SfSetting
    {
        [Parameter] public string? Value { get; set; }
        [Parameter] public string? Text { get; set; }
        internal virtual string? Group => null;
    }

    // Drop-down list and combo box: an input line and a popup list of the items.
    public abstract class SfDropDownBase<TValue, TItem> : SfHost
    {
        [Parameter] public TValue Value { get; set; } = default!;
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
        [Parameter] public IEnumerable<TItem>? DataSource { get; set; }
        [Parameter] public string? Placeholder { get; set; }
        [Parameter] public bool ShowClearButton { get; set; }
        [Parameter] public SortOrder SortOrder { get; set; }
        [Parameter] public bool AllowFiltering { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [CascadingParameter] private EditContext? EditContext { get; set; }

        private TValue? _supplied;
        private bool _keep;
        private TValue _kept = default!;
        internal bool Open;
        internal string? Filter;

        internal abstract string Kind { get; }
        internal virtual string? CssStyle => null;
        internal virtual string? WidthStyle => null;
        internal virtual bool Active => true;
        internal virtual string? PopupWidthStyle => null;
        internal virtual string? PopupHeightStyle => null;
        internal virtual RenderFragment<TItem>? ItemTemplate => null;
        internal virtual RenderFragment<ComposedItemModel<TItem>>? GroupTemplate => null;
        internal virtual RenderFragment? FooterTemplate => null;
        internal virtual RenderFragment? NoRecordsTemplate => null;
        internal abstract void RenderInput(RenderTreeBuilder b, (bool Found, TItem Item, int Index) selected);
        internal virtual Task OnOpening() => Task.CompletedTask;
        internal virtual Task OnSelect(TItem item) => Task.CompletedTask;
        internal virtual Task OnChange(TValue value, TItem item, TItem previous) => Task.CompletedTask;

        // The Value parameter is taken only when the parent passes another value than before.
        public override Task SetParametersAsync(ParameterView parameters)
        {
            _kept = Value;
            _keep = Sf.Unchanged(parameters, nameof(Value), ref _supplied);
            return base.SetParametersAsync(parameters);
        }

        protected override void OnParametersSet()
        {
            if (_keep) Value = _kept;
        }

        internal List<TItem> Items => DataSource?.ToList() ?? [];
        private SfFieldSettings? Fields => Get<SfFieldSettings>();
        internal string TextOf(TItem item) => Sf.Text(Fields?.Text is { } t ? Sf.Read(item, t) : item);

        internal TValue ValueOf(TItem item) =>
            typeof(TValue).IsAssignableFrom(typeof(TItem)) ? (TValue)(object?)item! : Sf.To<TValue>(Sf.Read(item, Fields?.Value));

        private bool Same(TValue a, TValue b) =>
            EqualityComparer<TValue>.Default.Equals(a, b) ||
            a != null && b != null && Fields?.Value is { } f && typeof(TValue).IsAssignableFrom(typeof(TItem)) && Sf.Equal(Sf.Read(a, f), Sf.Read(b, f));

        internal (bool Found, TItem Item, int Index) Selected(List<TItem> items)
        {
            if (Value is null) return (false, default!, -1);
            for (var i = 0; i < items.Count; i++)
                if (Same(ValueOf(items[i]), Value)) return (true, items[i], i);
            return (false, default!, -1);
        }

        internal async Task SetOpen(bool open)
        {
            if (!Active) return;
            if (open && !Open) await OnOpening();
            Open = open;
            if (!open) Filter = null;
        }

        private async Task Choose(TItem item, bool clear)
        {
            var previous = Selected(Items);
            Open = false;
            Filter = null;
            if (!clear) await OnSelect(item);
            var value = clear ? default! : ValueOf(item);
            if (previous.Found && Same(value, Value)) return;
            Value = value;
            await ValueChanged.InvokeAsync(value);
            if (ValueExpression != null) EditContext?.NotifyFieldChanged(FieldIdentifier.Create(ValueExpression));
            await OnChange(value, item, previous.Item);
        }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddMultipleAttributes(1, UnmatchedAttributes);
            b.AddAttribute(2, "class", Sf.Css(Kind, CssStyle, Active ? null : "e-disabled"));
            b.AddAttribute(3, "style", "position:relative;display:inline-flex;align-items:center" + (WidthStyle == null ? "" : ";width:" + WidthStyle));
            Host(b, 4, this, ChildContent, Body);
            b.CloseElement();
        }

        private void Body(RenderTreeBuilder b)
        {
            var items = Items;
            var selected = Selected(items);
            b.OpenRegion(0);
            RenderInput(b, selected);
            b.CloseRegion();
            if (ShowClearButton && Active && selected.Found) Icon(b, 1, "e-clear-icon", "×", () => Choose(default!, true));
            Icon(b, 7, "e-input-group-icon e-ddl-icon", "▾", () => SetOpen(!Open));
            if (!Open) return;
            b.OpenElement(13, "div");
            b.AddAttribute(14, "style", "position:fixed;inset:0;z-index:1050");
            b.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetOpen(false)));
            b.CloseElement();
            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "e-popup e-popup-open e-dropdownbase");
            b.AddAttribute(18, "style", $"position:absolute;left:0;top:100%;z-index:1051;background:#fff;border:1px solid #ccc;overflow:auto;min-width:100%;width:{PopupWidthStyle};max-height:{PopupHeightStyle ?? "300px"}");
            IEnumerable<TItem> shown = items;
            // The typed text filters the list whether or not AllowFiltering is set. Syncfusion's
            // combo box filters only with AllowFiltering on.
            if (!string.IsNullOrEmpty(Filter)) shown = shown.Where(i => TextOf(i).Contains(Filter, StringComparison.CurrentCultureIgnoreCase));
            if (SortOrder == SortOrder.Ascending) shown = shown.OrderBy(TextOf, StringComparer.CurrentCultureIgnoreCase);
            var list = shown.ToList();
            if (list.Count == 0)
            {
                b.OpenElement(19, "div");
                b.AddAttribute(20, "class", "e-nodata");
                if (NoRecordsTemplate != null) b.AddContent(21, NoRecordsTemplate);
                else b.AddContent(22, "No records found");
                b.CloseElement();
            }
            b.OpenElement(23, "ul");
            b.AddAttribute(24, "class", "e-list-parent e-ul");
            b.AddAttribute(25, "role", "listbox");
            b.AddAttribute(26, "style", "list-style:none;margin:0;padding:0");
            var group = Fields?.Group;
            foreach (var g in list.GroupBy(i => group == null ? "" : Sf.Text(Sf.Read(i, group))))
            {
                if (group != null)
                {
                    b.OpenElement(27, "li");
                    b.AddAttribute(28, "class", "e-list-group-item");
                    if (GroupTemplate != null) b.AddContent(29, GroupTemplate(new ComposedItemModel<TItem> { Text = g.Key }));
                    else b.AddContent(30, g.Key);
                    b.CloseElement();
                }
                foreach (var item in g)
                {
                    var active = selected.Found && EqualityComparer<TItem>.Default.Equals(item, selected.Item);
                    b.OpenElement(31, "li");
                    b.AddAttribute(32, "class", Sf.Css("e-list-item", active ? "e-active" : null));
                    b.AddAttribute(33, "role", "option");
                    b.AddAttribute(34, "style", "cursor:pointer;padding:2px 8px;position:relative" + (active ? ";background:#e0ecff" : ""));
                    b.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choose(item, false)));
                    if (ItemTemplate != null) b.AddContent(36, ItemTemplate(item));
                    else b.AddContent(37, TextOf(item));
                    b.CloseElement();
                }
            }
            b.CloseElement();
            b.AddContent(38, FooterTemplate);
            b.CloseElement();
        }

        private void Icon(RenderTreeBuilder b, int seq, string css, string text, Func<Task> click)
        {
            b.OpenElement(seq, "span");
            b.AddAttribute(seq + 1, "class", css);
            b.AddAttribute(seq + 2, "role", "button");
            b.AddAttribute(seq + 3, "style", "cursor:pointer;padding:0 .4rem");
            b.AddAttribute(seq + 4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            b.AddContent(seq + 5, text);
            b.CloseElement();
        }
    }
}
