/*
 * The whole page is built in code. The three views are always rendered and only toggled with the
 * hidden attribute, so the filter and grouper panels keep their state while the bill is shown. The
 * bill is reloaded whenever the filter, the groupers or the model-element narrowing change, or
 * when the parent's refresh calls AggiornaComputo. Every reload sends _filtro, _raggruppatori and
 * _globalIds together and clears the checked items. Checked items feed the "Mostra nel modello"
 * button, which passes their distinct model elements to OnShowIn3D.
 */
using JoinWebUI.Services;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ModelData.Dto;
using ModelData.Model;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;
using TypeInference = __Blazor.JoinWebUI.Components.ModuloProgettoComputo.TypeInference;
using Formato = JoinWebUI.Components.DataToMarkupComponent<string>.FormattingTypes;

namespace JoinWebUI.Components
{
    /// <summary>
    /// The project's bill of quantities: an accordion of its items grouped by the chosen groupers and filtered by the
    /// confirmed filter tree, a detail dialog per item, the filter and grouping panels, and the selected items shown in 3D.
    /// </summary>
    public class ModuloProgettoComputo : ComponentBase
    {
        /// <summary>
        /// Chooses which of the three rendered blocks is not hidden.
        /// </summary>
        private enum Vista { Computo, Filtri, Raggruppatori }

        [Parameter] public Guid ProgettoId { get; set; }
        [Parameter] public EventCallback<List<GlobalIdPair>> OnShowIn3D { get; set; }
        /// <summary>
        /// A list of refresh callbacks shared with the parent page; this component adds its own
        /// AggiornaComputo to it.
        /// </summary>
        [CascadingParameter(Name = "OnInteractWithProjectDetails")]
        public List<Func<bool, Task<bool>>>? OnInteractWithProjectDetails { get; set; }

        [Inject] private Log Log { get; set; } = null!;
        [Inject] private JoinWebApiClient _apiClient { get; set; } = null!;

