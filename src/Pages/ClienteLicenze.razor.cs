/*
 * Renders and drives a page that shows one client's current licence, the teams tied to that
 * licence and the client's archived licences, and lets an admin insert, archive, restore or delete
 * licence keys. OnInitializedAsync loads data through the API client in a fixed order: the client,
 * then its licence, then the licensed teams, then the archive. The render tree reads the shared
 * fields those loads fill (_cliente, _licenza, _teams, _archive), together with the selection and
 * popup flags. Button, grid and dialog handlers call the API, update those same fields and
 * re-render. Failures are shown through RequestError and RequestErrorMessage in the page header,
 * and the licence actions check _adminMode in their own handlers.
 */
using AutoMapper;
using AutoMapper.Configuration.Annotations;
using JoinWebUI.Components;
using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Utilities;
using JoinWebUI.Utilities.Extensions;
using JoinWebUI.Utilities.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ModelData.Dto;
using ModelData.Utilities;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using IconPosition = Syncfusion.Blazor.Buttons.IconPosition;
using SelectionMode = Syncfusion.Blazor.Grids.SelectionMode;
using SortDirection = Syncfusion.Blazor.Grids.SortDirection;

namespace JoinWebUI.Pages
{
    /// <summary>
    /// Only users in the role named here can reach the page, and the route fills ClienteId only
    /// from a segment that parses as a Guid.
    /// </summary>
    [Authorize(Roles = "UtenteRegistrato")]
    [Route("/clienti/{ClienteId:guid}/licenze")]
    public class ClienteLicenze : ComponentBase
    {
        /// <summary>
        /// Used both for the yes/no confirmation before unlinking teams and for the alert that
        /// shows a licence key.
        /// </summary>
        [Inject] Syncfusion.Blazor.Popups.SfDialogService _dialogService { get; set; } = null!;
        [Inject] NavigationManager _navMan { get; set; } = null!;
        [Inject] IMapper _mapper { get; set; } = null!;
        [Inject] JoinWebApiClient _apiClient { get; set; } = null!;

        /// <summary>
        /// Supplied by an ancestor cascading value named "JoinUser". When it is null, or has no
        /// roles, _adminMode stays false.
        /// </summary>
        [CascadingParameter(Name = "JoinUser")] public JoinWebUI.Models.UtenteModel? JoinUser { get; set; }
        /// <summary>
        /// The route constraint already rejects text that is not a Guid, but OnInitializedAsync
        /// still treats null and Guid.Empty as invalid and reports "Errore #0".
        /// </summary>
        [Parameter] public Guid? ClienteId {  get; set; } = null;
        /// <summary>
        /// Set once in OnInitializedAsync from the user's roles. It shows the key row and the key
        /// column, and it gates every licence-changing handler.
        /// </summary>
        bool _adminMode;

        /// <summary>
        /// These three references are filled by AddComponentReferenceCapture during rendering, so
        /// they stay null until the first render. The handlers that use them only run after the
        /// grids exist.
        /// </summary>
        SfTab _tabs = null!;
        SfGrid<TeamModel> _gridT = null!;
        SfGrid<LicenzaDto> _gridA = null!;

        /// <summary>
        /// Starts as an empty model so that Info, Id and IdString can be read in the first render
        /// and in the handlers even before the load finishes or if it fails.
        /// </summary>
        ClienteModel _cliente = new ClienteModel();
        /// <summary>
        /// Null means the client has no active licence, either because the API answered 404 or
        /// because the licence was archived. The info table, both top buttons and GetTeams all
        /// branch on this field.
        /// </summary>
        LicenzaDto? _licenza = null;
        /// <summary>
        /// GetTeams replaces this instance instead of filling it. The grid therefore sees new rows
        /// only when the next render passes the new collection as DataSource.
        /// </summary>
        ObservableCollection<TeamModel> _teams = new ObservableCollection<TeamModel>();
        /// <summary>
        /// Mirrors whether the teams grid has any selected row, and keeps the unlink button
        /// disabled while nothing is selected.
        /// </summary>
        bool TeamSelected { get; set; } = false;
        ObservableCollection<LicenzaDto> _archive = new ObservableCollection<LicenzaDto>();
        /// <summary>
        /// ArchiveSelected enables delete when at least one archived row is selected.
        /// OneArchiveSelected enables restore only when exactly one is selected, because restore
        /// reads the first selected record.
        /// </summary>
        bool ArchiveSelected { get; set; } = false;
        bool OneArchiveSelected { get; set; } = false;

        /// <summary>
        /// Stays empty until the client is loaded; it is then replaced with the three-step path
        /// Clienti &gt; client &gt; Licenze.
        /// </summary>
        IEnumerable<(string PageName, string? PageRoute)> _breadcrumbs = new List<(string, string?)>();

        /// <summary>
        /// Passed to PageHeader on every render. Each loader or handler sets the pair on failure,
        /// and the refresh handlers clear it first.
        /// </summary>
        bool RequestError { get; set; } = false;
        string RequestErrorMessage { get; set; } = "";

