/*
 * A modal dialog that lets the user pick one user group of the given OperaId and hands it to the
 * parent. Whenever parameters are set while it is visible, OnParametersSetAsync resets the choice
 * and filter, fetches the groups into _operaGroups, then runs OnSearchInput with null to fill
 * _filteredGroups, which the list box displays. Typing in the search box rebuilds _filteredGroups
 * from _operaGroups. A list box selection is resolved back to a group in _operaGroups as
 * _chosenGroup, and only a non-null choice enables OK, which passes it to OkCallback. The _loads
 * counter keeps a superseded load from writing the lists.
 */
using AutoMapper;
using BlazorPro.BlazorSize;
using JoinWebUI.Models;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;

namespace JoinWebUI.Components
{
    public class FindGroupDialog: ComponentBase
    {
        /// <summary>
        /// Written locally by the dialog's close, OK and Annulla, but the parent's value replaces
        /// it whenever the parent sets parameters again.
        /// </summary>
        [Parameter]
        public bool IsVisible { get; set; } = false;
        protected override void OnInitialized()
        {
        }
        

        #region Fields
        /// <summary>
        /// Chooses, in the list box's no-records template, between _requestErrorMessage and the
        /// default empty text.
        /// </summary>
        private bool _requestError = false;
        private string _requestErrorMessage = "";
        /// <summary>
        /// Groups from the latest successful load; both filtering and selection lookup read from
        /// here.
        /// </summary>
        private List<GruppoUtentiModel> _operaGroups = new();
        /// <summary>
        /// Always replaced by a new list rather than changed in place, so the next render hands the
        /// list box a new DataSource.
        /// </summary>
        private List<GruppoUtentiModel> _filteredGroups = new();
        private string _filter = "";
        /// <summary>
        /// Stays null until a list box selection matches a loaded group, and while it is null OK is
        /// disabled.
        /// </summary>
        private GruppoUtentiModel? _chosenGroup;
        private SfListBox<string[], GruppoUtentiModel>? _list;
        /// <summary>
        /// Counts loads started; each load keeps its own number and compares it after the request
        /// returns.
        /// </summary>
        private int _loads = 0;
        #endregion

        #region Injections
        [Inject] private IMapper _mapper { get; set; } = null!;
        [Inject] private JoinWebApiClient _apiClient { get; set; } = null!;
        #endregion

        #region Events
        [Parameter] public EventCallback<GruppoUtentiModel> OkCallback { get; set; }
        [Parameter] public EventCallback CancelCallback { get; set; }
        #endregion

        [Parameter] public Guid OperaId { get; set; }

