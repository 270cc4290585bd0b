/*
 * A modal dialog, built by hand in BuildRenderTree, in which the user picks one team of the client
 * given by ClienteId. Each parameter update that finds the dialog visible reloads that client's
 * teams from the web API into _clienteTeams. OnSearchInput then builds _filteredTeams, the
 * filtered and sorted list that the list box shows. Picking an item sets _chosenTeam, which
 * enables OK, and OK passes that team to OkCallback. Annulla, or the dialog closing by itself,
 * invokes CancelCallback instead.
 */
using AutoMapper;
using JoinWebUI.Models;
using JoinWebUI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace JoinWebUI.Components
{
    public class FindTeamDialog : ComponentBase
    {
        #region [ P A R A M E T E R S ]
        
        [Parameter]
        public bool IsVisible { get; set; } = false;
        [Parameter]
        public EventCallback<TeamModel> OkCallback { get; set; }
        [Parameter]
        public EventCallback CancelCallback { get; set; }
        [Parameter]
        public Guid ClienteId { get; set; }

        #endregion

        #region [ F I E L D S ]

        /// <summary>
        /// Set only when a team load fails; the NoRecordsTemplate then shows _requestErrorMessage
        /// instead of the default empty text.
        /// </summary>
        private bool _requestError = false;
        private string _requestErrorMessage = "";
        /// <summary>
        /// _clienteTeams holds every team of the last load, and _filteredTeams is the subset bound
        /// as DataSource. Both are replaced with new lists, never changed in place, so each rebuild
        /// hands the list box a new reference.
        /// </summary>
        private List<TeamModel> _clienteTeams = new List<TeamModel>();
        private List<TeamModel> _filteredTeams = new List<TeamModel>();
        /// <summary>
        /// Null until an item is picked, and set back to null by every load; DisableOKButton reads
        /// it.
        /// </summary>
        private TeamModel _chosenTeam;
        private string _filter = "";
        /// <summary>
        /// Assigned by the reference capture during rendering, so it is null before the first
        /// render.
        /// </summary>
        private SfListBox<string[], TeamModel> _list;
        /// <summary>
        /// Each load takes the next number. A load whose number no longer matches after its await
        /// returns without writing the lists.
        /// </summary>
        private int _loads = 0;

        #endregion

        #region [ P R O P E R T I E S ]

        [Inject] private IMapper              _mapper    { get; set; } = null;
        [Inject] private JoinWebApiClient    _apiClient { get; set; } = null;

        /// <summary>
        /// Read only when the tree is built, so the OK button changes state only after a render,
        /// which OnValueChanged requests.
        /// </summary>
        private bool DisableOKButton
        {
            get 
            {
                return _chosenTeam == null;
            }
        }

        #endregion

        #region [ R E N D E R ]

        /// <summary>
        /// Sequence numbers are literal constants tied to each call's place in the code, and Blazor
        /// diffs renders by them. A new element needs its own unused constant, not a computed one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "400px");
            builder.AddAttribute(2, "CloseOnEscape", true);
            builder.AddAttribute(3, "IsModal", true);
            // The component also sets IsVisible itself, in OkClick, CancelClick and
            // VisibleChanged. A later parameter set by the parent overwrites that value.
            builder.AddAttribute(4, "Visible", IsVisible);
            // Keeps IsVisible in step when the dialog closes by itself, for example on Escape, and
            // tells the parent as Annulla does, so its flag is cleared and the next opening shows it.
            builder.AddAttribute(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, async value => { IsVisible = value; if (!value) await CancelCallback.InvokeAsync(); }));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(7);
                dialogBuilder.AddAttribute(8, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.AddContent(9, "Ricerca team");
                }));
                dialogBuilder.AddAttribute(10, "Content", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenElement(11, "div");
                    contentBuilder.AddAttribute(12, "class", "my-4 d-flex justify-content-between align-items-center");
                    contentBuilder.AddAttribute(13, "id", "mainDiv");
                    contentBuilder.OpenComponent<SfIcon>(14);
                    contentBuilder.AddAttribute(15, "IconCss", "e-inherit e-icons e-normal-icon pe-sm-3 icon-cerca-filtra");
                    contentBuilder.CloseComponent();
                    contentBuilder.OpenComponent<SfTextBox>(16);
                    contentBuilder.AddAttribute(17, "ID", "SearchBox");
                    contentBuilder.AddAttribute(18, "Placeholder", "Cerca team...");
                    // Fires on every keystroke and filters the teams already loaded, with no new
                    // server call.
                    contentBuilder.AddAttribute(19, "Input", EventCallback.Factory.Create<InputEventArgs>(this, OnSearchInput));
                    contentBuilder.AddAttribute(20, "FloatLabelType", FloatLabelType.Never);
                    contentBuilder.AddAttribute(21, "ShowClearButton", true);
                    contentBuilder.CloseComponent();
                    contentBuilder.CloseElement();

                    contentBuilder.OpenElement(22, "div");
                    contentBuilder.AddAttribute(23, "style", "min-height:300px;width:100%");
                    contentBuilder.OpenComponent<SfListBox<string[], TeamModel>>(24);
                    contentBuilder.AddAttribute(25, "Height", "100%");
                    contentBuilder.AddAttribute(26, "style", "min-height:100%");
                    // Gets whichever list _filteredTeams points to at render time.
                    contentBuilder.AddAttribute(27, "DataSource", _filteredTeams);
                    contentBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(listBuilder =>
                    {
                        listBuilder.OpenComponent<ListBoxFieldSettings>(29);
                        // IdString is the string that ValueChange reports. OnValueChanged matches
                        // it against Id.ToString(), so both must give the same text for a pick to
                        // succeed.
                        listBuilder.AddAttribute(30, "Value", "IdString");
                        listBuilder.AddAttribute(31, "Text", "Nome");
                        listBuilder.CloseComponent();

                        listBuilder.OpenComponent<ListBoxSelectionSettings>(32);
                        listBuilder.AddAttribute(33, "Mode", SelectionMode.Single);
                        listBuilder.AddAttribute(34, "ShowCheckbox", false);
                        listBuilder.CloseComponent();

                        listBuilder.OpenComponent<ListBoxTemplates<TeamModel>>(35);
                        listBuilder.AddAttribute(36, "NoRecordsTemplate", (RenderFragment)(emptyBuilder =>
                        {
                            // Shown when the DataSource is empty: the error text after a failed
                            // load, otherwise "Nessun team trovato".
                            emptyBuilder.AddMarkupContent(37, $"<span class=\"text\">{(_requestError ? _requestErrorMessage : "Nessun team trovato")}</span>");
                        }));
                        listBuilder.AddAttribute(38, "ItemTemplate", (RenderFragment<TeamModel>)(context => itemBuilder =>
                        {
                            itemBuilder.OpenElement(39, "div");
                            itemBuilder.AddAttribute(40, "class", "list-wrapper");
                            itemBuilder.OpenElement(41, "span");
                            itemBuilder.AddAttribute(42, "class", "text");
                            // Items display TextLine1, while filtering and sorting use Nome.
                            itemBuilder.AddContent(43, context.TextLine1);
                            itemBuilder.CloseElement();
                            itemBuilder.CloseElement();
                        }));
                        listBuilder.CloseComponent();

                        listBuilder.OpenComponent<ListBoxEvents<string[], TeamModel>>(44);
                        listBuilder.AddAttribute(45, "ValueChange", EventCallback.Factory.Create<ListBoxChangeEventArgs<string[], TeamModel>>(this, OnValueChanged));
                        listBuilder.CloseComponent();
                    }));
                    contentBuilder.AddComponentReferenceCapture(46, value => _list = (SfListBox<string[], TeamModel>)value);
                    contentBuilder.CloseComponent();
                    contentBuilder.CloseElement();
                }));
                dialogBuilder.CloseComponent();

                dialogBuilder.OpenComponent<DialogButtons>(47);
                dialogBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(buttonsBuilder =>
                {
                    buttonsBuilder.OpenComponent<DialogButton>(49);
                    buttonsBuilder.AddAttribute(50, "CssClass", "e-btn-yellow");
                    buttonsBuilder.AddAttribute(51, "Content", "OK");
                    buttonsBuilder.AddAttribute(52, "IsPrimary", true);
                    buttonsBuilder.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OkClick));
                    // Evaluated on each render from _chosenTeam, so OK stays disabled until a team
                    // is picked.
                    buttonsBuilder.AddAttribute(54, "Disabled", DisableOKButton);
                    buttonsBuilder.CloseComponent();

                    buttonsBuilder.OpenComponent<DialogButton>(55);
                    buttonsBuilder.AddAttribute(56, "CssClass", "e-btn-blue");
                    buttonsBuilder.AddAttribute(57, "Content", "Annulla");
                    buttonsBuilder.AddAttribute(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClick));
                    buttonsBuilder.CloseComponent();
                }));
                dialogBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #endregion

        #region [ L I F E C Y C L E ]

        protected override void OnInitialized()
        {
        }

        /// <summary>
        /// Runs on every parameter update while the dialog is visible, so each update clears the
        /// previous selection and filter and reloads the teams of the current ClienteId from the
        /// server. A load overtaken by a later one leaves the lists to it.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();

            // Reset var
            if (IsVisible)
            {
                // Taking the number before the await lets a later update mark this load as stale.
                var load = ++_loads;
                _requestError = false;
                _filter = String.Empty;
                _chosenTeam = null;
                _filteredTeams = new List<TeamModel>();
                _clienteTeams = new List<TeamModel>();


                // Get data
                var result = await _apiClient.JsonGetAsync<List<TeamModel>>("teams/get-by-cliente", null, new Dictionary<string, string>()
                {
                    { "clienteId", ClienteId.ToString() }
                });
                // If a newer visible update started while this request was pending, its result is
                // dropped. The newer load then fills the lists.
                if (load != _loads)
                    return;

                if (result.Success)
                {
                    // If the request fails, _clienteTeams stays as the empty list set above, and
                    // the dialog shows the error in place of "Nessun team trovato".
                    _clienteTeams = result.ResponseContentData.ToList();
                }
                else
                {
                    _requestError = true;
                    _requestErrorMessage = "Errore download teams";
                }

                // Passing null takes the empty-filter path, so all loaded teams are shown sorted
                // by Nome and the dialog re-renders.
                await this.OnSearchInput(null);
            }
        }

        #endregion

        #region [ E V E N T S ]

        private async Task OnSearchInput(InputEventArgs e)
        {
            // A null argument, as sent after a reload, counts as an empty search.
            _filter = e?.Value ?? string.Empty;

            // Splits on spaces, commas and semicolons and drops empty pieces. For example, "ro,
            // ma" gives the terms "ro" and "ma", while " ,;" gives none.
            var filters = _filter.Split(" ,;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // Split never returns null, so the empty case is reached when the text has no terms.
            if (filters == null || filters.Count() == 0)
            {
                _filteredTeams = _clienteTeams.OrderBy(g => g.Nome).ToList();
            }
            else
            {
                // Pairs every team with every term and keeps a team if its Nome contains any term,
                // ignoring case by the current culture. With terms "ro" and "ma", "Roma" matches
                // twice, and Distinct leaves one entry before sorting by Nome.
                _filteredTeams = _clienteTeams
                    .SelectMany(g => filters, (g, f) => new { g, f })
                    .Where(a => a.g.Nome.Contains(a.f, StringComparison.CurrentCultureIgnoreCase))
                    .Select(a => a.g)
                    .Distinct()
                    .OrderBy(g => g.Nome)
                    .ToList();
            }

            // Renders the rebuilt list.
            StateHasChanged();
        }

        protected void OnValueChanged(ListBoxChangeEventArgs<string[], TeamModel> e)
        {
            // Selection is single, so only the first value counts.
            if (e?.Value != null && e.Value.Length > 0)
            {
                // Looks the id up among all loaded teams, not just the filtered ones. If nothing
                // matches, _chosenTeam becomes null and OK stays disabled.
                _chosenTeam = _clienteTeams.Where(t => t.Id.ToString() == e.Value[0]).FirstOrDefault();
            }
            else
            {
                _chosenTeam = null;
            }

            StateHasChanged();
        }

        private async Task OkClick()
        {
            // The disabled button normally prevents this. The branch only logs to the error stream
            // and leaves the dialog open.
            if (_chosenTeam == null)
            {
                Console.Error.WriteLine("FindGroupPopup - Errore - codice 2");
            }
            else
            {
                // With no OkCallback delegate nothing happens, and the dialog stays visible.
                if (OkCallback.HasDelegate)
                {
                    await OkCallback.InvokeAsync(_chosenTeam);

                    // Set only after the parent's callback has finished; it changes this
                    // component's own flag, not the parent's.
                    IsVisible = false;
                }
            }
        }

        private async Task CancelClick()
        {
            // The callback is optional here, unlike OK.
            if (CancelCallback.HasDelegate)
            {
                await CancelCallback.InvokeAsync();
            }

            // The dialog closes whether or not a cancel delegate is attached.
            IsVisible = false;
        }

        #endregion
    }
} 
