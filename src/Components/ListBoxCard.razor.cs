/*
 * Code-behind for a card that wraps one of two Syncfusion list boxes, holding either model items
 * or plain strings, with toolbar actions that pass the current selection to parent callbacks.
 * Button states come from which callbacks the parent supplied, the Disable flags and the selection
 * count of whichever list box reference is set. Each action handler awaits its callback and then
 * queues a re-render. RestoreSelection reapplies SelectedValues by IdString only when the list has
 * data and nothing is selected yet.
 */
using JoinWebUI.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using System.Collections.ObjectModel;
using JoinWebUI.Extensions;
using Syncfusion.Blazor.Cards;

namespace JoinWebUI.Components;

public partial class ListBoxCard : ComponentBase
{
  //
  // Parametri override-abili a livello di istanza
  //
  [Parameter] public ObservableCollection<IListBoxCardBaseModel> ComplexDataSource { get; set; } = null;
  [Parameter] public ObservableCollection<string> StringDataSource { get; set; } = null;
  //
  // Permission
  //
  [Parameter] public bool DisableNew { get; set; } = false;
  [Parameter] public bool DisableEdit { get; set; } = false;
  [Parameter] public bool DisableDelete { get; set; } = false;
  [Parameter] public bool DisableDownload { get; set; } = false;
  [Parameter] public bool DisableRefresh { get; set; } = false;
  //
  // Click vari
  //
  [Parameter] public EventCallback OnClickNew { get; set; }
  [Parameter] public EventCallback<string> OnClickEdit { get; set; }
  [Parameter] public EventCallback<string[]> OnClickDelete { get; set; }
  [Parameter] public EventCallback<string[]> OnClickDownload { get; set; }
  [Parameter] public EventCallback OnClickRefresh { get; set; }
  //
  // Opzioni lista
  //
  [Parameter] public bool MultiSelect { get; set; } = false;
  /// <summary>
  /// Maps MultiSelect onto the list box selection mode, single by default.
  /// </summary>
  private SelectionMode _selectionMode => MultiSelect ? SelectionMode.Multiple : SelectionMode.Single;
  [Parameter] public bool ShowCheckbox { get; set; } = false;
  [Parameter] public EventCallback<string[]> OnValueChanged { get; set; }
  //
  // Componenti estetici
  //
  [Parameter] public string Title { get; set; } = "[Titolo]";
  [Parameter] public string Width { get; set; } 
  [Parameter] public string Height { get; set; } 
  [Parameter] public string MinHeight { get; set; } 
  [Parameter] public string NoRecordsString { get; set; } = "[Nessun elemento trovato]";

  /// <summary>
  /// Items whose IdString values RestoreSelection selects in the list box.
  /// </summary>
  [Parameter] public IEnumerable<IListBoxCardBaseModel> SelectedValues { get; set; }

  //
  // Ui
  //
  private bool IsNewDisabled => !OnClickNew.HasDelegate || DisableNew;
  /// <summary>
  /// Edit needs exactly one selected value: with two selected in the complex list, 2 != 1 is true
  /// and a null string list also gives null != 1, so the button stays disabled.
  /// </summary>
  private bool IsEditDisabled => OnClickEdit.HasDelegate && !DisableEdit ? _complexList?.Value?.Count() != 1 && _stringList?.Value?.Count() != 1 : true;
  /// <summary>
  /// A null list or null Value counts as -1, so without a rendered list or selection the button
  /// stays disabled; one selected value gives 1 &lt; 1 false and enables it.
  /// </summary>
  private bool IsDownloadDisabled => OnClickDownload.HasDelegate && !DisableDownload ? (_complexList?.Value?.Count() ?? -1) < 1 && (_stringList?.Value?.Count() ?? -1) < 1 : true;
  private bool IsDelDisabled => OnClickDelete.HasDelegate && !DisableDelete ? (_complexList?.Value?.Count() ?? -1) < 1 && (_stringList?.Value?.Count() ?? -1) < 1 : true;
  private SfListBox<string[], IListBoxCardBaseModel> _complexList;
  private SfListBox<string[], string> _stringList;

  protected override void OnParametersSet()
  {
    base.OnParametersSet();
    // Queues a re-render through the dispatcher so the computed button states are read again after
    // parameters change.
    InvokeAsync(StateHasChanged);
  }

  private async Task ClickNew()
  {
    if (OnClickNew.HasDelegate) await OnClickNew.InvokeAsync();
    InvokeAsync(StateHasChanged);
  }
  private async Task ClickEdit()
  {
    // Sends only the first selected value, taking the complex list when its reference exists and
    // otherwise the string list.
    if (OnClickEdit.HasDelegate) await OnClickEdit.InvokeAsync(_complexList != null ? _complexList?.Value?[0] : _stringList?.Value?[0]);
    InvokeAsync(StateHasChanged);
  }
  private async Task ClickDelete()
  {
    if (OnClickDelete.HasDelegate) await OnClickDelete.InvokeAsync(_complexList != null ? _complexList?.Value : _stringList?.Value);
    // Clears the selection after the callback, so the selection-based buttons go back to disabled
    // on the next render.
    if (_complexList != null)
    {
      await _complexList.SelectAllAsync(false);
    }
    else if (_stringList != null)
    {
      await _stringList.SelectAllAsync(false);
    }
    InvokeAsync(StateHasChanged);
  }
  private async Task ClickDownload()
  {
    if (OnClickDownload.HasDelegate) await OnClickDownload.InvokeAsync(_complexList != null ? _complexList?.Value : _stringList?.Value);
    InvokeAsync(StateHasChanged);
  }
  private async Task ClickRefresh()
  {
    if (OnClickRefresh.HasDelegate) await OnClickRefresh.InvokeAsync();
    InvokeAsync(StateHasChanged);
  }
  private async Task ValueChanged()
  {
    if (OnValueChanged.HasDelegate) await OnValueChanged.InvokeAsync(_complexList != null ? _complexList?.Value : _stringList?.Value);
    InvokeAsync(StateHasChanged);
  }

  async Task RestoreSelection()
  {
    if (_complexList != null)
    {
      // Runs only when the list has data, nothing is selected yet and SelectedValues has items; a
      // null SelectedValues gives -1, so nothing is selected and an existing selection is never
      // overwritten.
      if ((_complexList?.DataSource?.Count() ?? 0) > 0 && (_complexList.Value?.Count() ?? 0) == 0 && (SelectedValues?.Count() ?? -1) > 0)
      {
        await _complexList.SelectItemsAsync(SelectedValues.Select(i => i.IdString).ToArray());
      }
    }
    else if (_stringList != null)
    {
      // The string list gets the same guard and is also matched by IdString, so each IdString must
      // equal a string item to select it.
      if ((_stringList?.DataSource?.Count() ?? 0) > 0 && (_stringList.Value?.Count() ?? 0) == 0 && (SelectedValues?.Count() ?? -1) > 0)
      {
        await _stringList.SelectItemsAsync(SelectedValues.Select(i => i.IdString).ToArray());
      }
    }
  }
}