        /// <summary>
        /// The page is built by hand with RenderTreeBuilder. Sequence numbers must stay constant
        /// for each call site so that Blazor's diff can match nodes between renders. Gaps are left
        /// where a helper such as AddButton consumes a run of numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The same tick and cross icon classes are reused for validity, enablement, team flags
            // and the feature columns.
            const string iconOk = "e-inherit e-icons pe-sm-3 icon-conferma e-grid-tick color-green";
            const string iconKo = "e-inherit e-icons pe-sm-3 icon-chiudi e-grid-tick color-red";

            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "JoinWeb - teams del Cliente")));
            builder.CloseComponent();

            // PageHeader receives the client name, the breadcrumbs and the error pair, so one
            // error area serves every load and action on the page.
            builder.OpenComponent<PageHeader>(4);
            builder.AddComponentParameter(5, "Title", "Licenze");
            builder.AddComponentParameter(6, "ObjectType", "Cliente");
            builder.AddComponentParameter(7, "ObjectName", _cliente.Info);
            builder.AddComponentParameter(8, "Breadcrumbs", _breadcrumbs);
            builder.AddComponentParameter(9, "RequestError", RequestError);
            builder.AddComponentParameter(10, "RequestMessage", RequestErrorMessage);
            builder.CloseComponent();

            // The info table has two layouts. With a licence it has one row per licence property;
            // without one it has a red validity cross and a "no licence set" note.
            builder.OpenElement(12, "table");
            builder.AddAttribute(13, "class", "mb-4");
            builder.AddMarkupContent(14, "<tr><th style=\"min-width:200px\"></th>\n        <th></th></tr>");
            // The key, code, expiry, enablement, activations, features and additional-info rows
            // exist only while _licenza is non-null, so they disappear as soon as OnClickArchive
            // clears it.
            if (_licenza != null)
            {
                builder.OpenElement(15, "tr");
                builder.AddMarkupContent(16, "<td><span class=\"fw-bold\">Licenza valida:</span></td>\n            ");
                builder.OpenElement(17, "td");
                builder.OpenElement(18, "span");
                builder.OpenComponent<SfIcon>(19);
                // Validity and enablement are read the other way round: IsValid true shows the
                // tick, while IsDisabled true shows the cross.
                builder.AddComponentParameter(20, "IconCss", _licenza.IsValid ? iconOk : iconKo);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // The raw licence key is rendered only for admins. Overflow-wrap anywhere lets a
                // long unbroken key wrap inside the cell.
                if (_adminMode)
                {
                    builder.OpenElement(24, "tr");
                    builder.AddMarkupContent(25, "<td><span class=\"fw-bold\">Chiave licenza:</span></td>\n                ");
                    builder.OpenElement(26, "td");
                    builder.AddAttribute(27, "style", "overflow-wrap:anywhere");
                    builder.OpenElement(28, "span");
                    builder.AddContent(29, _licenza.ChiaveLicenza ?? string.Empty);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(30, "tr");
                builder.AddMarkupContent(31, "<td><span class=\"fw-bold\">Codice cliente:</span></td>\n            ");
                builder.OpenElement(32, "td");
                builder.OpenElement(33, "span");
                // A null, empty or whitespace-only client code is shown as "---".
                builder.AddContent(34, string.IsNullOrWhiteSpace(_licenza.CodiceCliente) ? "---" : _licenza.CodiceCliente);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(36, "tr");
                builder.AddMarkupContent(37, "<td><span class=\"fw-bold\">Scadenza:</span></td>\n            ");
                builder.OpenElement(38, "td");
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", _licenza.IsExpired ? "color-red" : "color-green");
                // The long date format uses the current culture for the weekday and month names.
                // The colour depends only on IsExpired, not on IsValid.
                builder.AddContent(41, _licenza.ExpirationDate.ToString("dddd d MMMM yyyy"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(43, "tr");
                builder.AddMarkupContent(44, "<td><span class=\"fw-bold\">Abilitazione:</span></td>\n            ");
                builder.OpenElement(45, "td");
                builder.OpenElement(46, "span");
                builder.OpenComponent<SfIcon>(47);
                builder.AddComponentParameter(48, "IconCss", _licenza.IsDisabled ? iconKo : iconOk);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(53, "tr");
                builder.AddMarkupContent(54, "<td><span class=\"fw-bold\">Attivazioni totali:</span></td>\n            ");
                builder.OpenElement(55, "td");
                builder.OpenElement(56, "span");
                // Zero or negative activations turn red; any positive count gets no extra class.
                builder.AddAttribute(57, "class", _licenza.Activations <= 0 ? "color-red" : "");
                builder.AddContent(58, _licenza.Activations.ToString());
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(60, "tr");
                builder.AddMarkupContent(61, "<td><span class=\"fw-bold\">Funzioni:</span></td>\n            ");
                builder.OpenElement(62, "td");
                // A null feature list becomes -1, so null and an empty list both fall through to
                // the red "no features" note.
                int featureCount = _licenza.LicenseFeatures?.Count ?? -1;
                if (featureCount > 0)
                {
                    // For 3 features, i runs 0 to 2, and only i = 0 and i = 1 satisfy i < 2, so
                    // the cell shows "A; B; C" with no trailing separator. Each span reuses
                    // sequences 63 and 64, which Blazor allows inside a loop.
                    for (int i = 0; i < featureCount; i++)
                    {
                        builder.OpenElement(63, "span");
                        builder.AddContent(64, Enum.GetName(_licenza.LicenseFeatures![i]) + (i < featureCount - 1 ? "; " : ""));
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.AddMarkupContent(65, "<span class=\"color-red\">[Nessuna funzione assegnata]</span>");
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(67, "tr");
                builder.AddMarkupContent(68, "<td><span class=\"fw-bold\">Informazioni aggiuntive:</span></td>\n            ");
                builder.OpenElement(69, "td");
                builder.AddAttribute(70, "style", "overflow-wrap:anywhere");
                builder.OpenElement(71, "span");
                builder.AddContent(72, _licenza.AdditionalInfo ?? "---");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // The no-licence layout keeps the first row shape of the licence layout, with a
                // fixed cross, so the table keeps the same header row either way.
                builder.OpenElement(73, "tr");
                builder.AddMarkupContent(74, "<td><span class=\"fw-bold\">Licenza valida:</span></td>\n            ");
                builder.OpenElement(75, "td");
                builder.OpenElement(76, "span");
                builder.OpenComponent<SfIcon>(77);
                builder.AddComponentParameter(78, "IconCss", iconKo);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(80, "<tr><td><span class=\"fw-bold\">Informazioni aggiuntive:</span></td>\n            <td style=\"overflow-wrap:anywhere\"><span>Nessuna licenza impostata</span></td></tr>");
            }
            builder.CloseElement();

            // The two top buttons are disabled in opposite states: only one of them is usable at a
            // time.
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "mt-0 mb-4");
            // "Inserisci chiave" is disabled while a licence exists. AddButton uses sequences 84
            // to 90, which is why the next markup starts at 93.
            AddButton(builder, 84, "e-icons icon-aggiungi-plus", _licenza != null,
                EventCallback.Factory.Create<MouseEventArgs>(this, OnClickNewLicense), "Inserisci chiave");
            builder.AddMarkupContent(93, "\n    ");
            // "Archivia" is disabled when there is no licence. The handler also refuses
            // non-admins, even though the render tree enables the button for them.
            AddButton(builder, 94, "e-icons icon-elimina", _licenza == null,
                EventCallback.Factory.Create<MouseEventArgs>(this, OnClickArchive), "Archivia");
            builder.CloseElement();

            // The Amministrativo and Licenza cells draw a tick only when the flag is true and draw
            // nothing otherwise. A context that is not a TeamModel also gives an empty cell.
            RenderFragment<object> teamAdminTemplate = context => cell =>
            {
                if ((context as TeamModel)?.IsAdmin ?? false)
                {
                    cell.OpenComponent<SfIcon>(0);
                    cell.AddComponentParameter(1, "IconCss", iconOk);
                    cell.CloseComponent();
                }
            };

            RenderFragment<object> teamLicensedTemplate = context => cell =>
            {
                if ((context as TeamModel)?.IsLicensed ?? false)
                {
                    cell.OpenComponent<SfIcon>(0);
                    cell.AddComponentParameter(1, "IconCss", iconOk);
                    cell.CloseComponent();
                }
            };

            // The Id column is hidden but marked as primary key, which the grid uses to identify
            // rows for selection.
            RenderFragment teamColumns = columns =>
            {
                columns.OpenComponent<GridColumn>(0);
                columns.AddComponentParameter(1, "HeaderText", "Id");
                columns.AddComponentParameter(2, "Field", "Id");
                columns.AddComponentParameter(3, "IsPrimaryKey", true);
                columns.AddComponentParameter(4, "Visible", false);
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(10);
                columns.AddComponentParameter(11, "HeaderText", "Nome");
                columns.AddComponentParameter(12, "Field", "Nome");
                columns.AddComponentParameter(13, "Type", ColumnType.String);
                columns.AddComponentParameter(14, "EditType", EditType.DefaultEdit);
                columns.AddComponentParameter(15, "Width", "70%");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(20);
                columns.AddComponentParameter(21, "HeaderText", "Amministrativo");
                columns.AddComponentParameter(22, "Field", "IsAdmin");
                columns.AddComponentParameter(23, "Type", ColumnType.Boolean);
                columns.AddComponentParameter(24, "EditType", EditType.BooleanEdit);
                columns.AddComponentParameter(25, "DisplayAsCheckBox", true);
                columns.AddComponentParameter(26, "Width", "15%");
                // Template is set with AddAttribute and a RenderFragment<object>, so the grid
                // hands each row object to the template as context.
                columns.AddAttribute(27, "Template", teamAdminTemplate);
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(30);
                columns.AddComponentParameter(31, "HeaderText", "Licenza");
                columns.AddComponentParameter(32, "Field", "IsLicensed");
                columns.AddComponentParameter(33, "Type", ColumnType.Boolean);
                columns.AddComponentParameter(34, "EditType", EditType.BooleanEdit);
                columns.AddComponentParameter(35, "DisplayAsCheckBox", true);
                columns.AddComponentParameter(36, "Width", "15%");
                columns.AddAttribute(37, "Template", teamLicensedTemplate);
                columns.CloseComponent();
            };

            // This is the content of the "Licenza attiva" tab: a card whose header has add, unlink
            // and refresh buttons, and whose body is the teams grid bound to _teams.
            RenderFragment teamsTab = content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "id", "teams");
                content.AddAttribute(2, "class", "control-section row");
                content.AddAttribute(3, "style", "min-height:300px");
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "col my-3");
                content.AddAttribute(6, "style", "min-width:100%;max-width:100%;height:stretch;min-height:180px");
                content.OpenComponent<SfCard>(7);
                content.AddComponentParameter(8, "CssClass", "e-card");
                content.AddAttribute(9, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<CardHeader>(0);
                    card.AddComponentParameter(1, "Title", "Teams associati alla licenza");
                    card.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenElement(0, "div");
                        // Add and refresh pass null for disabled, so AddButton emits no Disabled
                        // parameter and those buttons are always enabled.
                        AddButton(header, 10, "e-icons icon-aggiungi-plus", null,
                            EventCallback.Factory.Create<MouseEventArgs>(this, OnClickAddTeam));
                        header.AddMarkupContent(19, "\n                                        ");
                        // Inside the header fragment the numbering restarts. The three buttons
                        // take 10 to 16, 20 to 26 and 30 to 36, and markup takes 19 and 29.
                        AddButton(header, 20, "e-icons icon-chiudi", !TeamSelected,
                            EventCallback.Factory.Create<MouseEventArgs>(this, OnClickRemoveTeams));
                        header.AddMarkupContent(29, "\n                                        ");
                        AddButton(header, 30, "e-icons icon-aggiorna", null,
                            EventCallback.Factory.Create<MouseEventArgs>(this, OnClickRefreshTeams));
                        header.CloseElement();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<CardContent>(3);
                    card.AddAttribute(4, "ChildContent", (RenderFragment)(cardContent =>
                    {
                        cardContent.OpenComponent<SfGrid<TeamModel>>(0);
                        // AddGridOptions writes sequences 1 to 8 after the OpenComponent at 0,
                        // which leaves 9 for ChildContent and 10 for the reference capture.
                        AddGridOptions(cardContent, _teams);
                        cardContent.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
                        {
                            AddGridSettings(grid);
                            grid.OpenComponent<GridEvents<TeamModel>>(20);
                            // RowSelected and RowDeselected both route to one handler. It
                            // recomputes TeamSelected from the grid's current selection rather
                            // than from the event arguments.
                            grid.AddComponentParameter(21, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<TeamModel>>(this, OnTeamSelectedChanged));
                            grid.AddComponentParameter(22, "RowDeselected", EventCallback.Factory.Create<RowDeselectEventArgs<TeamModel>>(this, OnTeamSelectedChanged));
                            // Created fires once the grid instance exists, which is when the
                            // initial sort can be applied.
                            grid.AddComponentParameter(23, "Created", EventCallback.Factory.Create<object>(this, OnGridTCreated));
                            grid.CloseComponent();
                            grid.OpenComponent<GridColumns>(30);
                            grid.AddAttribute(31, "ChildContent", teamColumns);
                            grid.CloseComponent();
                        }));
                        // The capture assigns _gridT on render, so handlers that read
                        // SelectedRecords or ForceUpdate depend on the grid having been rendered
                        // at least once.
                        cardContent.AddComponentReferenceCapture(10, value => _gridT = (SfGrid<TeamModel>)value);
                        cardContent.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            };

            // The grid cell uses a short dd/MM/yyyy date, unlike the long format in the info
            // table. The colour follows IsExpired in the same way as the info table.
            RenderFragment<object> expirationTemplate = context => cell =>
            {
                var licenza = context as LicenzaDto;
                string css = licenza!.IsExpired ? "color-red" : "color-green";
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", css);
                cell.AddContent(2, licenza.ExpirationDate.ToString("dd/MM/yyyy"));
                cell.CloseElement();
            };

            // The same rule as the info table applies: an activation count of 0 or less, or a null
            // context, gives red text.
            RenderFragment<object> activationsTemplate = context => cell =>
            {
                var licenza = context as LicenzaDto;
                string css = (licenza?.Activations ?? 0) <= 0 ? "color-red" : "";
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", css);
                cell.AddContent(2, licenza!.Activations);
                cell.CloseElement();
            };

            // Each archive row gets a button that passes that row's key to OnClickLicenseKey. The
            // column holding this template is added only in admin mode.
            RenderFragment<object> keyTemplate = context => cell =>
            {
                AddButton(cell, 0, "e-icons icon-join", null,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickLicenseKey((context as LicenzaDto)!.ChiaveLicenza)));
            };

            // The archive columns are fixed ones plus one column for each LicenseFeature value.
            // The column set therefore grows with the enum without any change here.
            RenderFragment archiveColumns = columns =>
            {
                columns.OpenComponent<GridColumn>(0);
                columns.AddComponentParameter(1, "HeaderText", "Codice cliente");
                columns.AddComponentParameter(2, "Field", "CodiceCliente");
                columns.AddComponentParameter(3, "Type", ColumnType.String);
                columns.AddComponentParameter(4, "Width", "12%");
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(10);
                columns.AddComponentParameter(11, "HeaderText", "Scadenza");
                columns.AddComponentParameter(12, "Field", "ExpirationDate");
                columns.AddComponentParameter(13, "Type", ColumnType.DateOnly);
                columns.AddComponentParameter(14, "Width", "18%");
                columns.AddAttribute(15, "Template", expirationTemplate);
                columns.CloseComponent();

                columns.OpenComponent<GridColumn>(20);
                columns.AddComponentParameter(21, "HeaderText", "Attivazioni");
                columns.AddComponentParameter(22, "Field", "Activations");
                columns.AddComponentParameter(23, "Type", ColumnType.Number);
                columns.AddComponentParameter(24, "Width", "10%");
                columns.AddAttribute(25, "Template", activationsTemplate);
                columns.CloseComponent();

                // Every loop iteration reuses sequences 30 to 37. The foreach variable is captured
                // fresh each time, so each column's template tests its own feature.
                foreach (LicenseFeature feature in Enum.GetValues<LicenseFeature>())
                {
                    columns.OpenComponent<GridColumn>(30);
                    columns.AddComponentParameter(31, "HeaderText", Enum.GetName(feature));
                    columns.AddComponentParameter(32, "Field", "IsLicensed");
                    columns.AddComponentParameter(33, "Type", ColumnType.Boolean);
                    columns.AddComponentParameter(34, "EditType", EditType.BooleanEdit);
                    columns.AddComponentParameter(35, "DisplayAsCheckBox", true);
                    columns.AddComponentParameter(36, "Width", "8%");
                    columns.AddAttribute(37, "Template", (RenderFragment<object>)(context => cell =>
                    {
                        // A tick appears only when the row's feature list is non-null and contains
                        // this column's feature. A null list gives an empty cell.
                        if ((context as LicenzaDto)!.LicenseFeatures?.Contains(feature) ?? false)
                        {
                            cell.OpenComponent<SfIcon>(0);
                            cell.AddComponentParameter(1, "IconCss", iconOk);
                            cell.CloseComponent();
                        }
                    }));
                    columns.CloseComponent();
                }

                // The Chiave column exists only for admins, matching the key row in the info
                // table.
                if (_adminMode)
                {
                    columns.OpenComponent<GridColumn>(40);
                    columns.AddComponentParameter(41, "HeaderText", "Chiave");
                    columns.AddComponentParameter(42, "Field", "ChiaveLicenza");
                    columns.AddComponentParameter(43, "Type", ColumnType.None);
                    columns.AddComponentParameter(44, "Width", "8%");
                    columns.AddAttribute(45, "Template", keyTemplate);
                    columns.CloseComponent();
                }

                columns.OpenComponent<GridColumn>(50);
                columns.AddComponentParameter(51, "HeaderText", "Info aggiuntive");
                columns.AddComponentParameter(52, "Field", "AdditionalInfo");
                columns.AddComponentParameter(53, "Type", ColumnType.String);
                columns.AddComponentParameter(54, "Width", "45%");
                // Additional info can be long, so it is clipped with an ellipsis and the full text
                // is shown in a tooltip.
                columns.AddComponentParameter(55, "ClipMode", ClipMode.EllipsisWithTooltip);
                columns.CloseComponent();
            };

            // This is the content of the "Archivio licenze" tab: a card with restore, delete and
            // refresh buttons and a grid bound to _archive.
            RenderFragment archiveTab = content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "id", "archivio");
                content.AddAttribute(2, "class", "control-section row");
                content.AddAttribute(3, "style", "min-height:300px");
                content.OpenElement(4, "div");
                content.AddAttribute(5, "class", "col my-3");
                content.AddAttribute(6, "style", "min-width:100%;max-width:100%;height:stretch;min-height:180px");
                content.OpenComponent<SfCard>(7);
                content.AddComponentParameter(8, "CssClass", "e-card");
                content.AddAttribute(9, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<CardHeader>(0);
                    card.AddComponentParameter(1, "Title", "Licenze archiviate");
                    card.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
                    {
                        header.OpenElement(0, "div");
                        // Restore is disabled unless exactly one archived row is selected, because
                        // OnClickRestore reads SelectedRecords[0].
                        AddButton(header, 10, "e-icons icon-annulla-azione", !OneArchiveSelected,
                            EventCallback.Factory.Create<MouseEventArgs>(this, OnClickRestore));
                        header.AddMarkupContent(19, "\n                                        ");
                        // Delete is enabled when any row is selected. OnClickDeleteArchive does
                        // nothing for non-admins, and it shows no message in that case.
                        AddButton(header, 20, "e-icons icon-elimina", !ArchiveSelected,
                            EventCallback.Factory.Create<MouseEventArgs>(this, OnClickDeleteArchive));
                        header.AddMarkupContent(29, "\n                                        ");
                        AddButton(header, 30, "e-icons icon-aggiorna", null,
                            EventCallback.Factory.Create<MouseEventArgs>(this, OnClickRefreshArchive));
                        header.CloseElement();
                    }));
                    card.CloseComponent();

                    card.OpenComponent<CardContent>(3);
                    card.AddAttribute(4, "ChildContent", (RenderFragment)(cardContent =>
                    {
                        cardContent.OpenComponent<SfGrid<LicenzaDto>>(0);
                        AddGridOptions(cardContent, _archive);
                        cardContent.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
                        {
                            AddGridSettings(grid);
                            grid.OpenComponent<GridEvents<LicenzaDto>>(20);
                            // Created sorts by expiry descending, so the most recently expiring
                            // archived licence is listed first.
                            grid.AddComponentParameter(21, "Created", EventCallback.Factory.Create<object>(this, OnGridLCreated));
                            grid.AddComponentParameter(22, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<LicenzaDto>>(this, OnArchiveSelectedChanged));
                            grid.AddComponentParameter(23, "RowDeselected", EventCallback.Factory.Create<RowDeselectEventArgs<LicenzaDto>>(this, OnArchiveSelectedChanged));
                            grid.CloseComponent();
                            grid.OpenComponent<GridColumns>(30);
                            grid.AddAttribute(31, "ChildContent", archiveColumns);
                            grid.CloseComponent();
                        }));
                        // Assigns _gridA on render. OnArchiveSelectedChanged, delete, restore and
                        // refresh all read it.
                        cardContent.AddComponentReferenceCapture(10, value => _gridA = (SfGrid<LicenzaDto>)value);
                        cardContent.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            };

            // The two tabs are given as TabItem children. Each one's ContentTemplate is one of the
            // fragments built above, so both grids are set up in the same render pass.
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "mt-4");
            builder.OpenComponent<SfTab>(104);
            builder.AddComponentParameter(105, "ID", "tab");
            builder.AddComponentParameter(106, "HeaderPlacement", HeaderPosition.Top);
            builder.AddComponentParameter(107, "CssClass", "e-fill");
            builder.AddComponentParameter(108, "Height", "100%");
            builder.AddAttribute(109, "ChildContent", (RenderFragment)(tab =>
            {
                tab.OpenComponent<TabItems>(0);
                tab.AddAttribute(1, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<TabItem>(0);
                    items.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<TabHeader>(0);
                        item.AddComponentParameter(1, "Text", "Licenza attiva");
                        item.CloseComponent();
                    }));
                    items.AddAttribute(2, "ContentTemplate", teamsTab);
                    items.CloseComponent();
                    items.AddMarkupContent(3, "\n            ");
                    items.OpenComponent<TabItem>(4);
                    items.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<TabHeader>(0);
                        item.AddComponentParameter(1, "Text", "Archivio licenze");
                        item.CloseComponent();
                    }));
                    items.AddAttribute(6, "ContentTemplate", archiveTab);
                    items.CloseComponent();
                }));
                tab.CloseComponent();
            }));
            // Keeps a reference to the tab control; nothing else in this file reads it.
            builder.AddComponentReferenceCapture(110, value => _tabs = (SfTab)value);
            builder.CloseComponent();
            builder.CloseElement();

            // The team search dialog is bound to _showTeamSearch. OnClickAddTeam opens it, and
            // both the Ok and Cancel callbacks set the flag back to false before the next render.
            builder.OpenComponent<FindTeamDialog>(344);
            builder.AddComponentParameter(345, "ClienteId", _cliente.Id);
            builder.AddComponentParameter(346, "IsVisible", _showTeamSearch);
            builder.AddComponentParameter(347, "OkCallback", EventCallback.Factory.Create<TeamModel>(this, OnTeamDialogOk));
            builder.AddComponentParameter(348, "CancelCallback", EventCallback.Factory.Create(this, OnTeamDialogCancel));
            builder.CloseComponent();

            // The key input popup is bound to _showNewLicensePopup. OnSubmitNewLicense and
            // OnCancelNewLicense both hide it again.
            builder.OpenComponent<StringInputPopup>(350);
            builder.AddComponentParameter(351, "PopupTitle", "Inserisci chiave di licenza");
            builder.AddComponentParameter(352, "OnSubmit", EventCallback.Factory.Create<string>(this, OnSubmitNewLicense));
            builder.AddComponentParameter(353, "OnCancel", EventCallback.Factory.Create(this, OnCancelNewLicense));
            builder.AddComponentParameter(354, "IsVisible", _showNewLicensePopup);
            builder.CloseComponent();

            // Removes the card content padding so the grids sit flush with their card borders.
            builder.AddMarkupContent(356, "<style>\n    .e-card-content {\n        padding: 0px !important;\n    }\n\n</style>");

            // Emits an SfButton using sequences seq to seq+6. Callers must leave at least seven
            // numbers free after seq before their next sequence.
            static void AddButton(RenderTreeBuilder b, int seq, string iconCss, bool? disabled, EventCallback<MouseEventArgs> onClick, string? text = null)
            {
                b.OpenComponent<SfButton>(seq);
                b.AddComponentParameter(seq + 1, "CssClass", "e-btn-blue");
                b.AddComponentParameter(seq + 2, "IconCss", iconCss);
                b.AddComponentParameter(seq + 3, "IconPosition", IconPosition.Left);
                // When disabled is null, no Disabled parameter is emitted at all, so the button
                // keeps the component's default enabled state.
                if (disabled.HasValue)
                    b.AddComponentParameter(seq + 4, "Disabled", disabled.Value);
                b.AddComponentParameter(seq + 5, "OnClick", onClick);
                // Without text the button shows only its icon. With text, the label goes into
                // ChildContent.
                if (text != null)
                    b.AddAttribute(seq + 6, "ChildContent", (RenderFragment)(c => c.AddContent(0, text)));
                b.CloseComponent();
            }

            // dataSource is typed as object so the same helper serves both SfGrid<TeamModel> and
            // SfGrid<LicenzaDto>. Whatever collection instance the field holds at render time
            // becomes the grid's data.
            static void AddGridOptions(RenderTreeBuilder b, object dataSource)
            {
                b.AddComponentParameter(1, "DataSource", dataSource);
                b.AddComponentParameter(2, "AllowSelection", true);
                b.AddComponentParameter(3, "AllowGrouping", false);
                b.AddComponentParameter(4, "AllowFiltering", false);
                b.AddComponentParameter(5, "AllowReordering", true);
                b.AddComponentParameter(6, "AllowResizing", true);
                b.AddComponentParameter(7, "AllowSorting", true);
                b.AddComponentParameter(8, "AllowMultiSorting", true);
            }

            // Both grids are read-only: adding, deleting and editing are all turned off. The
            // dialog edit mode and delete confirmation take effect only if editing is enabled.
            static void AddGridSettings(RenderTreeBuilder b)
            {
                b.OpenComponent<GridEditSettings>(0);
                b.AddComponentParameter(1, "AllowAdding", false);
                b.AddComponentParameter(2, "AllowDeleting", false);
                b.AddComponentParameter(3, "AllowEditing", false);
                b.AddComponentParameter(4, "ShowDeleteConfirmDialog", true);
                b.AddComponentParameter(5, "Mode", EditMode.Dialog);
                b.CloseComponent();
                // Row-mode multiple selection lets the remove and delete actions work on several
                // records at once.
                b.OpenComponent<GridSelectionSettings>(10);
                b.AddComponentParameter(11, "Type", SelectionType.Multiple);
                b.AddComponentParameter(12, "EnableSimpleMultiRowSelection", false);
                b.AddComponentParameter(13, "CheckboxOnly", false);
                b.AddComponentParameter(14, "Mode", SelectionMode.Row);
                b.CloseComponent();
            }
        }

        /// <summary>
        /// The load order matters. The licence query needs _cliente.IdString, and GetTeams clears
        /// the list when _licenza is null, so the licence must be resolved before the teams.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            RequestError = false;
            RequestErrorMessage = "";

            if (ClienteId != null && ClienteId != Guid.Empty)
            {
                // Computed before any request, so it already holds when the first render after
                // loading decides whether to show key fields.
                _adminMode = JoinUser?.Auth0Roles?.Contains("QuataNia") ?? false;

                var cliResult = await _apiClient.JsonGetAsync<ClienteDto>("clienti", ClienteId.ToString());
                // If the client fails to load, the method returns early. _cliente stays the empty
                // model and no licence, team or archive request is made.
                if (!cliResult.Success)
                {
                    RequestError = true;
                    RequestErrorMessage = "Errore #1 - Cliente";
                    return;
                }
                _cliente = _mapper.Map<ClienteModel>(cliResult.ResponseContentData!);
                _breadcrumbs = new List<(string, string?)>()
                {
                    ("Amministrazione Clienti", "/clienti"),
                    (_cliente.Info, $"/clienti/{ClienteId}"),
                    ("Licenze", $"/clienti/{ClienteId}/licenze")
                };

                // A 404 here is not an error: it means the client has no active licence, and the
                // page continues with _licenza null. Any other failure stops the load with "Errore
                // #2".
                var licResult = await _apiClient.JsonGetAsync<LicenzaDto>($"clienti/get-licenza", null, new Dictionary<string, string> { { "clienteId", _cliente.IdString } });
                if (licResult.Success)
                {
                    _licenza = licResult.ResponseContentData!;
                }
                else
                {
                    if (licResult.ResponseStatusCode == HttpStatusCode.NotFound)
                    {
                        _licenza = null;
                    }
                    else
                    {
                        RequestError = true;
                        RequestErrorMessage = "Errore #2 - Licenza";
                        return;
                    }
                }
                // Both calls update the fields and call StateHasChanged themselves. A teams
                // failure sets the error but still lets the archive load, and an archive failure
                // can overwrite the teams message.
                await GetTeams();
                await GetArchive();
            }
            else
            {
                RequestError = true;
                RequestErrorMessage = "Errore #0 - Parametri cliente";
                return;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Applies an initial ascending sort on Nome once the teams grid exists. The sort task is
        /// not awaited, so the handler returns before sorting completes.
        /// </summary>
        void OnGridTCreated()
        {
            if (_gridT != null)
            {
                SortColumn sortColumn = default;
                sortColumn.Field = "Nome";
                sortColumn.Direction = SortDirection.Ascending;
                _gridT.SortColumnsAsync(new List<SortColumn> { sortColumn });
            }
        }

        /// <summary>
        /// Same pattern as OnGridTCreated for the archive grid, sorting by ExpirationDate
        /// descending.
        /// </summary>
        void OnGridLCreated()
        {
            if (_gridA != null)
            {
                SortColumn sortColumn = default;
                sortColumn.Field = "ExpirationDate";
                sortColumn.Direction = SortDirection.Descending;
                _gridA.SortColumnsAsync(new List<SortColumn> { sortColumn });
            }
        }

        void OnTeamSelectedChanged()
        {
            // If SelectedRowIndexes is null, the lifted comparison gives false, so TeamSelected
            // becomes false.
            TeamSelected = _gridT.SelectedRowIndexes?.Count() > 0;
            StateHasChanged();
        }

        void OnClickAddTeam()
        {
            _showTeamSearch = true;
        }

        /// <summary>
        /// The switch picks singular or plural wording. Zero selected records returns before any
        /// prompt, even if TeamSelected is still true.
        /// </summary>
        async Task OnClickRemoveTeams()
        {
            if (TeamSelected)
            {
                string msg = string.Empty;
                switch (_gridT.SelectedRecords.Count())
                {
                    case 0:
                        return;
                    case 1:
                        msg = "Disassociare il team selezionato dalla licenza?";
                        break;
                    default:
                        msg = "Disassociare i team selezionati dalla licenza?";
                        break;
                }
                bool confirm = await _dialogService.ConfirmAsync(msg, "Conferma disassociazione", DialogOptions.ConfirmOptions);
                if (confirm)
                {
                    // Each team is unlinked with its own PUT that keeps its name and admin flag
                    // and sets IsLicensed to false. A failure stops the loop: teams handled
                    // earlier are already removed from the list, and later ones stay.
                    foreach (TeamModel team in _gridT.SelectedRecords)
                    {
                        TeamUpdateDto dto = new TeamUpdateDto
                        {
                            Id = team.Id,
                            Nome = team.Nome,
                            IsAdmin = team.IsAdmin,
                            IsLicensed = false
                        };
                        var result = await _apiClient.JsonPutAsync("teams", team.IdString, dto);
                        if (!result.Success)
                        {
                            RequestError = true;
                            RequestErrorMessage = "Errore disassociazione";
                            return;
                        }
                        // Removes by IdString from _teams rather than by reference. Single throws
                        // unless exactly one matching team is present.
                        _teams.Remove(_teams.Where(t=> t.IdString == team.IdString).Single());
                    }
                }
                StateHasChanged();
            }
        }

        /// <summary>
        /// The dialog closes before the request is sent. The team is marked licensed and added to
        /// the list only when the PUT succeeds; a failure shows in the header.
        /// </summary>
        async Task OnTeamDialogOk(TeamModel team)
        {
            _showTeamSearch = false;
            // Name and admin flag are copied from the chosen team so the PUT changes only
            // IsLicensed.
            TeamUpdateDto dto = new TeamUpdateDto
            {
                Id = team.Id,
                Nome = team.Nome,
                IsAdmin = team.IsAdmin,
                IsLicensed = true
            };
            var result = await _apiClient.JsonPutAsync("teams", team.IdString, dto);
            if (result.Success)
            {
                // The local flag is set to match the server, so the new row shows the Licenza tick
                // without reloading the list.
                team.IsLicensed = true;
                _teams.Add(team);
            }
            else
            {
                RequestError = true;
                RequestErrorMessage = "Errore associazione";
            }
            StateHasChanged();
        }

        async Task OnTeamDialogCancel()
        {
            _showTeamSearch = false;
        }

        /// <summary>
        /// Clears the previous error, then reloads only if a client was loaded. _cliente is never
        /// null here, but its Id stays Guid.Empty when the initial load failed.
        /// </summary>
        async Task OnClickRefreshTeams()
        {
            RequestError = false;
            RequestErrorMessage = "";

            if (_cliente != null && _cliente.Id != Guid.Empty)
            {
                await GetTeams();
                // Asks the grid to refresh on the next render along with the replaced DataSource.
                _gridT.ForceUpdate = true;
            }
            else
            {
                RequestError = true;
                RequestErrorMessage = "Errore #0 - Parametri cliente";
                return;
            }
            StateHasChanged();
        }

        /// <summary>
        /// With a licence, the list is rebuilt from all of the client's teams, keeping only those
        /// whose IsLicensed is true; a null flag counts as false. Without a licence, the list is
        /// emptied in place and the unlink button is disabled.
        /// </summary>
        async Task GetTeams()
        {
            if (_licenza != null)
            {
                var result = await _apiClient.JsonGetAsync<IEnumerable<TeamDto>>(
                    $"teams/get-by-cliente", null,
                    new Dictionary<string, string> { { "clienteId", _cliente.IdString } });
                // On failure the previous _teams stays in place and only the error is set.
                if (!result.Success)
                {
                    RequestError = true;
                    RequestErrorMessage = "Errore #3 - Teams";
                    return;
                }
                _teams = _mapper.Map<ObservableCollection<TeamModel>>(result.ResponseContentData!
                    .Where(t => t.IsLicensed.GetValueOrDefault(false)));
            }
            else
            {
                _teams.Clear();
                TeamSelected = false;
            }
            StateHasChanged();
        }

        void OnArchiveSelectedChanged()
        {
            // Both flags come from the same index list. For 2 selected rows, ArchiveSelected is
            // true and OneArchiveSelected is false, so delete is enabled and restore is not.
            ArchiveSelected = _gridA.SelectedRowIndexes?.Count() > 0;
            OneArchiveSelected = _gridA.SelectedRowIndexes?.Count() == 1;
            StateHasChanged();
        }

        /// <summary>
        /// Each selected key is sent in its own PATCH. The first failure reports its status code
        /// and stops, skipping the refresh, so keys already deleted stay visible until the next
        /// refresh.
        /// </summary>
        async Task OnClickDeleteArchive()
        {
            if (_adminMode)
            {
                foreach (var license in _gridA.SelectedRecords.Select(x => x.ChiaveLicenza))
                {
                    var result = await _apiClient.JsonSendAsync<LicenzaDto>(
                        $"clienti/elimina-licenza", HttpMethod.Patch, new Dictionary<string, string>
                        {
                            { "clienteId", _cliente.IdString },
                            { "chiaveLicenza", license }
                        });
                    if (!result.Success)
                    {
                        RequestError = true;
                        RequestErrorMessage = "Errore eliminazione licenze - " + result.ResponseStatusCode.ToString();
                        return;
                    }
                }
                // The refresh is started without awaiting. The refresh calls StateHasChanged
                // itself when it finishes.
                _ = OnClickRefreshArchive();
            }
        }

        /// <summary>
        /// Same flow as OnClickRefreshTeams for the archive grid.
        /// </summary>
        async Task OnClickRefreshArchive()
        {
            RequestError = false;
            RequestErrorMessage = "";

            if (_cliente != null && _cliente.Id != Guid.Empty)
            {
                await GetArchive();
                _gridA.ForceUpdate = true;
            }
            else
            {
                RequestError = true;
                RequestErrorMessage = "Errore #0 - Parametri cliente";
                return;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Unlike GetTeams, this loads regardless of _licenza, so archived licences are listed even
        /// when no licence is active. On failure the previous list stays.
        /// </summary>
        async Task GetArchive()
        {
            var result = await _apiClient.JsonGetAsync<IEnumerable<LicenzaDto>>(
                $"clienti/get-licenze-archivio", null,
                new Dictionary<string, string> { { "clienteId", _cliente.IdString } });
            if (!result.Success)
            {
                RequestError = true;
                RequestErrorMessage = "Errore #4 - Archivio";
                return;
            }
            _archive = new ObservableCollection<LicenzaDto>(result.ResponseContentData!);
            StateHasChanged();
        }

        /// <summary>
        /// Both flags are only ever set true by a click handler and set false by the matching close
        /// or submit callback.
        /// </summary>
        bool _showTeamSearch = false;
        bool _showNewLicensePopup = false;

        /// <summary>
        /// Opens the key popup only for admins when no licence is active. Otherwise the click is
        /// ignored, with no message.
        /// </summary>
        async Task OnClickNewLicense()
        {
            if (_adminMode && _licenza == null)
            {
                _showNewLicensePopup = true;
            }
        }
        void OnCancelNewLicense()
        {
            _showNewLicensePopup = false;
        }
        /// <summary>
        /// Non-empty input is trimmed. Null or empty input is passed on unchanged to the insert
        /// call.
        /// </summary>
        void OnSubmitNewLicense(string value)
        {
            if (!String.IsNullOrEmpty(value))
                value = value.Trim();

            _showNewLicensePopup = false;
            // The request runs without awaiting, so the popup closes on this render while the call
            // is still in flight.
            _ = InserisciORipristinaLicenzaAsync(value);
        }
        /// <summary>
        /// Non-admins get a header error instead of a request.
        /// </summary>
        async Task OnClickArchive()
        {
            if (!_adminMode)
            {
                RequestError = true;
                RequestErrorMessage = "Errore archiviazione licenza - operazione riservata all'amministratore QuataNia";
                return;
            }
            var result = await _apiClient.JsonSendAsync("clienti/archivia-licenza",
                           HttpMethod.Patch,
                           new Dictionary<string, string> { { "clienteId", _cliente.IdString } });
            if (!result.Success)
            {
                RequestError = true;
                RequestErrorMessage = "Errore archiviazione licenza - " + result.ResponseStatusCode.ToString();
                return;
            }
            // Clearing _licenza switches the info table to the no-licence layout and enables
            // "Inserisci chiave". The archive refresh then re-renders and shows the newly archived
            // entry.
            _licenza = null;
            _ = OnClickRefreshArchive();
        }
        void OnClickRestore()
        {
            // Relies on the restore button being enabled only when exactly one row is selected, so
            // index 0 is that row.
            var key = _gridA.SelectedRecords[0].ChiaveLicenza;
            // Restoring sends the archived key to the same insert endpoint used for new keys.
            _ = InserisciORipristinaLicenzaAsync(key);
        }
        /// <summary>
        /// Serves both new keys and restored keys, and applies the admin check for both callers.
        /// </summary>
        async Task InserisciORipristinaLicenzaAsync(string chiave)
        {
            if (!_adminMode)
            {
                RequestError = true;
                RequestErrorMessage = "Errore inserimento/ripristino licenza - operazione riservata all'amministratore QuataNia";
                return;
            }
            var result = await _apiClient.JsonSendAsync<LicenzaDto>("clienti/inserisci-licenza",
                           HttpMethod.Patch,
                           new Dictionary<string, string>
                           { { "clienteId", _cliente.IdString },
                             { "chiaveLicenza", chiave } });
            if (!result.Success)
            {
                RequestError = true;
                RequestErrorMessage = "Errore inserimento/ripristino licenza - " + result.ResponseStatusCode.ToString();
                // This method runs as a discarded task after the click handler has returned, so
                // Blazor's automatic render has already happened. Without this call the error
                // would not appear until something else re-rendered the page.
                StateHasChanged();
                return;
            }
            // The returned licence becomes the active one. The archive refresh that follows
            // re-renders the info table with it.
            _licenza = result.ResponseContentData!;
            _ = OnClickRefreshArchive();
        }
        /// <summary>
        /// Only admins see the key, shown in an alert dialog. The alert task is not awaited.
        /// </summary>
        void OnClickLicenseKey(string key)
        {
            if (_adminMode)
            {
                _dialogService.AlertAsync(key, "Chiave di licenza", DialogOptions.AlertOptions);
            }
        }
    }
}