        /// <summary>
        /// Joins list entries into one string for DataToMarkupComponent in the detail dialog.
        /// </summary>
        private const string _sSeparator = "~!@#$%^&*()_+";
        private Vista _vista = Vista.Computo;
        /// <summary>
        /// Starts true so the spinner shows until the first load finishes.
        /// </summary>
        private bool _isDataLoading = true;
        private List<ComputoDto> _voci = new();
        private List<AttributoRaggruppatoreDto> _raggruppatoriDisponibili = new();
        private AttributoFiltroCompositoDto? _filtro;
        private List<string> _raggruppatori = new();
        private List<GlobalIdPair>? _globalIds;
        /// <summary>
        /// Ids of the checked items; cleared on every reload, so a check never carries over to a
        /// new result.
        /// </summary>
        private readonly HashSet<Guid> _selezionate = new();
        private ComputoDto? _voceDialog;
        private bool _isDialogVisible;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Delegates made from the same method and instance compare equal, so Contains
                // keeps the callback from being added twice to the same list.
                if (OnInteractWithProjectDetails != null && !OnInteractWithProjectDetails.Contains(AggiornaComputo))
                    OnInteractWithProjectDetails.Add(AggiornaComputo);
                // Groupers are loaded before the bill; if the first call throws, the bill is not
                // loaded and the error is only logged.
                await CaricaRaggruppatori();
                await CaricaComputo();
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        /// <summary>Narrows the bill to the items that measure the given model elements.</summary>
        public async Task OnFilterAggregatoShow(List<GlobalIdPair> selection)
        {
            // Replaces any earlier narrowing; the filter and groupers already chosen still apply.
            _globalIds = selection;
            _vista = Vista.Computo;
            await CaricaComputo();
            // Called from outside the component's own events, so it asks for a render explicitly.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>The "Aggiorna" of the page: drops the narrowing to model elements and reloads groupers and bill.</summary>
        private async Task<bool> AggiornaComputo(bool data)
        {
            try
            {
                _globalIds = null;
                await CaricaRaggruppatori();
                await CaricaComputo();
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
            // Returns true even when the reload failed and was only logged.
            return true;
        }

        private async Task CaricaRaggruppatori()
        {
            var result = await _apiClient.JsonGetAsync<List<AttributoRaggruppatoreDto>>($"computo/get-computo-raggruppatori/{ProgettoId}");
            // A failed call or a null body both leave an empty list, so the grouper panel gets no
            // choices.
            _raggruppatoriDisponibili = result.Success ? result.ResponseContentData ?? new() : new();
        }

        private async Task CaricaComputo()
        {
            // The spinner stays on only while this call runs; finally turns it off even after an
            // exception.
            _isDataLoading = true;
            try
            {
                var result = await _apiClient.JsonPostAsync<List<ComputoDto>>($"computo/get-computo-aggregato/{ProgettoId}",
                    new ComputoRichiestaDto { Filtro = _filtro, Raggruppatori = _raggruppatori, GlobalIds = _globalIds });
                // A failed call shows as the "no data" message rather than as an error.
                _voci = result.Success ? result.ResponseContentData ?? new() : new();
                _selezionate.Clear();
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
            finally
            {
                _isDataLoading = false;
            }
        }

        private async Task OnFiltri((bool confirmed, AttributoFiltroCompositoDto? datiFiltri) esito)
        {
            _vista = Vista.Computo;
            // Cancelling returns to the bill without reloading; a confirmed null filter removes
            // filtering.
            if (!esito.confirmed) return;
            _filtro = esito.datiFiltri;
            await CaricaComputo();
        }

        private async Task OnRaggruppatori((bool confirmed, IEnumerable<AttributoRaggruppatoreDto>? raggruppatori, bool) esito)
        {
            _vista = Vista.Computo;
            if (!esito.confirmed) return;
            // Only the codes are kept, in the order given; a null list means no grouping. The
            // third flag of the result is ignored.
            _raggruppatori = esito.raggruppatori?.Select(r => r.Codice).ToList() ?? new();
            await CaricaComputo();
        }

        private async Task MostraIn3D()
        {
            try
            {
                // Elements of all checked items are merged, and pairs with the same model key and
                // GlobalId are kept once. For example, two items that both measure element X of
                // model M give a single (M, X).
                await OnShowIn3D.InvokeAsync(_voci.Where(v => _selezionate.Contains(v.Id)).SelectMany(v => v.GlobalIds)
                    .DistinctBy(g => (g.IfcModelKey, g.GlobalId)).ToList());
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        private void ApriDettaglio(ComputoDto voce)
        {
            _voceDialog = voce;
            _isDialogVisible = true;
        }

        /// <summary>
        /// Sequence numbers are fixed per call site. Sequence 12 is used in two branches that never
        /// render together. Helpers that add many nodes open a region so their inner numbers can
        /// start again at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "hidden", _vista != Vista.Computo);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "computo-toolbar");
            Pulsante(builder, 4, "Filtri", "e-icons icon-filtri", false, () => _vista = Vista.Filtri);
            Pulsante(builder, 5, "Raggruppatori", "e-icons icon-computo", false, () => _vista = Vista.Raggruppatori);
            // Disabled until at least one item is checked.
            Pulsante(builder, 6, "Mostra nel modello", "e-icons icon-evidenzia-su-modello-", _selezionate.Count == 0, MostraIn3D);
            builder.CloseElement();
            if (_isDataLoading)
            {
                builder.OpenComponent<SfSpinner>(7);
                builder.AddComponentParameter(8, "Size", "30");
                builder.AddComponentParameter(9, "Type", SpinnerType.Material);
                builder.AddComponentParameter(10, "Visible", true);
                builder.AddComponentParameter(11, "Label", "Attendere il caricamento dei dati...");
                builder.CloseComponent();
            }
            else if (_voci.Count == 0)
            {
                builder.AddMarkupContent(12, "<p>Nessun dato da visualizzare per il computo di questo progetto.</p>");
            }
            else
            {
                // Items are shown grouped, one accordion item per distinct NomeGruppo.
                builder.OpenComponent<SfAccordion>(12);
                builder.AddComponentParameter(13, "ID", "computoAccordion");
                builder.AddComponentParameter(14, "Width", "100%");
                builder.AddComponentParameter(15, "ExpandMode", ExpandMode.Multiple);
                builder.AddAttribute(16, "class", "e-main-info-accordion");
                builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<AccordionItems>(0);
                    items.AddComponentParameter(1, "ChildContent", (RenderFragment)(b =>
                    {
                        var primo = true;
                        // GroupBy keeps keys in order of first appearance. NomeGruppo values "A",
                        // "B", "A" give group A with two items, then group B; only the first group
                        // starts expanded.
                        foreach (var gruppo in _voci.GroupBy(v => v.NomeGruppo))
                        {
                            b.OpenComponent<AccordionItem>(0);
                            b.AddComponentParameter(1, "Expanded", primo);
                            b.AddComponentParameter(2, "HeaderTemplate", (RenderFragment)(h => Intestazione(h, gruppo)));
                            b.AddComponentParameter(3, "ContentTemplate", (RenderFragment)(c => Voci(c, gruppo)));
                            b.CloseComponent();
                            primo = false;
                        }
                    }));
                    items.CloseComponent();
                }));
                builder.CloseComponent();
            }
            Dettaglio(builder, 18);
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "hidden", _vista != Vista.Filtri);
            builder.OpenComponent<ModuloProgettoFiltriAttributi>(21);
            builder.AddComponentParameter(22, "ProgettoId", ProgettoId);
            builder.AddComponentParameter(23, "OnInteractWithPaginaComputo", EventCallback.Factory.Create<(bool, AttributoFiltroCompositoDto?)>(this, OnFiltri));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "hidden", _vista != Vista.Raggruppatori);
            builder.OpenComponent<ModuloProgettoRaggruppatoriAttributi>(26);
            builder.AddComponentParameter(27, "ProgettoId", ProgettoId);
            builder.AddComponentParameter(28, "InputComputoData", _raggruppatoriDisponibili);
            builder.AddComponentParameter(29, "OnInteractWithPaginaComputo", EventCallback.Factory.Create<(bool, IEnumerable<AttributoRaggruppatoreDto>?, bool)>(this, OnRaggruppatori));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(30, "<style>.computo-toolbar{display:flex;gap:.5rem;margin-bottom:.5rem}.computo-totale{margin-left:1rem;font-weight:normal}"
                + ".voce-computo{display:flex;gap:.5rem;align-items:flex-start;border-bottom:1px solid #dee2e6;padding:.3rem 0}.voce-valori{display:flex;flex-wrap:wrap;gap:1rem;cursor:pointer}</style>");
        }

