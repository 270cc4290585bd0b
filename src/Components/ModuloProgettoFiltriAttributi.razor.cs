/*
 * Backs a Blazor component where the user builds a nested AND/OR filter over project attributes
 * and hands the result to its parent. On initialization it loads the selectable attributes for
 * ProgettoId from the API and creates an empty AND group as the root of the editor tree. OK
 * validates that tree recursively, converts it into an AttributoFiltroCompositoDto tree, logs a
 * readable string form of it, raises OnInteractWithPaginaComputo with (true, result) and stores
 * clones as a rollback snapshot. Undo raises the callback with (false, null) and restores the
 * output and the root group from that snapshot, so edits made since the last OK are dropped.
 */
using BracketPipe;
using JoinWebUI.Models.Filtri;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using ModelData.Dto;
using ModelData.Model;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Buttons;
using System.Collections.Specialized;
using JoinWebUI.Models;
using JoinWebUI.Services;
using Blazored.SessionStorage;
using Syncfusion.Blazor.Calendars;
using JoinWebUI.Components.Layout;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.DropDowns;
using ModelData.Model.SistemaBase;
using System.Reflection.Emit;
using Syncfusion.Blazor.Spinner;
using System.Reflection.Metadata;
using static System.Net.Mime.MediaTypeNames;

namespace JoinWebUI.Components
{
    public partial class ModuloProgettoFiltriAttributi
    {
        /// <summary>
        /// Used in the API route that loads the attributes and copied onto every node of the output
        /// tree.
        /// </summary>
        [Parameter] public Guid ProgettoId { get; set; }
        /// <summary>
        /// The payload is (false, null) on undo. On OK it is (true, tree), or (true, null) when the
        /// generated filter string is null or empty.
        /// </summary>
        [Parameter] public EventCallback<(bool confirmed, AttributoFiltroCompositoDto? datiFiltri)> OnInteractWithPaginaComputo { get; set; }
        [Parameter]
        public bool RefreshData { get; set; } = false;