        #region Layout
        /// <summary>
        /// Sequence numbers are fixed literals per call site because the renderer matches them
        /// between renders to diff the tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "400px");
            builder.AddAttribute(2, "CloseOnEscape", true);
            builder.AddAttribute(3, "IsModal", true);
            builder.AddAttribute(4, "Visible", IsVisible);
            // Escape or the dialog's own close writes the new visibility into IsVisible locally and
            // tells the parent as Annulla does, so its bound value stops saying visible.
            builder.AddAttribute(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, async value => { IsVisible = value; if (!value) await CancelCallback.InvokeAsync(); }));
            // The dialog body holds DialogTemplates, with a fixed header and content from
            // RenderDialogContent, followed by DialogButtons from RenderDialogButtons.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(0);
                dialogBuilder.AddAttribute(1, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.AddContent(0, "Ricerca gruppo");
                }));
                dialogBuilder.AddAttribute(2, "Content", (RenderFragment)RenderDialogContent);
                dialogBuilder.CloseComponent();

                dialogBuilder.OpenComponent<DialogButtons>(3);
                dialogBuilder.AddAttribute(4, "ChildContent", (RenderFragment)RenderDialogButtons);
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "my-4 d-flex justify-content-between align-items-center");
            builder.AddAttribute(2, "id", "mainDiv");
            builder.OpenComponent<SfIcon>(3);
            builder.AddAttribute(4, "IconCss", "e-inherit e-icons e-normal-icon pe-sm-3 icon-cerca-filtra");
            builder.CloseComponent();
            builder.OpenComponent<SfTextBox>(5);
            builder.AddAttribute(6, "ID", "SearchBox");
            builder.AddAttribute(7, "Placeholder", "Cerca gruppo...");
            builder.AddAttribute(8, "Input", EventCallback.Factory.Create<InputEventArgs>(this, OnSearchInput));
            builder.AddAttribute(9, "FloatLabelType", FloatLabelType.Never);
            builder.AddAttribute(10, "ShowClearButton", true);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "style", "min-height:300px;width:100%");
            builder.OpenComponent<SfListBox<string[], GruppoUtentiModel>>(13);
            builder.AddAttribute(14, "Height", "100%");
            builder.AddAttribute(15, "style", "min-height:100%");
            // Passes whatever list _filteredGroups holds at render time, so each filter result
            // reaches the list box on the re-render that OnSearchInput requests.
            builder.AddAttribute(16, "DataSource", _filteredGroups);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)RenderListBoxSettings);
            builder.AddComponentReferenceCapture(18, value => _list = (SfListBox<string[], GruppoUtentiModel>)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderListBoxSettings(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ListBoxFieldSettings>(0);
            // Selected values arrive in ValueChange as IdString strings, while OnValueChanged
            // compares them with Id.ToString().
            builder.AddAttribute(1, "Value", "IdString");
            builder.AddAttribute(2, "Text", "Nome");
            builder.CloseComponent();

            builder.OpenComponent<ListBoxSelectionSettings>(3);
            builder.AddAttribute(4, "Mode", Syncfusion.Blazor.DropDowns.SelectionMode.Single);
            builder.AddAttribute(5, "ShowCheckbox", false);
            builder.CloseComponent();

            builder.OpenComponent<ListBoxTemplates<GruppoUtentiModel>>(6);
            builder.AddAttribute(7, "NoRecordsTemplate", (RenderFragment)(emptyBuilder =>
            {
                // After a failed load the error text replaces the plain empty text, so a failed
                // request and a filter with no matches read differently.
                emptyBuilder.AddMarkupContent(0, $"<span class=\"text\">{(_requestError ? _requestErrorMessage : "Nessun gruppo trovato")}</span>");
            }));
            // Items display TextLine1, whereas the Text field setting and all filtering and
            // sorting use Nome.
            builder.AddAttribute(8, "ItemTemplate", (RenderFragment<GruppoUtentiModel>)(group => itemBuilder =>
            {
                itemBuilder.OpenElement(0, "div");
                itemBuilder.AddAttribute(1, "class", "list-wrapper");
                itemBuilder.OpenElement(2, "span");
                itemBuilder.AddAttribute(3, "class", "text");
                itemBuilder.AddContent(4, group.TextLine1);
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<ListBoxEvents<string[], GruppoUtentiModel>>(9);
            builder.AddAttribute(10, "ValueChange", EventCallback.Factory.Create<ListBoxChangeEventArgs<string[], GruppoUtentiModel>>(this, OnValueChanged));
            builder.CloseComponent();
        }

        private void RenderDialogButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DialogButton>(0);
            builder.AddAttribute(1, "CssClass", "e-btn-yellow");
            builder.AddAttribute(2, "Content", "OK");
            builder.AddAttribute(3, "IsPrimary", true);
            builder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OkClick));
            // Re-evaluated on every render, so OK becomes enabled only on the render that follows
            // a selection.
            builder.AddAttribute(5, "Disabled", DisableOKButton);
            builder.CloseComponent();

            builder.OpenComponent<DialogButton>(6);
            builder.AddAttribute(7, "CssClass", "e-btn-blue");
            builder.AddAttribute(8, "Content", "Annulla");
            builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClick));
            builder.CloseComponent();
        }
        #endregion

        #region Handles du dialog
        private bool DisableOKButton => _chosenGroup == null;

        private async Task OnSearchInput(InputEventArgs e)
        {
            // A null argument, as passed after a load, gives an empty filter, and the whole group
            // list is shown sorted by name.
            _filter = e?.Value?? string.Empty;
            // Splits on spaces, commas and semicolons and drops empty pieces; "rossi, ver" gives
            // ["rossi", "ver"].
            string[] filters = _filter.Split(" ,;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if(filters == null || filters.Count() == 0)
            {
                _filteredGroups = _operaGroups.OrderBy(g => g.Nome).ToList();
            }
            else
            {
                // Pairs every group with every word and keeps a group if its Nome contains any
                // word, ignoring case. Distinct collapses the repeats of a group matched by
                // several words. With groups "Verdi", "Rossi Verdi" and "Bianchi" and the words
                // "rossi" and "ver", "Rossi Verdi" matches twice but appears once, and the result
                // is "Rossi Verdi", "Verdi".
                _filteredGroups = _operaGroups.SelectMany(g => filters, (g, f) => new { g, f })
                    .Where(a => a.g.Nome.Contains(a.f, StringComparison.CurrentCultureIgnoreCase))
                    .Select(a => a.g)
                    .Distinct()
                    .OrderBy(g => g.Nome)
                    .ToList();
            }            
            StateHasChanged();            
        }

        protected void OnValueChanged(ListBoxChangeEventArgs<string[], GruppoUtentiModel> e)
        {
            // Only the first selected value is used, matching the single-selection mode.
            if(e?.Value != null && e.Value.Count() > 0)
            {
                // Looks in _operaGroups, not the filtered list; an id with no match leaves
                // _chosenGroup null.
                _chosenGroup = _operaGroups.Where(g => g.Id.ToString() == e.Value[0])
                    .FirstOrDefault();
            }
            else
            {
                _chosenGroup = null;
            }
            StateHasChanged();
        }

        /// <summary>
        /// The framework renders before the groups arrive and again when the load ends. A load
        /// overtaken by a later one leaves the lists to it.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            if (IsVisible)
            {
                // The number is taken before the await so it can be compared once the response
                // arrives.
                var load = ++_loads;
                // Clearing the error, filter, choice and both lists before the request makes any
                // render during the await show an empty list with OK disabled.
                _requestError = false;
                _filter = string.Empty;
                _chosenGroup = null;
                _filteredGroups = new();
                _operaGroups = new();
                var result = await _apiClient.JsonGetAsync<List<GruppoUtentiModel>>(
                                $"gruppiutenti/get-by-opera",
                                query: new Dictionary<string, string>()
                                {
                                    { "operaId", OperaId.ToString() }
                                }
                            );
                // A newer load started during the await, so this response is dropped without
                // touching state.
                if (load != _loads)
                    return;
                // On a failed request the list stays empty and the list box shows the error in its
                // no-records template.
                if(result.Success)
                {
                    _operaGroups = result.ResponseContentData.ToList();
                }
                else
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore download gruppi utenti";
                }
                // Rebuilds _filteredGroups from the new data with no filter and requests a render.
                await OnSearchInput(null);
            }
        }

        private async Task OkClick()
        {
            // The disabled OK button normally prevents this path; the click is logged to standard
            // error and ignored.
            if(_chosenGroup == null)
            {
                Console.Error.WriteLine("FindGroupPopup - Errore - codice 2");
                return;
            }
            // Without a parent delegate the click does nothing and the dialog stays open.
            if (OkCallback.HasDelegate)
            {
                // Hiding happens before the callback runs; the callback is awaited, so a failure
                // in the parent's handler is not lost.
                IsVisible = false;
                await OkCallback.InvokeAsync(_chosenGroup);
            }
        }

        /// <summary>
        /// Unlike OK, Annulla awaits the parent's callback first and hides the dialog afterwards.
        /// </summary>
        private async Task CancelClick()
        {
            if (CancelCallback.HasDelegate)
            {
                await CancelCallback.InvokeAsync();
            }
            // The dialog is hidden locally even when no cancel delegate is set.
            IsVisible = false;
        }

        #endregion
    }
}