        /// <summary>
        /// The region scopes the button's sequence numbers 0–5, so both overloads can be called any
        /// number of times from one builder.
        /// </summary>
        private void Pulsante(RenderTreeBuilder b, int seq, string testo, string icona, bool disabilitato, Func<Task> onClick)
        {
            b.OpenRegion(seq);
            b.OpenComponent<SfButton>(0);
            b.AddComponentParameter(1, "CssClass", "e-btn-blue");
            b.AddComponentParameter(2, "IconCss", icona);
            b.AddComponentParameter(3, "Disabled", disabilitato);
            b.AddComponentParameter(4, "Content", testo);
            b.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            b.CloseComponent();
            b.CloseRegion();
        }

        /// <summary>
        /// Wraps a synchronous handler so both kinds share one EventCallback path.
        /// </summary>
        private void Pulsante(RenderTreeBuilder b, int seq, string testo, string icona, bool disabilitato, Action onClick) =>
            Pulsante(b, seq, testo, icona, disabilitato, () => { onClick(); return Task.CompletedTask; });

        private static void Intestazione(RenderTreeBuilder b, IGrouping<string, ComputoDto> gruppo)
        {
            b.OpenElement(0, "div");
            b.AddContent(1, gruppo.Key);
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "computo-totale");
            // Shows the item count and the sum of Importo with two decimals in the current
            // culture; three items worth 100, 200.5 and 34 show as 3 voci with a total of 334.50
            // €.
            b.AddContent(4, $"{gruppo.Count()} voci, {gruppo.Sum(v => v.Importo):N2} €");
            b.CloseElement();
            b.CloseElement();
        }

        private void Voci(RenderTreeBuilder b, IEnumerable<ComputoDto> voci)
        {
            foreach (var voce in voci)
            {
                b.OpenElement(0, "div");
                // The key ties each row to its item Id, so after a reload a row's checkbox state
                // does not move to another item.
                b.SetKey(voce.Id);
                b.AddAttribute(1, "class", "e-custom-button-accordion voce-computo");
                b.OpenComponent<SfCheckBox<bool>>(2);
                b.AddComponentParameter(3, "Checked", _selezionate.Contains(voce.Id));
                // The lambda captures this row's item, so each checkbox changes only its own Id.
                b.AddComponentParameter(4, "CheckedChanged", EventCallback.Factory.Create<bool>(this, scelta =>
                {
                    if (scelta) _selezionate.Add(voce.Id);
                    else _selezionate.Remove(voce.Id);
                }));
                b.CloseComponent();
                b.OpenElement(5, "div");
                b.AddAttribute(6, "class", "voce-valori");
                // The click handler is on the values block only, so ticking the checkbox does not
                // open the dialog.
                b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApriDettaglio(voce)));
                TypeInference.CreateDataToMarkupComponent_0(b, 8, 9, "Codice", 10, voce.Codice, 11, Formato.None, 12, "Codice");
                TypeInference.CreateDataToMarkupComponent_1(b, 13, 14, "Descrizione", 15, voce.Descrizione, 16, Formato.None, 17, "Descrizione");
                TypeInference.CreateDataToMarkupComponent_2(b, 18, 19, "U.M.", 20, voce.UnitaMisura, 21, Formato.None, 22, "U.M.");
                // Numbers are formatted to strings with N2 here, before they reach the RealValue
                // display.
                TypeInference.CreateDataToMarkupComponent_3(b, 23, 24, "Quantità", 25, $"{voce.Quantita:N2}", 26, Formato.RealValue, 27, "Quantità");
                TypeInference.CreateDataToMarkupComponent_4(b, 28, 29, "Prezzo", 30, $"{voce.Prezzo:N2}", 31, Formato.RealValue, 32, "Prezzo");
                TypeInference.CreateDataToMarkupComponent_5(b, 33, 34, "Importo", 35, $"{voce.Importo:N2}", 36, Formato.RealValue, 37, "Importo");
                b.CloseElement();
                b.CloseElement();
            }
        }

        /// <summary>
        /// One dialog serves every item: its content reads _voceDialog when it renders, so it shows
        /// whichever item was opened last.
        /// </summary>
        private void Dettaglio(RenderTreeBuilder b, int seq)
        {
            b.OpenRegion(seq);
            b.OpenComponent<SfDialog>(0);
            b.AddComponentParameter(1, "Width", "80%");
            b.AddComponentParameter(2, "Height", "90%");
            b.AddComponentParameter(3, "IsModal", true);
            b.AddComponentParameter(4, "ShowCloseIcon", true);
            b.AddComponentParameter(5, "CloseOnEscape", true);
            b.AddComponentParameter(6, "EnableResize", true);
            b.AddComponentParameter(7, "AllowDragging", true);
            b.AddComponentParameter(8, "CssClass", "e-custommodal");
            b.AddComponentParameter(9, "ResizeHandles", new[] { ResizeDirection.All });
            b.AddComponentParameter(10, "FooterTemplate", $"Computo del progetto: {ProgettoId}.");
            b.AddComponentParameter(11, "Visible", _isDialogVisible);
            // Keeps _isDialogVisible in step when the dialog closes itself through the close icon
            // or Escape.
            b.AddComponentParameter(12, "VisibleChanged", EventCallback.Factory.Create<bool>(this, v => _isDialogVisible = v));
            b.AddComponentParameter(13, "ChildContent", (RenderFragment)(d =>
            {
                d.OpenComponent<DialogTemplates>(0);
                d.AddComponentParameter(1, "Header", (RenderFragment)(h => h.AddContent(0, $"Dettagli di \"{_voceDialog?.Codice}\"")));
                d.AddComponentParameter(2, "Content", (RenderFragment)ContenutoDettaglio);
                d.CloseComponent();
                d.OpenComponent<DialogEvents>(3);
                // A click on the modal overlay also closes the dialog.
                d.AddComponentParameter(4, "OnOverlayModalClick", EventCallback.Factory.Create<OverlayModalClickEventArgs>(this, () => _isDialogVisible = false));
                d.CloseComponent();
            }));
            b.CloseComponent();
            b.CloseRegion();
        }

        private void ContenutoDettaglio(RenderTreeBuilder b)
        {
            // Renders nothing until an item has been opened.
            if (_voceDialog is not { } v) return;
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "dialogcontainer");
            Titolo(b, 2, "Descrizione");
            TypeInference.CreateDataToMarkupComponent_6(b, 3, 4, v.Descrizione, 5, Formato.None, 6, "Descrizione");
            Titolo(b, 7, "Quantità");
            TypeInference.CreateDataToMarkupComponent_7(b, 8, 9, $"{v.Quantita:N2} {v.UnitaMisura}", 10, Formato.RealValue, 11, "Quantità");
            Titolo(b, 12, "Prezzo unitario");
            TypeInference.CreateDataToMarkupComponent_8(b, 13, 14, $"{v.Prezzo:N2} €", 15, Formato.RealValue, 16, "Prezzo");
            Titolo(b, 17, "Importo");
            TypeInference.CreateDataToMarkupComponent_9(b, 18, 19, $"{v.Importo:N2} €", 20, Formato.RealValue, 21, "Importo");
            Titolo(b, 22, "Attributi");
            // Each attribute becomes "label\nvalue", and the entries are joined with _sSeparator;
            // {"Piano": "1", "Zona": "B"} becomes "Piano\n1" + separator + "Zona\nB".
            TypeInference.CreateDataToMarkupComponent_10(b, 23, 24, string.Join(_sSeparator, v.Attributi.Select(a => $"{a.Key}\n{a.Value}")),
                25, Formato.BoldColonNewLineTextList, 26, "Attributi");
            Titolo(b, 27, "Elementi del modello");
            // Lists only the GlobalId of each element, without its model key.
            TypeInference.CreateDataToMarkupComponent_11(b, 28, 29, string.Join(_sSeparator, v.GlobalIds.Select(g => g.GlobalId)), 30, Formato.ElementSequence, 31, "Elementi");
            b.CloseElement();
        }

        /// <summary>
        /// The text goes into the markup unescaped; every call passes a fixed label.
        /// </summary>
        private static void Titolo(RenderTreeBuilder b, int seq, string testo) => b.AddMarkupContent(seq, $"<div class=\"computo-titolo\"><b>{testo}</b></div>");
    }
}
