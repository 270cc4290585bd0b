using BlazorPro.BlazorSize;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using ModelData.Dto;
using JoinWebUI.Models.Filtri;
using Syncfusion.Blazor.DropDowns;
using ModelData.Utilities;
using JoinWebUI.Utilities;
using ModelData.Model.Filtri;
using ModelData.Model;
using System.Collections.ObjectModel;
using JoinWebUI.Models;

/// <summary>
/// Codebehind del componente Blazor dedicato alla gestione di una Condizione (Attributo - Condition - Valore) di un filtro compositivo
/// </summary>
namespace JoinWebUI.Components
{
    public partial class FiltroCondizioneComponent : ComponentBase, IDisposable, IFilterLogicalComponent
    {

        #region Properties
        /// <summary>
        /// La larghezza aperura dei popup delle combobox, esso calcolata e impostata in percentuale con la proporzioni delle resolution
        /// </summary>
        public string ComboPopupWidthFloored { get; set; } = "300px";


        /// <summary>
        /// L'altezza aperura dei popup delle combobox, esso calcolata e impostata in percentuale con la proporzioni delle resolution
        /// </summary>

        public string ComboPopupHeightFloored { get; set; } = "500px";


        /// <summary>
        /// Identificativo univoco di una condizione specifica dentro la UI, utilizzato per distinguere quali controlli del DOM sono da gestire in base al contesto di riferimento
        /// il contesto viene calcolato attraverso degli helper method, che analizzano le proprieta di questo oggetto.
        /// Inoltre tramite gli tgs di Blazor per l'identificazione esso viene utilizzato per identificare e rinfrescare le condizioni.
        /// </summary>
        public Guid Id { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// Prende in input una collection di <see cref="AttributoFiltroDto"/> che rappresenta gli attributi disponibili per la creazione dei filtri.
        /// </summary>
        [Parameter]
        public IEnumerable<AttributoFiltroDto> AttributiFiltriSelezionabili { get; set; }


        /// <summary>
        /// Prende in input una collection di <see cref="ValoreConditionObj"/> che rappresenta le enums dei valori delle condizioni disponibile per la creazione dei filtri.
        /// </summary>
        [Parameter]
        public ObservableCollection<ValoreConditionObj> ValoreConditionEnums { get; set; }



        /// <summary>
        /// Prende in input un <see cref="AttributoFiltroDto"/> che rappresenta un attributo selezionato per un filtro.
        /// </summary>
        [Parameter]
        public AttributoFiltroDto AttributoFiltroSelezionatoInput { get; set; }


        /// <summary>
        /// Evento asincrono che viene scatenato quando l'attributo selezionato cambia.
        /// </summary>
        [Parameter]
        public EventCallback<AttributoFiltroDto> AttributoFiltroSelezionatoChanged { get; set; }


        /// <summary>
        /// Prende in input un <see cref="ValoreConditionObj"/> che rappresenta un operatore dell'attributo selezionato per un filtro.
        /// </summary>
        [Parameter]
        public ValoreConditionObj CondizioneSelezionataInput { get; set; }

        /// <summary>
        /// Evento asincrono che viene scatenato quando la condizione selezionato cambia.
        /// </summary>
        [Parameter]
        public EventCallback<ValoreConditionObj> CondizioneSelezionataChanged { get; set; }


        /// <summary>
        /// Prende in input la <see cref="string"/> del Valore selezionato dalla lista dei valori dell'attributo di tipo <see cref="AttributoFiltroDto"/> selezionato.
        /// </summary>
        [Parameter]
        public string ValoreAttributoSelezionatoInput { get; set; }

        /// <summary>
        /// Evento asincrono che viene scatenato quando il valore selezionato cambia.
        /// </summary>
        [Parameter]
        public EventCallback<string> ValoreAttributoSelezionatoChanged { get; set; }


        /// <summary>
        /// Cancellazione fisica dell'attributo dal componente
        /// </summary>
        [Parameter]
        public Action<IFilterLogicalComponent> OnRemove { get; set; }


        /// <summary>
        /// L'attributo selezionato corrente all'interno del componente.
        /// </summary>
        private AttributoFiltroDto _attributoFiltroSelezionatoLocal { get; set; } = new AttributoFiltroDto();


        /// <summary>
        /// L'operatore selezionato corrente all'interno del componente.
        /// </summary>
        private ValoreConditionObj _condizioneSelezionataLocal { get; set; } = new ValoreConditionObj();


        /// <summary>
        /// Il valore selezionato corrente all'interno del componente.
        /// </summary>
        private string _valoreAttributoSelezionatoLocal { get; set; } = string.Empty;


        /// <summary>
        /// Reference alla combobox per la selezione dell'attributo.
        /// </summary>
        private SfComboBox<AttributoFiltroDto, AttributoFiltroDto> _sfAttributoComboBox = new SfComboBox<AttributoFiltroDto, AttributoFiltroDto>();


        /// <summary>
        /// Reference alla combobox per la selezione della condizione.
        /// </summary>
        private SfComboBox<ValoreConditionObj, ValoreConditionObj> _sfCondizioneComboBox = new SfComboBox<ValoreConditionObj, ValoreConditionObj>();


        /// <summary>
        /// Reference alla combobox per la selezione del valore.
        /// </summary>
        private SfComboBox<string, AttributoFiltriValoriUnivoci> _sfValoreComboBox = new SfComboBox<string, AttributoFiltriValoriUnivoci>();


        /// <summary>
        /// Ordinamento delle opzioni attribuiti in base alla lista delle opzioni
        /// </summary>
        public SortOrder AttributiSortOrderType => AttributiFiltriSelezionabili == null || AttributiFiltriSelezionabili.Count() == 0 ? SortOrder.None : SortOrder.Ascending;


        /// <summary>
        /// Ordinamento delle opzioni valori in base in base alla lista delle opzioni
        /// </summary>
        public SortOrder ValoriSortOrderType => _attributoFiltroSelezionatoLocal?.ValoriUnivoci != null && _attributoFiltroSelezionatoLocal?.ValoriUnivoci.Count() > 0 ? SortOrder.Ascending : SortOrder.None;


        /// <summary>
        /// La selezione corrente dell'attributo.
        /// Gestita in maniera PerSessione da Syncfusion.
        /// </summary>
        private int? _indexAttributo { get; set; } = null;


        /// <summary>
        /// La selezione corrente dell'operatore.
        /// Gestita in maniera PerSessione da Syncfusion.
        /// </summary>
        private int? _indexCondizione { get; set; } = null;

        /// <summary>
        /// La definizione dell'attributo corrente.
        /// </summary>
        private string _localDefinizionAttributoCodice = "";


        /// <summary>
        /// Gli operatori disponibili per l'attributo corrente.
        /// </summary>
        private ObservableCollection<ValoreConditionObj> _valoreConditionEnumsLocal = new ObservableCollection<ValoreConditionObj>();

        #endregion

        #region Injects

        /// <summary>
        /// Collegamento di servizio per javascript/typescript
        /// </summary>
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null;


        /// <summary>
        /// Implementazione di Log
        /// </summary>
        [Inject] private Log Log { get; set; } = null;


        /// <summary>
        /// Lister dell'evento di resize del browser
        /// </summary>

        [Inject] private IResizeListener _listener { get; set; } = null;

        #endregion

        #region Lifecycle methods

        /// <summary>
        /// Override dell'evento OnAfterRenderAsync
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    // The resize subscription is added only on the first render, so each instance
                    // subscribes once; Dispose removes it. The popup size is read right after,
                    // because JS interop is not available before the first render in Blazor.
                    _listener.OnResized += WindowResized;
                    await SetContainerDim();
                }
                catch (Exception ex)
                {
                    Log.Error("Errore di inizializzazione modulo filtro - condizione. Dettaglio eccezione: " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Override dell'evento OnInitializedAsync
        /// </summary>
        protected override async Task OnInitializedAsync()
        {


            try
            {
                // With an attribute given as input, the operators come from its type code. Without
                // one, the whole list passed by the parent is copied, so later changes to the
                // local collection never alter the parent's ObservableCollection.
                if (AttributoFiltroSelezionatoInput != null && AttributoFiltroSelezionatoInput.DefinizionAttributoCodice != null)
                    _valoreConditionEnumsLocal = new ObservableCollection<ValoreConditionObj>(AttributiConfig.GetConditionsForType(AttributoFiltroSelezionatoInput.DefinizionAttributoCodice ?? "") ?? new List<ValoreConditionObj>());
                else
                    _valoreConditionEnumsLocal = new ObservableCollection<ValoreConditionObj>(ValoreConditionEnums);

                // The attribute is cloned so that selections in this component do not change the
                // parent's instance. A null input becomes an empty attribute, so later reads of
                // _attributoFiltroSelezionatoLocal need no null check.
                _attributoFiltroSelezionatoLocal = (AttributoFiltroSelezionatoInput ?? new AttributoFiltroDto()).Clone();
                _condizioneSelezionataLocal = CondizioneSelezionataInput.Clone();
                _valoreAttributoSelezionatoLocal = ValoreAttributoSelezionatoInput;
                _localDefinizionAttributoCodice = _attributoFiltroSelezionatoLocal.DefinizionAttributoCodice ?? "";
                // The operator index is derived from the type code and the operator value. While
                // it has no value, the value combobox stays disabled.
                _indexCondizione = AttributiConfig.GetEnumPositionForType(_localDefinizionAttributoCodice, _condizioneSelezionataLocal.ValoreCondition);


            }
            catch (Exception ex)
            {
                Log.Error("Errore di inizializzazione modulo filtro - condizione." + "Dettaglio eccezione: " + ex.Message);
            }



        }

        #endregion

        #region Events


        /// <summary>
        /// Evento innescato da un valore selezionato all'interno dell'attributo.
        /// </summary>
        /// <param name="newValue">Il nuovo attributo selezionato, null quando la combobox viene svuotata.</param>
        private async Task OnAttributoFiltroSelezionatoChanged(AttributoFiltroDto newValue)
        {
            try
            {
                _localDefinizionAttributoCodice = newValue?.DefinizionAttributoCodice ?? "";
                _valoreConditionEnumsLocal = new ObservableCollection<ValoreConditionObj>(AttributiConfig.GetConditionsForType(newValue?.DefinizionAttributoCodice ?? "") ?? new List<ValoreConditionObj>());

                // The current operator is re-sent before the new operator list is used, so
                // _indexCondizione is recomputed against the new attribute's type. If the operator
                // does not exist for that type, the position returned by GetEnumPositionForType
                // decides what the operator combobox shows.
                await OnCondizioneSelezionataChanged(_condizioneSelezionataLocal);
                // Passing null clears the selected value, because a value of the previous
                // attribute has no meaning for the new one. The parent receives an empty string,
                // not null.
                await OnValoreAttributoSelezionatoChanged(null);
                // The local attribute is assigned only after the operator and value are reset.
                // Until then, the value combobox data source and footer still read the previous
                // attribute.
                _attributoFiltroSelezionatoLocal = newValue;
                // Focus moves to the operator combobox so the user goes on through the attribute,
                // operator, value order. Its Enabled state depends on _indexAttributo, which is
                // set through the Index binding.
                await _sfCondizioneComboBox.FocusAsync();

                // The parent is notified last, when the local operator and value are already
                // consistent with the new attribute.
                await AttributoFiltroSelezionatoChanged.InvokeAsync(newValue);

            }
            catch (Exception ex)
            {
                Log.Error("Errore di salvataggio attributo selezionato modulo filtro - condizione. " + "Dettaglio eccezione: " + ex.Message);
            }
        }



        /// <summary>
        /// Evento innescato da un valore selezionato all'interno dell'operatore.
        /// </summary>
        /// <param name="value">Il nuovo operatore selezionato.</param>
        private Task OnCondizioneSelezionataChanged(ValoreConditionObj value)
        {
            try
            {
                // The operator is stored locally before its position is computed, so both stay
                // consistent with the current attribute type.
                _condizioneSelezionataLocal = value;

                _indexCondizione = AttributiConfig.GetEnumPositionForType(_localDefinizionAttributoCodice, value.ValoreCondition);

                // This focus call is not awaited, so the parent callback runs without waiting for
                // the focus to finish.
                _sfValoreComboBox.FocusAsync();
                return CondizioneSelezionataChanged.InvokeAsync(value);
            }
            catch (Exception ex)
            {
                Log.Error("Errore di salvataggio condizione selezionato modulo filtro - condizione. " + "Dettaglio eccezione: " + ex.Message);
                throw;
            }

        }



        /// <summary>
        /// Evento innescato da un valore selezionato all'interno del valore.
        /// </summary>
        /// <param name="newValue">Il nuovo valore selezionato.</param>
        private Task OnValoreAttributoSelezionatoChanged(string newValue)
        {
            try
            {
                // The callback fires only when the value really changes. A null input compared to
                // an empty local value counts as a change, and the value is then stored as an
                // empty string.
                if (_valoreAttributoSelezionatoLocal != newValue)
                {
                    _valoreAttributoSelezionatoLocal = newValue ?? string.Empty;

                    return ValoreAttributoSelezionatoChanged.InvokeAsync(_valoreAttributoSelezionatoLocal);
                }

                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                Log.Error("Errore nel salvataggio del valore selezionato: " + ex.Message);
                throw;
            }

        }


        /// <summary>
        /// Evento innescato dalla pressione del bottone remove
        /// </summary>
        private void OnRemoveConditionClick()
        {
            try
            {
                if (OnRemove is not null)
                {
                    // The component passes itself, so the parent can find the condition to remove
                    // by reference or by Id.
                    OnRemove?.Invoke(this);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Errore nel processo di cancellazione di una condizione: " + ex.Message);
                throw;
            }

        }
        #endregion

        #region PublicFunctions
        /// <summary>
        /// Rinfreso forzato del componente
        /// </summary>
        public void RefreshComponent()
        {
            // Lets a parent force a new render after it has changed shared state that this
            // component reads.
            StateHasChanged();
        }

        #endregion

        #region PrivateFunctions

        /// <summary>
        /// Impostazione larghezza e altezza dei popup delle combobox
        /// </summary>
        private async Task SetContainerDim()
        {
            try
            {
                var dimensions = await _jsRuntime.InvokeAsync<BrowserWindowSize>("window.getWindowDimensions");
                // Portrait windows (height greater than width) get 65% of the width and 50% of the
                // height; landscape gets 31.5% of the width and 60% of the height. For a 1920x1080
                // window this gives "604px" wide and "648px" high; for 800x1200 it gives "520px"
                // by "600px".
                var comboPopupWidth = (dimensions.Height > dimensions.Width) ? 0.65 * dimensions.Width : 0.315 * dimensions.Width;
                var comboPopupHeight = (dimensions.Height > dimensions.Width) ? 0.5 * dimensions.Height : 0.6 * dimensions.Height;

                // Math.Floor keeps the string a whole number of pixels, as the popup width and
                // height parameters take a CSS length string.
                ComboPopupWidthFloored = $"{Math.Floor(comboPopupWidth)}px";
                ComboPopupHeightFloored = $"{Math.Floor(comboPopupHeight)}px";
            }
            catch (Exception ex)
            {
                Log.Error("Errore di impostazione dimensioni popup combobox modulo filtro - condizione. " + "Dettaglio eccezione: " + ex.Message);
            }
        }


        /// <summary>
        /// Ricerca di tutti gli AttributoFiltriValoriUnivoci corrispondenti alla codifica riportata all'interno del AttributoFiltroDto passato come parametro.
        /// </summary>
        /// <param name="items">Attributo di tipo <see cref="AttributoFiltroDto"/></param>
        /// <returns>La lista di tutti i valori di tipo <see cref="AttributoFiltriValoriUnivoci"/> </returns>
        private List<AttributoFiltriValoriUnivoci> GetFiltroData(AttributoFiltroDto items)
        {
            var resultList = new List<AttributoFiltriValoriUnivoci>();

            try
            {
                if (items != null && items.ValoriUnivoci != null)
                {
                    // Null entries are skipped, so the data source never holds null items.
                    foreach (var valoreUnivoco in items.ValoriUnivoci.Where(x => x != null))
                    {
                        if (valoreUnivoco != null && valoreUnivoco.Contains('¦'))
                        {
                            // A value such as "A¦ B¦C" becomes the levels "A","B","C". The
                            // ancestors "A¦B" become the group key used by GroupBy, and "C"
                            // becomes the shown label. ValoreAttributo keeps the untrimmed full
                            // string, which is the value bound and sent to the parent.
                            var valori = valoreUnivoco.Split('¦').Select(x => x.Trim()).ToList();
                            var antenatiValore = string.Join('¦', valori.Take(valori.Count - 1));
                            var etichettaValore = valori.Last();

                            resultList.Add(new AttributoFiltriValoriUnivoci
                            {
                                Antenati = antenatiValore,
                                AttributoId = items.AttributoId,
                                Codice = items.Codice,
                                CodiceGruppo = items.CodiceGruppo,
                                ProgettoId = items.ProgettoId,
                                ValoreAttributo = valoreUnivoco,
                                ValoreEtichetta = etichettaValore
                            });
                        }
                        else if (valoreUnivoco != null)
                        {
                            // A value without the separator has an empty ancestor string, so it
                            // falls in one group whose header stays empty.
                            resultList.Add(new AttributoFiltriValoriUnivoci
                            {
                                Antenati = "",
                                AttributoId = items.AttributoId,
                                Codice = items.Codice,
                                CodiceGruppo = items.CodiceGruppo,
                                ProgettoId = items.ProgettoId,
                                ValoreAttributo = valoreUnivoco,
                                ValoreEtichetta = valoreUnivoco
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On error the items built so far are still returned, so the combobox shows a
                // partial list instead of failing to render.
                Log.Error(message: ex.Message);
            }

            // This method runs on every render through the DataSource binding, so the list is
            // rebuilt each time from the current attribute.
            return resultList;
        }





        /// <summary>
        /// Evento innescato all'ogni focus della combobox
        /// </summary>
        private async void OnFocusHandler()
        {
        }


        /// <summary>
        /// Evento innescato all'ogni apertura della combobox
        /// </summary>
        private async void OnOpenHandler(BeforeOpenEventArgs args)
        {
        }


        /// <summary>
        /// Evento di innesco di resize del browser
        /// </summary>
        private async void WindowResized(object _, BrowserWindowSize window)
        {

            // The new size is computed first, then open popups are closed, so they open again with
            // the new dimensions instead of keeping their old position and size.
            await SetContainerDim();
            _sfAttributoComboBox?.HidePopupAsync();
            _sfCondizioneComboBox?.HidePopupAsync();
            _sfValoreComboBox?.HidePopupAsync();

            // StateHasChanged is needed because this handler runs outside Blazor's event pipeline,
            // so the new popup size strings are not rendered otherwise.
            StateHasChanged();
        }


        /// <summary>
        /// Implementazione della gestione del dispose
        /// </summary>
        public void Dispose()
        {
            // Without removing the handler, the listener would keep calling WindowResized on a
            // component already removed from the page.
            _listener.OnResized -= WindowResized;
        }



        #endregion


        #region Methods

        /// <summary>
        /// Restituisce la rappresentazione testuale della condizione corrente.
        /// </summary>
        public string Evaluate()
        {
            // The text is the result of ToString, which this component does not override.
            return this?.ToString() ?? string.Empty;
        }


        /// <summary>
        /// Clone della condizione con lo stesso identificativo.
        /// </summary>
        public IFilterLogicalComponent Clone()
        {
            // The clone keeps only the Id, so it matches the original for identification but
            // carries none of the selections or parameters.
            return new FiltroCondizioneComponent()
            {
                Id = Id
            };
        }
        #endregion
    }
}