        /// <summary>
        /// Derived from whether a root group exists. It stays false when the API call reports
        /// failure.
        /// </summary>
        private bool IsFiltriLoaded = false;
        private AttributoFiltroCompositoDto? _dataToOutput { get; set; }
        /// <summary>
        /// Rollback snapshot of the output. It starts as an empty DTO, so an undo before any OK
        /// sets the output to an empty DTO.
        /// </summary>
        private AttributoFiltroCompositoDto? _filteredDataToOutputMemento = new AttributoFiltroCompositoDto();
        private List<AttributoFiltroDto> _dataFromInput = new List<AttributoFiltroDto>();
        /// <summary>
        /// Live root of the editor tree. Validation, collection and snapshotting all start from
        /// this node.
        /// </summary>
        private FilterLogicalOperation _rootOperationLogica = null;
        private List<AttributoFiltroDto> _filteredDataFromInputMemento= new List<AttributoFiltroDto>();
        /// <summary>
        /// Stays null until the first OK that gets through validation, so an earlier undo falls
        /// back to a fresh AND group.
        /// </summary>
        private FilterLogicalOperation _rootOperationLogicaMemento = null;
        private string logicalOperationOperator { get; set; } = "";
        protected override async Task OnInitializedAsync() //usato per chiamate e inizializzazioni che devono avvenire UNA SOLA VOLTA quando il componente viene inserito e inizializzato nella pagina html
        {
            try
            {
                // If this call throws, the catch only logs it. IsFiltriLoaded then keeps its false
                // default and no root group exists.
                var allAttributi = await _apiClient.JsonGetAsync<List<AttributoFiltroDto>>($"computo/get-computo-attributi-per-filtro/{ProgettoId}");
                if (allAttributi.Success)
                {
                    _dataFromInput = allAttributi.ResponseContentData;
                    // This is null only if building the group throws, and then IsFiltriLoaded
                    // stays false.
                    _rootOperationLogica = CreateInitialFilterStructure(allAttributi.ResponseContentData);
                    IsFiltriLoaded = _rootOperationLogica != null;
                }
                else
                {
                    IsFiltriLoaded = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.Message}");
            }
        }
        protected override async void OnParametersSet()
        {
            base.OnParametersSet();
            try
            {
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.Message}");
            }
            // This runs on every parameter update and shows the editor only once the attribute
            // load has built the root group.
            IsFiltriLoaded = _rootOperationLogica != null;
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)  // permette di eseguire azioni dopo che il componente è stato renderizzato, chiamato dopo OnInitialized
        {
            try
            {
                if (firstRender)
                {

                }
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.Message}");
            }
        }
        /// <summary>
        /// Returns a new, empty AND group to use as the root. The result is the same whatever list
        /// is passed in.
        /// </summary>
        private FilterLogicalOperation CreateInitialFilterStructure(List<AttributoFiltroDto> attributiFiltriOptions)
        {
            try
            {
                var rootOperation = new FilterLogicalOperation(ValoreConditionsGroupOperator.AND);
                return rootOperation;
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.Message}");
                return null;
            }
        }

        private async void DatiFiltriChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.Message}");
            }
        }
        /// <summary>
        /// Undo: notifies the parent first and then restores state. The two steps sit in separate
        /// try blocks, so a failure while notifying does not stop the restore.
        /// </summary>
        private void HandleButtonUndoClick()
        {
            try
            {
                if (OnInteractWithPaginaComputo.HasDelegate)
                {
                    // The task is not awaited, so the restore below runs whether or not the
                    // parent's handler has finished.
                    OnInteractWithPaginaComputo.InvokeAsync((false, null));
                }                            
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.Message}");
            }
            try
            {
                // Restores clones instead of the snapshot objects, so later edits to the live tree
                // leave the snapshot intact and a second undo returns to the same state.
                _dataToOutput = (_filteredDataToOutputMemento ?? new AttributoFiltroCompositoDto()).Clone();
                _rootOperationLogica = (FilterLogicalOperation)(_rootOperationLogicaMemento ?? new FilterLogicalOperation(ValoreConditionsGroupOperator.AND)).Clone();
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.Message}");
            }

        }
        /// <summary>
        /// OK: validate, collect, log, notify the parent, then snapshot. The snapshot step runs
        /// even if collecting or notifying threw.
        /// </summary>
        private async void HandleButtonOkClick()

        {
            // An invalid tree shows the dialog and returns early. The parent is not notified and
            // the rollback snapshot keeps its previous contents.
            if (!ValidateFilterStructure(_rootOperationLogica))
            {
                Log.Information("Errore: la struttura del filtro non è valida. Controlla gli operatori e i parametri.");
                ShowErrorDialog("La struttura del filtro contiene campi mancanti o non validi. Verifica i dati e riprova, altrimenti annulla.");
                return;
            }
            try
            {
                _dataToOutput = CollectFilterData(_rootOperationLogica);
                string filterString = GenerateFilterString(_dataToOutput);
                Log.Information("Filtro generato: " + (String.IsNullOrEmpty(filterString)? "nessun filtro impostato":filterString));
                // converto in come passare il valore di output sulla base del parametro di input binding, in pratica binda il valore manualmente aumentando la flessibilità
                // ad esempio passando entity che sarebbe utilizzabile in modale del dato
                if (OnInteractWithPaginaComputo.HasDelegate)
                {
                    // An empty root group turns into a null payload: CollectFilterData returns
                    // null, GenerateFilterString(null) joins an empty list into "", and
                    // IsNullOrEmpty("") is true.
                    OnInteractWithPaginaComputo.InvokeAsync((true, string.IsNullOrEmpty(filterString) ? null: _dataToOutput));

                }
            }
            catch (Exception ex)
            {

                Log.Error($"Errore di salvataggio dei dati di output per i filtri del computo: {ex.Message}.");
            }
            try
            {
                // Cloned so that undo can restore this confirmed state even after the live objects
                // change.
                _filteredDataToOutputMemento = _dataToOutput != null ? _dataToOutput.Clone() : new AttributoFiltroCompositoDto(); //clone per forza
                // New list that holds the same attribute elements as the input list.
                _filteredDataFromInputMemento = new List<AttributoFiltroDto>(_dataFromInput);
                _rootOperationLogicaMemento = (FilterLogicalOperation)_rootOperationLogica.Clone();

            }
            catch (Exception ex)
            {

                Log.Error($"Errore di salvataggio dei dati di rollback per i filtri del computo: {ex.Message}.");
            }

        }
        /// <summary>
        /// Walks the tree depth first. It fails on a null group or operator, on any leaf missing
        /// its attribute or value, or on any parameter of another type. A group with no parameters
        /// passes, so And(Or()) is valid, although CollectFilterData later returns null for it. An
        /// exception also yields false.
        /// </summary>
        private bool ValidateFilterStructure(FilterLogicalOperation operation)
        {
            try
            {
                if (operation == null || operation.Operator == null)
                {
                    Log.Information("Operatore logico nullo o operazione non valida.");
                    return false;
                }

                foreach (var param in operation.Parameters)
                {
                    if (param is FilterLogicalOperation nestedOperation)
                    {
                        if (!ValidateFilterStructure(nestedOperation))
                        {
                            Log.Information("Struttura di filtro non valida in un'operazione logica annidata.");
                            return false;
                        }
                    }
                    else if (param is FilterParameter<AttributoFiltroDto> filterParam)
                    {
                        if (filterParam.AttributoFiltroSelezionato == null || filterParam.ValoreAttributoSelezionato == null)
                        {
                            Log.Information("Attributo filtro o valore selezionato nullo.");
                            return false;
                        }
                    }
                    else
                    {
                        Log.Information("Componente di filtro non valido.");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {

                Log.Error($"Errore di controllo nella struttura dati di output dei filtri: {ex.Message}.");
                return false;
            }
        }
        /// <summary>
        /// Builds the output tree with the same shape as the editor tree. Every node carries
        /// ProgettoId. hasValidFilter is set by a complete leaf or a collected nested group in this
        /// group, so only a group with no complete condition below it returns null. For example,
        /// And(Or(a, b)) yields the whole tree.
        /// </summary>
        private AttributoFiltroCompositoDto CollectFilterData(FilterLogicalOperation operation)
        {
            // The operator is set outside the try. If an exception occurs mid-loop, the catch only
            // logs it and the partly filled node is returned instead of null.
            AttributoFiltroCompositoDto outputFilterData = new AttributoFiltroCompositoDto
            {
                OperatoreLogico = operation.Operator
            };
            try
            {
                outputFilterData.ProgettoId = ProgettoId;

                bool hasValidFilter = false;

                foreach (var param in operation.Parameters)
                {
                    if (param is FilterLogicalOperation nestedOperation) //operazioni logiche annidate
                    {
                        var nestedData = CollectFilterData(nestedOperation);
                        if (nestedData is not null)
                        {
                            // When Children is null the add is skipped, but hasValidFilter is
                            // still set to true.
                            outputFilterData?.Children?.Add(nestedData);
                            hasValidFilter = true;
                        }
                    }
                    else if (param is FilterParameter<AttributoFiltroDto> filterParam) //parametri di filtraggio atomici
                    {
                        var attributoFiltro = filterParam.AttributoFiltroSelezionato;

                        // The leaf DTO is built before the completeness check and is discarded if
                        // the check below skips it.
                        var outputFilterParameter = new AttributoFiltroCompositoDto
                        {
                            ProgettoId = ProgettoId,
                            AttributoFiltro = attributoFiltro,
                            Condizione = filterParam.Condition,
                            Valore = filterParam.ValoreAttributoSelezionato,
                        };

                        // After ValidateFilterStructure passes, no leaf should reach this skip. It
                        // matters only when this method is called on an unvalidated tree.
                        if (attributoFiltro is null || filterParam.ValoreAttributoSelezionato is null)
                        {
                            continue; // Salta parametri non validi
                        }

                        {
                            outputFilterData?.Children?.Add(outputFilterParameter);
                            hasValidFilter = true;
                        }
                    }
                }

                if (!hasValidFilter)
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"{ex.Message}");
            }

            return outputFilterData;
        }

        /// <summary>
        /// Bound state for the error dialog. ShowErrorDialog sets the text and shows it, and
        /// CloseErrorDialog hides it again.
        /// </summary>
        private bool isErrorDialogVisible = false;
        private string errorMessage = "";


        private void ShowErrorDialog(string message)
        {
            errorMessage = message;
            isErrorDialogVisible = true;
        }

        private void CloseErrorDialog()
        {
            isErrorDialogVisible = false;
        }

        /// <summary>
        /// Renders a DTO tree as text. A node with an attribute is a leaf and becomes "(Codice
        /// Condizione  Valore)" with two spaces around the condition. Any other node recurses into
        /// its children and joins their strings with its operator, for example "((A  c  1) OP (B  c
        /// 2))".
        /// </summary>
        private string GenerateFilterString(AttributoFiltroCompositoDto filterDto)
        {
            try
            {

                // A leaf with an empty code, condition text or value renders as an empty string.
                if (filterDto is not null && filterDto.AttributoFiltro is not null)
                {
                    // Caso base: parametro atomico
                    return (!string.IsNullOrEmpty(filterDto.AttributoFiltro.Codice) &&
                            !string.IsNullOrEmpty(filterDto.Condizione.ToString()) &&
                            !string.IsNullOrEmpty(filterDto.Valore))
                        ? $"({filterDto.AttributoFiltro.Codice}  {filterDto.Condizione}  {filterDto.Valore})"
                        : string.Empty;
                }

                // Caso ricorsivo: gruppo di attributi filtro composti
                var parts = filterDto?.Children?.Select(GenerateFilterString).ToList() ?? new List<string>();
                // Empty child strings are still joined, so each one leaves its separator in the
                // result.
                var filterString = string.Join($" {filterDto?.OperatoreLogico} ", parts);

                // An empty join result, as with a null DTO or a group with no children, yields an
                // empty string instead of "()".
                return !string.IsNullOrEmpty(filterString) ? $"({filterString})" : string.Empty;
            }
            catch (Exception)
            {
                Log.Info("Errore durante la generazione della stringa di filtri: struttura dati in input non conforme agli standard per i filtri.");

                // Returns null on failure instead of empty. The OK handler treats both the same
                // way: it logs that no filter is set and sends a null payload.
                return null;
            }
        }

        /// <summary>
        /// Injected services: logging, session storage, navigation and the API client used for the
        /// attribute load.
        /// </summary>
        [Inject] private Utilities.Log Log { get; set; } = null;
        [Inject] private ISessionStorageService SessionStorage { get; set; } = null;
        [Inject] private NavigationManager _navigation { get; set; } = null;
        [Inject] private JoinWebApiClient _apiClient { get; set; } = null;

    }
}
