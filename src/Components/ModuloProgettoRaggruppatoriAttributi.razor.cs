/*
 * Lets the user build an ordered list of grouping attributes: the left accordion lists the groups
 * from InputComputoData with their SottoGruppo children, and the right one holds the chosen items
 * in _dataToOutput. Each move method rebuilds _dataFromInput and _dataToOutput, and
 * InsertBackToGroups puts a removed item back under its group by SequenceNumber. Ok passes the
 * selection to the parent through OnInteractWithPaginaComputo and snapshots both lists into the
 * memento fields, which OnParametersSetAsync and Annulla later restore. Clicking a name opens a
 * modal dialog whose content OpenDialogClicked prepares by attribute type, converting RTF values
 * to HTML and caching each conversion in browser local storage.
 */
using AutoMapper;
using Blazored.LocalStorage;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ModelData;
using ModelData.Dto;
using ModelData.Model;
using ModelData.Utilities;
using RtfPipe;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.FileManager;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.SplitButtons;
using Syncfusion.Blazor.Spinner;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using JoinWebUI.Extensions;
using JoinWebUI.Models;
using JoinWebUI.Services;
using JoinWebUI.Utilities;


namespace JoinWebUI.Components
{
    /// <summary>
    /// The markup comes from the BuildRenderTree override below, written by hand with
    /// RenderTreeBuilder. Every user action runs through an EventCallback created with this
    /// component as receiver, so ComponentBase re-renders after each handler returns.
    /// </summary>
    public class ModuloProgettoRaggruppatoriAttributi : ComponentBase
    {
        #region parameters

        /// <summary>
        /// Used only in the dialog footer text built in RenderDetailsDialog.
        /// </summary>
        [Parameter]
        public Guid ProgettoId
        {
            get; set;
        }


        /// <summary>
        /// Ok sends (true, the live selection or null when it is empty, true), and Annulla sends
        /// (false, null, false). The call is made only when the parent has bound a delegate.
        /// </summary>
        [Parameter]
        public EventCallback<(bool, IEnumerable<AttributoRaggruppatoreDto>?, bool)> OnInteractWithPaginaComputo
        {
            get; set;
        }


        /// <summary>
        /// While this stays true, every OnParametersSetAsync reloads the left list from
        /// InputComputoData and empties the selection. That includes each re-render of the parent,
        /// so any unconfirmed moves are lost each time.
        /// </summary>
        [Parameter]
        public bool RefreshData { get; set; } = false;


        /// <summary>
        /// Top-level groups whose SottoGruppo lists hold the selectable attributes. It is copied
        /// into _dataFromInput rather than edited directly. An empty or null value makes
        /// BuildRenderTree show the no-data message instead of the accordions.
        /// </summary>
        [Parameter]
        public IEnumerable<AttributoRaggruppatoreDto> InputComputoData
        {
            get; set;
        }

        #endregion

        #region variables

        // Binding variables
        public int[] AccordionLeftExpandedIndexes
        {
            get; set;
        } = new int[1];

        /// <summary>
        /// Passed to the right accordion as its expanded indices. Nothing writes back to it,
        /// because only the left accordion has an ExpandedIndicesChanged handler.
        /// </summary>
        public int[] AccordionRightExpandedIndexes
        {
            get; set;
        } = new int[1];

        public AttributoRaggruppatoreDto ActiveItem
        {
            get; set;
        }

        /// <summary>
        /// Lets the dialog be resized from every edge and corner.
        /// </summary>
        public ResizeDirection[] DialogResizeDirections
        {
            get; set;
        } = { ResizeDirection.All };

        /// <summary>
        /// Bound both ways to the SfDialog. OpenDialogClicked sets it to true, and it goes back to
        /// false on an overlay click, a caught error, or when the dialog reports VisibleChanged
        /// after its close icon or Escape is used.
        /// </summary>
        public bool IsDialogVisible
        {
            get; set;
        } = false;

        /// <summary>
        /// Replaced by the label of the clicked attribute. Its hash code is also the SfDialog key,
        /// so a new label makes Blazor recreate the dialog.
        /// </summary>
        public string DialogHeader
        {
            get; set;
        } = "Dettagli attributo:";


        public DialogEffect AnimationEffect
        {
            get; set;
        } = DialogEffect.FadeZoom;

        /// <summary>
        /// Decides which branch RenderDialogContent takes and is shown in the dialog footer.
        /// OpenDialogClicked falls back to Testo when the attribute has no code.
        /// </summary>
        public string ContentType
        {
            get; set;
        } = BuiltInCodes.DefinizioneAttributo.Testo;


        // Grouper treeview variables
        private bool _isGroupersLoaded = false;
        /// <summary>
        /// Left side: groups with the children that are still available. Move methods replace this
        /// collection with a new one rather than editing it in place, and the group objects inside
        /// it are mutated.
        /// </summary>
        private ObservableCollection<AttributoRaggruppatoreDto> _dataFromInput = new ObservableCollection<AttributoRaggruppatoreDto>();
        /// <summary>
        /// Right side: the chosen attributes in aggregation order. This exact collection instance
        /// is what Ok passes to the parent.
        /// </summary>
        private ObservableCollection<AttributoRaggruppatoreDto> _dataToOutput = new ObservableCollection<AttributoRaggruppatoreDto>();
        /// <summary>
        /// The memento fields are written only by HandleButtonOkClick. OnParametersSetAsync and
        /// HandleButtonUndoClick read them to return to the last confirmed state.
        /// </summary>
        private ObservableCollection<AttributoRaggruppatoreDto> _filteredDataFromInputMemento = new ObservableCollection<AttributoRaggruppatoreDto>();
        private ObservableCollection<AttributoRaggruppatoreDto> _filteredDataToOutputMemento = new ObservableCollection<AttributoRaggruppatoreDto>();
        private List<string> _expandedNodes = new List<string>();
        /// <summary>
        /// Filled by the component reference captures in the two accordion render methods, after
        /// the first render.
        /// </summary>
        private SfAccordion? _accordionLeft;
        private SfAccordion? _accordionRight;
        /// <summary>
        /// Preview text for the dialog, built by OpenDialogClicked and handed to RTF sanitising or
        /// to DataToMarkupComponent.
        /// </summary>
        private string _contentDialog = string.Empty;
        /// <summary>
        /// Delimiter placed after each ", " when OpenDialogClicked joins preview values.
        /// GetHtmlData also splits an RTF value on it, so a value made of several RTF pieces gives
        /// one HTML block per piece.
        /// </summary>
        private string _sSeparator = "~!@#$%^&*()_+";
        #endregion

        #region inject class

        [Inject] private Log Log { get; set; } = null!;
        [Inject] private ISessionStorageService SessionStorage { get; set; } = null!;
        /// <summary>
        /// Browser storage used as a cache of RTF-to-HTML conversions, keyed by
        /// DataStorageHelper.GenerateKey of the RTF text.
        /// </summary>
        [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
        [Inject] private NavigationManager _navigation { get; set; } = null!;
        [Inject] private JoinWebApiClient _apiClient { get; set; } = null!;

        #endregion

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Associa a FilteredTreeData un gestore di eventi, in modo tale da gestire le azioni dell'utente sul albero
                _dataToOutput.CollectionChanged += FilteredTreeDataChanged;

                // Both arrays already have length 1 from their initialisers. Writing 0 expands the
                // first item of each accordion on first render. The handler attached above belongs
                // only to the collection that exists at this point, so collections assigned to
                // _dataToOutput later carry no handler.
                AccordionLeftExpandedIndexes[0] = 0;
                AccordionRightExpandedIndexes[0] = 0;

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Runs on every parameter update, not just the first. There are three cases: a forced
        /// refresh from the input, a restore from the Ok snapshots when either one holds items, or
        /// otherwise a fresh load from the input. Afterwards _isGroupersLoaded is set from
        /// InputComputoData alone, whatever the lists now contain.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            base.OnParametersSet();
            try
            {

                // Se l'inputdata è cambiato
                if (RefreshData == true)
                {
                    // Forced refresh: the left list is rebuilt from the input and the selection is
                    // emptied in place. Only the left snapshot is cleared here, so the selection
                    // snapshot from the last Ok stays.
                    _dataFromInput = InputComputoData?.ObservableCopyTo() ?? new ObservableCollection<AttributoRaggruppatoreDto>();

                    _dataToOutput.Clear();

                    _filteredDataFromInputMemento?.Clear();
                    
                }
                else if (_filteredDataToOutputMemento.Any() || _filteredDataFromInputMemento.Any())
                {
                    // Each list is restored only when its own snapshot has items. Otherwise it
                    // keeps its current value. For example, after Ok with an empty selection, only
                    // the left list comes back.
                    _dataFromInput = _filteredDataFromInputMemento.Any() ? _filteredDataFromInputMemento.ObservableCopyTo() : _dataFromInput;
                    _dataToOutput = _filteredDataToOutputMemento.Any() ? _filteredDataToOutputMemento.ObservableCopyTo() : _dataToOutput;
                }
                
                else if (!_filteredDataFromInputMemento.Any() || !_filteredDataToOutputMemento.Any())
                {
                    // Reached only when neither snapshot holds items, so in practice this branch
                    // always runs in that case and loads the component as if it were new.
                    _dataFromInput = InputComputoData?.ObservableCopyTo() ?? new ObservableCollection<AttributoRaggruppatoreDto>();
                    _dataToOutput.Clear();
                    _filteredDataToOutputMemento?.Clear();
                    _filteredDataFromInputMemento?.Clear();
                }

                // Parameters Set
                if (InputComputoData != null && InputComputoData.Count() > 0) _isGroupersLoaded = true;
                else _isGroupersLoaded = false;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// A click on the modal overlay hides the dialog. The click is wired through DialogEvents
        /// in RenderDetailsDialog.
        /// </summary>
        private void OverlayClick(OverlayModalClickEventArgs args)
        {
            IsDialogVisible = false;
        }

        private async void FilteredTreeDataChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// This is an event entry point. The click awaits it, so the dialog is rendered once the
        /// conversion has ended. All failures are caught and logged here and hide the dialog.
        /// </summary>
        public async Task DialogHandleClick(AttributoRaggruppatoreDto attributo)
        {
            try
            {
                // The attribute's DefinizionAttributoCodice is matched against Item1 of
                // AttributiConfig.ShowSettings, and Item2 must also be true. The dialog is built
                // only when FirstOrDefault returns an entry, so attributes of other types do
                // nothing when clicked.
                var tupleCorrispondente = AttributiConfig.ShowSettings.FirstOrDefault(t => t.Item1 == attributo.DefinizionAttributoCodice && t.Item2);
                if(tupleCorrispondente != null)
                {
                    await OpenDialogClicked(attributo);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                IsDialogVisible = false;
            }
        }

        /// <summary>
        /// Builds _contentDialog from ValoriUnivociOrdered according to the attribute type, then
        /// sets the header and shows the dialog. A null attribute or a null value list yields the
        /// no-sample message rather than an exception.
        /// </summary>
        private async Task OpenDialogClicked(AttributoRaggruppatoreDto attributo)
        {
            try
            {
                // Imposto il tipo di dato in uso
                ContentType = attributo?.DefinizionAttributoCodice == null ? BuiltInCodes.DefinizioneAttributo.Testo : attributo.DefinizionAttributoCodice;

                // Each case uses a when guard because the BuiltInCodes values are not compile-time
                // constants that a plain case label can use.
                switch (ContentType)
                {
                    // In caso di Testo RTF la visualizzazione è uguale a quella in caso di Testo. Il formattamento invece è differente
                    // Dal momento che i dati provenienti dai dati vengono visualizzati tutti come html, converto il testo in RTF in testo normale ma con i simboli che indicano la formattazione (oltre una conversione in html)
                    case var codice when codice == BuiltInCodes.DefinizioneAttributo.TestoRTF:
                        // Only the first stored value is previewed for RTF attributes. GetHtmlData
                        // splits that value on _sSeparator and converts each piece separately, so
                        // the dialog shows one HTML block per piece. The conversion runs through
                        // Task.Run, and the dialog opens after it.
                        _contentDialog = await Task.Run(()=> GetHtmlData((attributo?.ValoriUnivociOrdered ?? new List<string>()).FirstOrDefault()));
                        break;

                    // In caso di numero separato da virgole
                    case var codice when codice == BuiltInCodes.DefinizioneAttributo.Reale || codice == BuiltInCodes.DefinizioneAttributo.Contabilita:
                        // Takes at most five values and adds a trailing ", " plus the separator
                        // and "...". For example, values "1.5" and "2" give "1.5, " + separator +
                        // "2, " + separator + "...". Exactly five values still get the trailing
                        // marker.
                        _contentDialog = String.Join(", " + _sSeparator, (attributo?.ValoriUnivociOrdered ?? new List<string>()).Take(5)) + ", " + _sSeparator + "...";
                        // With no values, Join returns an empty string and only the trailing
                        // marker is left. Comparing against that marker detects the empty case and
                        // puts a fixed message in its place.
                        _contentDialog = _contentDialog.Equals(", " + _sSeparator + "...") ? "Nessun elemento disponibile da presentare come esempio." : _contentDialog;
                        break;
                    default:
                        // Plain text values that contain the '¦' character take a longer path
                        // below. Every other default type, and text without that character, falls
                        // through to the five-value preview.
                        if (ContentType == BuiltInCodes.DefinizioneAttributo.Testo && attributo != null && attributo.ValoriUnivociOrdered != null)
                        {
                            if (attributo.ValoriUnivociOrdered.Any(x => x.Contains('¦')))
                            {
                                // Up to 50 values are shown, with no trailing "..." marker. The
                                // break leaves the switch, so the fallback assignment below is
                                // skipped.
                                _contentDialog = String.Join(", " + _sSeparator, (attributo?.ValoriUnivociOrdered ?? new List<string>()).Take(50));
                                break;
                            }
                        }
                        // Same five-value preview and empty-case message as the Reale and
                        // Contabilita branch above.
                        _contentDialog = String.Join(", " + _sSeparator, (attributo?.ValoriUnivociOrdered ?? new List<string>()).Take(5)) + ", " + _sSeparator + "...";
                        _contentDialog = _contentDialog.Equals(", " + _sSeparator + "...") ? "Nessun elemento disponibile da presentare come esempio." : _contentDialog;
                        break;
                }
                // Impostazione del testo principale del dialog e del relativo titolo 
                DialogHeader = attributo?.ValoreEtichetta;
                // Made visible only after _contentDialog and DialogHeader are set. Because
                // DialogHandleClick awaits this method, the re-render after the click already
                // shows the new content.
                IsDialogVisible = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                IsDialogVisible = false;
            }
        }

        /// <summary>
        /// Splits the value on _sSeparator and converts each piece to HTML, joining the results
        /// with " \ ". A null value skips the loop and returns an empty string. An exception is
        /// logged, and whatever was built before it is returned.
        /// </summary>
        private async Task<string> GetHtmlData(string sValore)
        {
            string sContentData = string.Empty;
            try
            {   
                foreach (var element in sValore != null ? sValore.Split(_sSeparator) : new string[] { }){

                    // One storage key per piece, so a piece that appears in several values is
                    // converted only once per browser.
                    var sKey = DataStorageHelper.GenerateKey(element ?? "");

                    if (await LocalStorage.ContainKeyAsync(sKey))
                    {
                        // Cache hit: the stored HtmlData is used and no conversion runs. A stored
                        // entry that reads back as null becomes an empty DataPersistence and adds
                        // nothing but the separator.
                        var dataPersistence = await LocalStorage.GetItemAsync<DataPersistence>(sKey) ?? new DataPersistence();
                        // First piece: the text is used as is. Later pieces: " \ " and then the
                        // HTML are appended. The += inside the conditional gives the same result
                        // as a plain concatenation.
                        sContentData = (sContentData == string.Empty) ? dataPersistence.HtmlData ?? "" : sContentData += " \\ " + dataPersistence.HtmlData;
                        continue;
                    }
                    else
                    {
                        // Cache miss: the piece is converted, and ConvertRtfToHtml stores the
                        // result for the next time.
                        sContentData = sContentData != string.Empty ? sContentData + " \\ " + await ConvertRtfToHtml(element ?? "", sKey)  : await ConvertRtfToHtml(element ?? "", sKey)  ?? "";
                    }      
                }
            }
            catch(Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
            }

            return sContentData;
        }

        /// <summary>
        /// Converte il testo rtf in html e rimuove le informazioni di formattazione della pagina come header e footer. Se la conversione è ok salva il risultato in local storage.
        /// </summary>
        /// <param name="rtfContent"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private async Task<string> ConvertRtfToHtml(string rtfContent, string key)
        {
            // Returns an empty string when conversion fails or gives nothing. The caller then adds
            // an empty block.
            string sHtml = string.Empty;
            try
            {
                // Registers the code-page encodings that .NET does not include by default. RTF
                // text can declare legacy Windows code pages, and the conversion would fail
                // without them.
                Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

                // The RTF is converted twice: once to an HTML string here, and once through a
                // PlainTextWriter below to get the same content as plain text for the stored
                // record.
                sHtml = Rtf.ToHtml(rtfContent);

                string plainText = string.Empty;
                using (StringWriter stringWriter = new StringWriter())
                {
                    using (BracketPipe.PlainTextWriter writer = new BracketPipe.PlainTextWriter(stringWriter))
                    {
                        Rtf.ToHtml(rtfContent, writer);
                        writer.Flush();

                        plainText = stringWriter.ToString();
                    }
                }

                // Cache record keeping the key, the HTML, the plain text and the source RTF
                // together.
                var dataPersistence = new DataPersistence();
                dataPersistence.HashCode = key;
                dataPersistence.HtmlData = sHtml == String.Empty ? "" : sHtml;
                dataPersistence.TextData = plainText == String.Empty ? "" : plainText;
                dataPersistence.RtfData = rtfContent;

                // Only a non-empty HTML result under a non-empty key is stored. An empty
                // conversion is never cached, so it is tried again on every open.
                if (!string.IsNullOrEmpty(sHtml) && !string.IsNullOrEmpty(key))
                {
                    await LocalStorage.SetItemAsync(key, dataPersistence);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }

            return string.IsNullOrEmpty(sHtml) ? string.Empty : sHtml;
        }

        #region Move Data from treeview left and right accordions

        /// <summary>
        /// Moves every child of every group to the selection in one step, leaving the groups on the
        /// left with empty child lists. It does not check IsAllowMasterGrouping, so children the
        /// left list hides are selected as well.
        /// </summary>
        public void MoveAllFromFirstToSecond()
        {
            try
            {

                // These additions are overwritten when _dataToOutput is replaced further down. The
                // only lasting effect is on the old collection instance.
                InputComputoData?.ToList().ForEach(e => _dataToOutput.Add(e));

                _dataFromInput.Clear();
                // The left list is rebuilt from a copy of InputComputoData, its groups left with no
                // children, since every child moves to the selection below.
                _dataFromInput = new ObservableCollection<AttributoRaggruppatoreDto>((InputComputoData?.ObservableCopyTo() ?? new ObservableCollection<AttributoRaggruppatoreDto>())
                    .Select(group => { group.SottoGruppo = group.SottoGruppo == null ? null : new List<AttributoRaggruppatoreDto>(); return group; }));

                // The final selection is the children of each InputComputoData group that has a
                // non-empty SottoGruppo, group by group in input order. For example, groups A(a1,
                // a2), B(no list) and C(c1) give a1, a2, c1.
                _dataToOutput = new ObservableCollection<AttributoRaggruppatoreDto>(
                    (InputComputoData ?? new List<AttributoRaggruppatoreDto>()).Where(item => item?.SottoGruppo != null && item.SottoGruppo.Count > 0)
                                         .SelectMany(item => item?.SottoGruppo ?? new List<AttributoRaggruppatoreDto>()).ToList());

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Sposta il singolo raggruppatore dalla prima accordion alla seconda 
        /// </summary>
        /// <param name="attributo"></param>
        public void MoveSelectedFromFirstToSecond(AttributoRaggruppatoreDto attributo)
        {
            // A null argument is ignored. The item is appended at the end of the selection, so the
            // click order is the aggregation order until the user changes it with the arrows.
            if (attributo != null)
            {
                _dataToOutput.Add(attributo);

                // Rimozione dalla lista del selezionato per elementi di tipo nodo
                _dataFromInput = new ObservableCollection<AttributoRaggruppatoreDto>(_dataFromInput?.Select(group =>
                {
                    // Every child with the same Codice is removed from every group, and any
                    // top-level group with that Codice is dropped too. The group objects are
                    // changed in place, and a null SottoGruppo stays null.
                    group.SottoGruppo = group.SottoGruppo?.Where(e => e.Codice != attributo.Codice).ToList();
                    return group;
                }).Where(e => e.Codice != attributo.Codice).ToList() ?? new List<AttributoRaggruppatoreDto>()); ;
                // Once the item is gone from the left list its button is no longer rendered, so it
                // cannot be added to the selection a second time.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Sposta il singolo raggruppatore dalla seconda accordion alla prima 
        /// </summary>
        /// <param name="attributo"></param>
        public void MoveSelectedFromSecondToFirst(AttributoRaggruppatoreDto attributo)
        {
            // The item is put back on the left first. Then the first selection entry with the same
            // Codice is removed.
            if (attributo != null)
            {
                // Aggiunta elemento alla lista del nodo padre di appartenenza al componente di sinistra
                InsertBackToGroups(attributo);
                StateHasChanged();

                // Rimozione dalla lista del selezionato nel componente di destra
                var index = _dataToOutput.ObservableFindIndex(e => e.Codice == attributo.Codice);
                // ObservableFindIndex is matched by Codice rather than by reference, so a copy of
                // the item also removes the entry.
                _dataToOutput.RemoveAt(index);
            }

            StateHasChanged();
        }

        /// <summary>
        /// Sposta tutti i raggruppatori dalla seconda accordion alla prima
        /// </summary>
        public void MoveAllFromSecondToFirst()
        {
            // Aggiunta tutti gli elementi del secondo componente al primo
            _dataToOutput.ObservableForEach(e =>
            {
                _dataFromInput?.Add(e);
            });

            // The left list ends up as a copy of InputComputoData, whatever was added in the loop,
            // and the selection is cleared.
            _dataFromInput = InputComputoData?.ObservableCopyTo() ?? new ObservableCollection<AttributoRaggruppatoreDto>();
            _dataToOutput.Clear();

        }

        private void RemoveAllItem()
        {
            try
            {

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Rimuove il raggruppatore in modo dell'albero sinistra
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <param name="e">evento mouse non serve a nulla</param>
        private void RemoveSelectedItem(AttributoRaggruppatoreDto selectedItem, MouseEventArgs e)
        {
            try
            {
                // Handles the remove icon in the selection. A null item does nothing, and any
                // exception is logged.
                if (selectedItem != null)
                {
                    // Rebuilds the selection without any entry whose Codice matches, dropping null
                    // entries at the same time, and then returns the item to the left list.
                    _dataToOutput = new ObservableCollection<AttributoRaggruppatoreDto>(_dataToOutput?.Where(node => node != null && node?.Codice != selectedItem?.Codice).ToList() ?? Enumerable.Empty<AttributoRaggruppatoreDto>());
                    InsertBackToGroups(selectedItem);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Funzione che inserisce il nodo rimosso dagli elementi raggruppatori nella posizione di Sequence Number in cui era originariamente
        /// </summary>
        /// <param name="selectedItem"></param>
        private void InsertBackToGroups(AttributoRaggruppatoreDto selectedItem)
        {
            try
            {
                // Puts the item back under its group on the left. Groups whose SottoGruppo is null
                // never receive items.
                if (selectedItem == null) return;

                // A group takes the item in one of two ways. In the first, the group already holds
                // a sibling with the same CodiceGruppo. In the second, the group's own
                // CodiceGruppo plus "_gruppo" equals the item's CodiceGruppo. In both, the list
                // must not already contain the item.
                _dataFromInput = new ObservableCollection<AttributoRaggruppatoreDto>(_dataFromInput?.Select(group =>
                {
                    // Verifica se il SottoGruppo non esiste già nel gruppo
                    if (group.SottoGruppo != null && group.SottoGruppo.Any(e => e.CodiceGruppo == selectedItem.CodiceGruppo) && !group.SottoGruppo.Contains(selectedItem))
                    {


                        // Inserisce il SottoGruppo nella posizione specificata
                        if (group.SottoGruppo.Count >= selectedItem.SequenceNumber)
                        {
                            // For example, a list of 3 with SequenceNumber 2 inserts at index 2,
                            // and SequenceNumber 5 appends. With a null SequenceNumber the lifted
                            // >= comparison is false, so the item is appended and
                            // GetValueOrDefault is never reached with null.
                            group.SottoGruppo.Insert(selectedItem.SequenceNumber.GetValueOrDefault(), selectedItem);
                        }
                        else
                        {
                            // Se la posizione supera il numero di elementi, aggiunge alla fine
                            group.SottoGruppo.Add(selectedItem);
                        }
                    }
                    else if (group.CodiceGruppo != null && group.CodiceGruppo + "_gruppo" == selectedItem.CodiceGruppo && group.SottoGruppo != null && !group.SottoGruppo.Contains(selectedItem))
                    {
                        // The group's list is replaced by a new one holding only this item. For
                        // example, group "X" takes an item whose CodiceGruppo is "X_gruppo" even
                        // when no sibling is there to match.
                        group.SottoGruppo = new List<AttributoRaggruppatoreDto>();
                        group.SottoGruppo.Add(selectedItem);
                    }

                    return group;
                }).ToList() ?? new List<AttributoRaggruppatoreDto>());

                // Aggiorna i sottogruppi ordinati
                _dataFromInput?.ToList().ForEach(item =>
                {
                    // Every child list is re-sorted by SequenceNumber. OrderBy is stable and puts
                    // null numbers first, so the insert position above only decides the order
                    // among items with the same number.
                    item.SottoGruppo = item.SottoGruppo?.OrderBy(sg => sg.SequenceNumber).ToList();
                });

                // Re-renders the left accordion with the new child lists and updated badge counts.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        private void MoveUpSelectedItem(AttributoRaggruppatoreDto selectedItem, MouseEventArgs e)
        {
            try
            {
                if (selectedItem != null && _dataToOutput != null)
                {
                    // IndexOf uses the collection's equality. An item that is not found gives -1
                    // and is left alone.
                    var index = _dataToOutput.IndexOf(selectedItem);
                    // Swaps the item with the one before it. For example, [a, b, c] with b moved
                    // up becomes [b, a, c]. The first item stays where it is.
                    if (index > 0)
                    {
                        var temp = _dataToOutput[index - 1];
                        _dataToOutput[index - 1] = _dataToOutput[index];
                        _dataToOutput[index] = temp;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        private void MoveDownSelectedItem(AttributoRaggruppatoreDto selectedItem, MouseEventArgs e)
        {
            try
            {
                if (selectedItem != null && _dataToOutput != null)
                {
                    var index = _dataToOutput.IndexOf(selectedItem);
                    // Swaps the item with the one after it. The last item, or one that is not
                    // found, stays where it is.
                    if (index >= 0 && index < _dataToOutput.Count - 1)
                    {
                        var temp = _dataToOutput[index + 1];
                        _dataToOutput[index + 1] = _dataToOutput[index];
                        _dataToOutput[index] = temp;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        // Con il click del pulsante Undo, gli elementi rimangono come prima
        private void HandleButtonUndoClick()
        {
            try
            {
                // Cancel restores the selection from the last Ok snapshot, which is empty if Ok
                // was never clicked. The left list is restored from the snapshot, or from the
                // input when none exists.
                _dataToOutput = _filteredDataToOutputMemento.ObservableCopyTo();
                _dataFromInput = _filteredDataFromInputMemento.Any() ? _filteredDataFromInputMemento.ObservableCopyTo() : InputComputoData?.ObservableCopyTo() ?? new ObservableCollection<AttributoRaggruppatoreDto>();

                // Tells the parent that the dialog was cancelled. The call is not awaited, so the
                // parent's handler runs after the restore above.
                if (OnInteractWithPaginaComputo.HasDelegate)
                {
                    OnInteractWithPaginaComputo.InvokeAsync((false, null, false));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        // Aggiorna la griglia presente in homepage in base alla selezione di aggregazione fatta con il treeview
        private void HandleButtonOkClick()
        {
            try
            {
                if (OnInteractWithPaginaComputo.HasDelegate)
                {
                    // Passes the live _dataToOutput collection, not a copy, or null when nothing
                    // is selected.
                    OnInteractWithPaginaComputo.InvokeAsync((true, _dataToOutput.Any() ? _dataToOutput : null, true));
                }

                // Impostazione dei dati di aggreagazione e ordinamento in modo da poterlo correttemnte  presentare se all'utente di riaprire la pagina di treeview
                _filteredDataToOutputMemento = _dataToOutput.ObservableSaveSnapshot();
                // Snapshots are taken after the callback is started. OnParametersSetAsync and
                // Annulla restore from them until the next Ok or a forced refresh.
                _filteredDataFromInputMemento = _dataFromInput.ObservableSaveSnapshot();

                Log.Information("Attivazione filtro gruppi e salvataggio nodi selezionati.");


            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        #endregion

        #region Accordion Events

        /// <summary>
        /// Keeps the left accordion's expanded items across re-renders. A null array from the
        /// accordion is ignored.
        /// </summary>
        private void OnAccordionExpandedCollapsed(int[] array)
        {
            if (array != null)
            {
                AccordionLeftExpandedIndexes = array;
            }
        }
        #endregion

        #region Render

        /// <summary>
        /// Sequence numbers are kept apart by block: 0 to 14 for the splitter, 100 and up for the
        /// dialog, 200 and up for the empty message, 300 and up for the buttons, and 400 for the
        /// styles. This way Blazor's diff never matches frames from different blocks.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "allgroupercontainer");
            if (_isGroupersLoaded)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "maingroupercontainer");
                builder.OpenComponent<Syncfusion.Blazor.Layouts.SfSplitter>(4);
                builder.AddAttribute(5, "Height", "100%");
                builder.AddAttribute(6, "Width", "100%");
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(splitterBuilder =>
                {
                    splitterBuilder.OpenComponent<Syncfusion.Blazor.Layouts.SplitterPanes>(0);
                    splitterBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(panesBuilder =>
                    {
                        // Sequences 0 and 10 leave room for the five numbers, sequence to sequence
                        // + 4, that RenderSplitterPane uses for each pane. The panes therefore use
                        // 0 to 4 and 10 to 14.
                        RenderSplitterPane(panesBuilder, 0, RenderLeftAccordion);
                        RenderSplitterPane(panesBuilder, 10, RenderRightAccordion);
                    }));
                    splitterBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                // The details dialog exists only while groupers are loaded, so DialogHandleClick
                // has nothing to show without data.
                RenderDetailsDialog(builder);
            }
            else
            {
                // Nessun raggruppatore disponibile
                builder.OpenElement(200, "div");
                // Shown when InputComputoData is null or empty. The spinner's visibility is bound
                // to the same flag and written back through VisibleChanged.
                builder.AddAttribute(201, "style", "text-align: center; margin-top: 20px;");
                builder.OpenComponent<SfSpinner>(202);
                builder.AddAttribute(203, "Type", SpinnerType.Fabric);
                builder.AddAttribute(204, "Visible", _isGroupersLoaded);
                builder.AddAttribute(205, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { _isGroupersLoaded = value; }));
                builder.CloseComponent();
                builder.AddMarkupContent(206, "<p style=\"margin-top: 20px;\">Nessun dato da visualizzare come raggruppatori di questo progetto.</p>");
                builder.CloseElement();
            }
            builder.CloseElement();

            // The Ok and Annulla bar is rendered whether or not data is loaded.
            RenderButtons(builder);

            // The style block is emitted as raw markup on every render, after the buttons.
            builder.AddMarkupContent(400, StyleMarkup);
        }

        /// <summary>
        /// Each pane starts at half the width and can be dragged between 20% and 80%.
        /// </summary>
        private static void RenderSplitterPane(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenComponent<Syncfusion.Blazor.Layouts.SplitterPane>(sequence);
            builder.AddAttribute(sequence + 1, "Min", "20%");
            builder.AddAttribute(sequence + 2, "Max", "80%");
            builder.AddAttribute(sequence + 3, "Size", "50%");
            builder.AddAttribute(sequence + 4, "ContentTemplate", content);
            builder.CloseComponent();
        }

        // Accordion sinistra: gruppi con i relativi raggruppatori disponibili
        private void RenderLeftAccordion(RenderTreeBuilder builder)
        {
            // One AccordionItem per group in _dataFromInput, with several items allowed open at
            // once and persistence turned on.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "accordion-left");
            builder.OpenComponent<SfAccordion>(2);
            builder.AddAttribute(3, "ID", "accordion");
            builder.AddAttribute(4, "Height", "100%");
            builder.AddAttribute(5, "Width", "100%");
            builder.AddAttribute(6, "class", "e-grouper-accordion");
            builder.AddAttribute(7, "ExpandedIndices", AccordionLeftExpandedIndexes);
            builder.AddAttribute(8, "ExpandMode", Syncfusion.Blazor.Navigations.ExpandMode.Multiple);
            builder.AddAttribute(9, "EnablePersistence", true);
            // Only this accordion reports expansion changes, which go back into
            // AccordionLeftExpandedIndexes.
            builder.AddAttribute(10, "ExpandedIndicesChanged", EventCallback.Factory.Create<int[]>(this, OnAccordionExpandedCollapsed));
            builder.AddAttribute(11, "LoadOnDemand", false);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                itemsBuilder.OpenComponent<AccordionItems>(0);
                itemsBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(groupBuilder =>
                {
                    // Each loop pass reuses the same sequence numbers, as Blazor expects for
                    // frames written inside a loop.
                    foreach (var group in _dataFromInput)
                    {
                        groupBuilder.OpenComponent<AccordionItem>(0);
                        groupBuilder.AddAttribute(1, "HeaderTemplate", (RenderFragment)(headerBuilder => RenderGroupHeader(headerBuilder, group)));
                        groupBuilder.AddAttribute(2, "ContentTemplate", (RenderFragment)(contentBuilder => RenderGroupContent(contentBuilder, group)));
                        groupBuilder.CloseComponent();
                    }
                }));
                itemsBuilder.CloseComponent();
            }));
            // Stores the SfAccordion instance in _accordionLeft after it is rendered.
            builder.AddComponentReferenceCapture(13, value => _accordionLeft = (SfAccordion)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Group header with its label and, when SottoGruppo is not null, a badge with the number
        /// of children.
        /// </summary>
        private static void RenderGroupHeader(RenderTreeBuilder builder, AttributoRaggruppatoreDto group)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "nodeFatherText");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "headername");
            builder.AddContent(4, group.ValoreEtichetta);
            builder.CloseElement();
            if (group.SottoGruppo != null)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "nodebadge");
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "treeCount e-badge e-badge-primary");
                // The badge counts every child, including any that RenderGroupContent hides
                // because IsAllowMasterGrouping is false.
                builder.AddContent(9, group.SottoGruppo.Count);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void RenderGroupContent(RenderTreeBuilder builder, AttributoRaggruppatoreDto group)
        {
            foreach (var attributo in group.SottoGruppo ?? new List<AttributoRaggruppatoreDto>())
            {
                // Only children with IsAllowMasterGrouping set get a row, so only they can be
                // moved to the selection.
                if (attributo.IsAllowMasterGrouping)
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "e-custom-button-accordion nodeChildText accordionnode");
                    builder.OpenElement(2, "span");
                    builder.AddAttribute(3, "class", "node-name");
                    // Clicking the name opens the details dialog if this attribute's type is
                    // enabled in ShowSettings.
                    builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DialogHandleClick(attributo)));
                    builder.AddContent(5, attributo.ValoreEtichetta);
                    builder.CloseElement();
                    builder.OpenElement(6, "button");
                    // The button id is built from AttributoId, so each child row's button has its
                    // own id.
                    builder.AddAttribute(7, "id", "btn-action-" + attributo.AttributoId.ToString());
                    builder.AddAttribute(8, "title", "Title");
                    builder.AddAttribute(9, "class", "e-btn icon-sposta-destra");
                    // Moves this child to the end of the selection.
                    builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveSelectedFromFirstToSecond(attributo)));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }

        // Accordion destra: raggruppatori selezionati nell'ordine di aggregazione
        private void RenderRightAccordion(RenderTreeBuilder builder)
        {
            // A single accordion item, always expanded, holds the whole selection.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "accordion-right");
            builder.OpenComponent<SfAccordion>(2);
            builder.AddAttribute(3, "ID", "accordionRight");
            builder.AddAttribute(4, "Height", "100%");
            builder.AddAttribute(5, "Width", "100%");
            builder.AddAttribute(6, "class", "e-grouper-accordion");
            builder.AddAttribute(7, "ExpandedIndices", AccordionRightExpandedIndexes);
            builder.AddAttribute(8, "ExpandMode", Syncfusion.Blazor.Navigations.ExpandMode.Multiple);
            builder.AddAttribute(9, "EnablePersistence", true);
            builder.AddAttribute(10, "LoadOnDemand", false);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                itemsBuilder.OpenComponent<AccordionItems>(0);
                itemsBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<AccordionItem>(0);
                    // Forced open so the selection list cannot be collapsed.
                    itemBuilder.AddAttribute(1, "Expanded", true);
                    itemBuilder.AddAttribute(2, "HeaderTemplate", (RenderFragment)RenderSelectedHeader);
                    itemBuilder.AddAttribute(3, "ContentTemplate", (RenderFragment)RenderSelectedContent);
                    itemBuilder.CloseComponent();
                }));
                itemsBuilder.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(12, value => _accordionRight = (SfAccordion)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The badge shows how many attributes are currently selected.
        /// </summary>
        private void RenderSelectedHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "nodeFatherText");
            builder.AddMarkupContent(2, "<span class=\"headername\">Raggruppatori</span>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "nodebadge");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "treeCount e-badge e-badge-primary");
            builder.AddContent(7, _dataToOutput?.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderSelectedContent(RenderTreeBuilder builder)
        {
            // Rows appear in _dataToOutput order, which is the aggregation order sent on Ok. Each
            // row has a name, up and down arrows and a remove icon.
            foreach (var attributo in _dataToOutput)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "e-custom-button-accordion accordionnode");

                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "class", "node-name");
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DialogHandleClick(attributo)));
                builder.AddContent(5, attributo.ValoreEtichetta);
                builder.CloseElement();

                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "e-btn move-up-icon");
                // The up arrow swaps this row with the one above it.
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => MoveUpSelectedItem(attributo, e)));
                builder.AddMarkupContent(9, "<i class=\"icon-sposta-su\"></i>");
                builder.CloseElement();

                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "e-btn move-down-icon");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => MoveDownSelectedItem(attributo, e)));
                builder.AddMarkupContent(13, "<i class=\"icon-sposta-giu\"></i>");
                builder.CloseElement();

                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "e-btn remove-icon");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => RemoveSelectedItem(attributo, e)));
                builder.AddMarkupContent(17, "<i class=\"icon-elimina\"></i>");
                builder.CloseElement();

                builder.CloseElement();
            }

            // When the selection is empty, a placeholder row is shown in its place.
            if (_dataToOutput != null && !_dataToOutput.Any())
            {
                builder.AddMarkupContent(18, "<div class=\"containernodata\"><span class=\"nodata\">Nessun raggruppatore</span></div>");
            }
        }

        // Dialog con i dettagli dell'attributo selezionato
        private void RenderDetailsDialog(RenderTreeBuilder builder)
        {
            // Modal, draggable and resizable dialog that takes 80% of the width and 90% of the
            // height. Its visibility follows IsDialogVisible.
            builder.OpenComponent<SfDialog>(100);
            builder.AddAttribute(101, "EnableResize", true);
            builder.AddAttribute(102, "Target", "e-custommodal");
            builder.AddAttribute(103, "EnablePersistence", true);
            builder.AddAttribute(104, "Height", "90%");
            builder.AddAttribute(105, "Width", "80%");
            builder.AddAttribute(106, "ShowCloseIcon", true);
            builder.AddAttribute(107, "CssClass", "e-customModal");
            builder.AddAttribute(108, "IsModal", true);
            builder.AddAttribute(109, "CloseOnEscape", true);
            builder.AddAttribute(110, "AllowDragging", true);
            builder.AddAttribute(111, "AllowPrerender", true);
            // The footer shows the project id and the content type used to format the preview.
            builder.AddAttribute(112, "FooterTemplate", $"Raggruppatori del progetto: {ProgettoId}, type: {ContentType}.");
            builder.AddAttribute(113, "ResizeHandles", DialogResizeDirections);
            builder.AddAttribute(114, "Visible", IsDialogVisible);
            // Writes the dialog's own close actions back into IsDialogVisible, so the next render
            // keeps it hidden.
            builder.AddAttribute(115, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { IsDialogVisible = value; }));
            builder.AddAttribute(116, "ChildContent", (RenderFragment)(dialogBuilder =>
            {
                dialogBuilder.OpenComponent<DialogTemplates>(0);
                dialogBuilder.AddAttribute(1, "Header", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenElement(0, "b");
                    headerBuilder.AddContent(1, "Dettagli di \"");
                    headerBuilder.AddContent(2, DialogHeader);
                    headerBuilder.AddContent(3, "\"");
                    headerBuilder.CloseElement();
                }));
                dialogBuilder.AddAttribute(2, "Content", (RenderFragment)RenderDialogContent);
                dialogBuilder.CloseComponent();

                dialogBuilder.OpenComponent<DialogAnimationSettings>(3);
                dialogBuilder.AddAttribute(4, "Effect", AnimationEffect);
                dialogBuilder.AddAttribute(5, "Duration", 300d);
                dialogBuilder.CloseComponent();

                dialogBuilder.OpenComponent<DialogEvents>(6);
                // Routes overlay clicks to OverlayClick, which hides the dialog.
                dialogBuilder.AddAttribute(7, "OnOverlayModalClick", EventCallback.Factory.Create<OverlayModalClickEventArgs>(this, OverlayClick));
                dialogBuilder.CloseComponent();
            }));
            // Keyed by the header's hash, so opening a different attribute creates a new dialog
            // instance instead of updating the old one.
            builder.SetKey(DialogHeader?.GetHashCode());
            builder.CloseComponent();
        }

        /// <summary>
        /// Picks how _contentDialog is shown from ContentType. Types that no branch names use no
        /// formatting.
        /// </summary>
        private void RenderDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dialogcontainer");

            var contentType = ContentType;
            if (contentType == BuiltInCodes.DefinizioneAttributo.TestoRTF)
            {
                // HTML converted from RTF goes through BracketPipe's Html.Sanitize before it is
                // added as raw markup.
                builder.AddMarkupContent(2, BracketPipe.Html.Sanitize(_contentDialog ?? "").ToString());
            }
            else if (contentType == BuiltInCodes.DefinizioneAttributo.Testo || contentType == BuiltInCodes.DefinizioneAttributo.Elenco)
            {
                // Each branch uses a base sequence three apart from the next (3, 6, 9, 12, 15),
                // because RenderDataToMarkup writes the frames at sequence to sequence + 2.
                RenderDataToMarkup(builder, 3, DataToMarkupComponent<string>.FormattingTypes.ColonNewLineTextList);
            }
            else if (contentType == BuiltInCodes.DefinizioneAttributo.Riferimento
                || contentType == BuiltInCodes.DefinizioneAttributo.TestoCollection
                || contentType == BuiltInCodes.DefinizioneAttributo.GuidCollection)
            {
                RenderDataToMarkup(builder, 6, DataToMarkupComponent<string>.FormattingTypes.BoldColonNewLineTextList);
            }
            else if (contentType == BuiltInCodes.DefinizioneAttributo.Booleano)
            {
                RenderDataToMarkup(builder, 9, DataToMarkupComponent<string>.FormattingTypes.WingdingsBoolean);
            }
            else if (contentType == BuiltInCodes.DefinizioneAttributo.Reale || contentType == BuiltInCodes.DefinizioneAttributo.Contabilita)
            {
                RenderDataToMarkup(builder, 12, DataToMarkupComponent<string>.FormattingTypes.RealValue);
            }
            else
            {
                RenderDataToMarkup(builder, 15, DataToMarkupComponent<string>.FormattingTypes.None);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Keyed by the hash of _contentDialog, so new content recreates DataToMarkupComponent
        /// rather than passing new parameters to the existing one.
        /// </summary>
        private void RenderDataToMarkup(RenderTreeBuilder builder, int sequence, DataToMarkupComponent<string>.FormattingTypes formattingType)
        {
            builder.OpenComponent<DataToMarkupComponent<string>>(sequence);
            builder.AddAttribute(sequence + 1, "Data", _contentDialog);
            builder.AddAttribute(sequence + 2, "FormattingType", formattingType);
            builder.SetKey(_contentDialog?.GetHashCode());
            builder.CloseComponent();
        }

        // Barra inferiore con i pulsanti Ok e Annulla
        private void RenderButtons(RenderTreeBuilder builder)
        {
            // Fixed bottom bar holding the two action buttons.
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "class", "buttonscontainer");

            builder.OpenComponent<SfButton>(302);
            builder.AddAttribute(303, "CssClass", "e-btn-blue custombuttonblue");
            builder.AddAttribute(304, "IconCss", "e-icons icon-conferma");
            // Ok confirms the selection through HandleButtonOkClick.
            builder.AddAttribute(305, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleButtonOkClick));
            builder.AddAttribute(306, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
            builder.AddAttribute(307, "IsPrimary", true);
            builder.AddAttribute(308, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(0, "Ok")));
            builder.CloseComponent();

            builder.OpenComponent<SfButton>(309);
            builder.AddAttribute(310, "CssClass", "e-btn-blue custombuttonblue");
            builder.AddAttribute(311, "IconCss", "e-icons icon-annulla-azione");
            // Annulla returns to the last confirmed state through HandleButtonUndoClick.
            builder.AddAttribute(312, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleButtonUndoClick));
            builder.AddAttribute(313, "IconPosition", Syncfusion.Blazor.Buttons.IconPosition.Left);
            builder.AddAttribute(314, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(0, "Annulla")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Component-wide CSS for the splitter, the accordions, the row icons, the badges, the
        /// bottom bar and the dialog body, written out inline by BuildRenderTree.
        /// </summary>
        private const string StyleMarkup = @"<style>

    .e-toolbar .e-toolbar-items.e-tbar-pos .e-toolbar-left,
    .e-toolbar .e-toolbar-items.e-tbar-pos .e-toolbar-center,
    .e-toolbar .e-toolbar-items.e-tbar-pos .e-toolbar-right {
        height: 100%;
        top: 0;
        z-index: 9999;
    }

    .e-toolbar {
        z-index: 9999;
    }

    .e-grouper-accordion {
        width: 100%;
        height: 100%;
        z-index: 20;
        border-radius: 1px;
        border: 0px solid #dee2e6;
    }

    /* Contenitore albero 1*/
    .maingroupercontainer {
        width: 100%;
        height: 100%;
        border-radius: 5px;
        display: flex;
        flex-wrap: nowrap;
    }

    /* Contenitore albero 1*/
    .accordion-left {
        width: 100%;
        height: 100%;
        float: left;
        border-radius: 5px;
        padding-right: 0.3rem;
    }

    /* Contenitore albero 2*/
    .accordion-right {
        width: 100%;
        height: 100%;
        float: left;
        border-radius: 5px;
        padding-left: 0.3rem;
    }

    .e-accordion .e-acrdn-item.e-selected.e-select.e-select:last-child {
        border-bottom: inherit;
    }

    .e-splitter.e-splitter-horizontal .e-pane.e-pane-horizontal,
    .e-splitter.e-splitter-vertical .e-pane.e-pane-horizontal {
        overflow: hidden;
    }

    /* Contenitore del contatore di elementi per gruppo */
    .nodebadge {
        height: 100%;
        padding-right: 0.2rem;
        display: flex;
        align-items: center;
        justify-content: flex-end; /* Allinea orizzontalmente a destra */
        text-align: center;
        flex-shrink: 0; /* Impedisce di essere schiacciato */
        margin-left: auto; /* Spinge il contenitore verso destra */
        padding-right: 1.5rem;
    }

    /* Personalizzazione nel caso di nodo padre (gruppo) */
    .nodeFatherText {
        float: left;
        height: 100%;
        width: 100%;
        flex: 1;
        color: var(--bs-primary);
        display: flex;
        align-items: center;
        justify-content: flex-start;
        overflow: hidden;
    }

    /* Contenitore testo */
    .nodeChildText {
        float: left;
        height: 100%;
        width: 98%;
        color: var(--bs-primary);
        display: flex;
        align-items: center;
        justify-content: space-between;
        text-align: justify;
        cursor: pointer;
    }

    .nodata {
        font-weight: bold;
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
    }

    .containernodata {
        display: flex;
        justify-content: center;
        align-items: center;
        height: 3rem;
        padding-left: 1rem;
        padding-right: 1rem;
    }

    .e-accordion .e-acrdn-item .e-acrdn-header .e-acrdn-header-content {
        width: 100%;
    }

    .accordionnode {
        float: left;
        height: 100%;
        width: 100%;
        color: var(--bs-primary);
        display: flex;
        align-items: center;
        justify-content: space-between;
        text-align: justify;
    }

        .accordionnode .node-name {
            margin-right: auto;
        }

        .accordionnode .e-btn {
            margin-left: 10px;
        }

    /* Accordion 2 - Contenuto (Testo) */
    .node-name {
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
        /*white-space: normal;
                                        overflow-wrap: break-word;
                                        display: flex; */
        cursor: pointer;
        z-index: 9999;
        float: left;
        height: 100%;
        width: 100%;
        color: var(--bs-primary);
        align-items: center;
        justify-content: space-between;
        text-align: justify;
        font-weight: bold;
    }

    /* Contenitore degli accordion */
    .allgroupercontainer {
        position: relative;
        width: 100%;
        height: 100%;
        float: left;
        border-radius: 0px;
        display: flex;
        flex-direction: row;
        justify-content: flex-start;
        overflow: hidden;
    }

    /* Contenitore albero 1*/
    .accordion {
        width: 100%;
        height: 100%;
        float: left;
        border-radius: 5px;
    }

    .headername {
        max-width: 70%;
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
    }

    /* Testo che descrivere il numero di elementi per gruppo */
    .e-badge.e-badge-primary:not(.e-badge-ghost):not([href]),
    .e-badge.e-badge-primary[href]:not(.e-badge-ghost) {
        background-color: var(--bs-gray-200);
        color: var(--bs-primary);
        display: flex;
        align-items: center;
        justify-content: center;
        border-radius: 50%;
        width: 1.7rem;
        height: 1.7rem;
        aspect-ratio: 1 / 1;
    }

    /* Aggiunge uno spazio tra il badge e il pulsante di ogni elemento */
    .e-btn {
        margin-right: 0px;
    }

        .e-btn:hover {
            border-color: var(--bs-secondary);
            box-shadow: 0 0 10px var(--bs-secondary);
        }

    /* Barra inferiore con i pulsanti*/
    .buttonscontainer {
        background-color: var(--bs-secondary);
        position: fixed;
        bottom: 2rem;
        width: 100%;
        left: 0rem;
        right: 0;
        padding: 0;
        height: 3rem;
        z-index: 9999;
        pointer-events: auto;
        clip-path: inset(0 0 -9999px 0); /* Impedisce al contenuto dietro di essere visibile */
    }

        .buttonscontainer * {
            pointer-events: auto;
        }

    /* Pusalnte*/
    .custombuttonblue {
        margin-top: 0.5rem;
        bottom: 2.5rem;
        width: 7rem;
        height: 2rem;
        margin-left: 1rem;
        border-radius: 5px;
    }
        /* Stato pulsante*/
        .custombuttonblue:hover, .custombuttonblue:focus, .custombuttonblue:active {
            background-color: var(--bs-secondary);
            color: var(--bs-white);
        }

        .custombuttonblue:hover, .custombuttonblue:focus, .custombuttonblue:hover {
            background-color: var(--bs-secondary);
            color: var(--bs-white);
        }

    /* Albero 2 - Icona di muovi su (Freccia su) */
    .move-up-icon {
        flex-shrink: 0;
        min-width: 1rem;
        text-align: center;
        position: relative;
        margin-left: auto;
        margin-right: 0;
        top: 2px;
        padding: 7px;
        cursor: pointer;
        color: white;
        background-color: var(--bs-gray-600);
        border-radius: 50%;
        font-family: 'sficonsets';
        font-weight: bold;
        content: ""\e703"";
        font-size: 12px;
        line-height: 1;
        z-index: 9999;
        transition: color 0.1s ease-in-out;
    }

    /* Albero 2 - Icona di muovi giu (Freccia Giu) */
    .move-down-icon {
        flex-shrink: 0;
        min-width: 1rem;
        text-align: center;
        position: relative;
        margin-left: auto;
        margin-right: 0;
        top: 2px;
        padding: 7px;
        cursor: pointer;
        color: white;
        background-color: var(--bs-gray-600);
        border-radius: 50%;
        font-family: 'sficonsets';
        font-weight: bold;
        content: ""\e703"";
        font-size: 12px;
        line-height: 1;
        z-index: 9999;
        transition: color 0.1s ease-in-out;
    }

    /* Albero 2 - Icona di chiusura (Cestino) */
    .remove-icon {
        position: relative;
        margin-right: 2px;
        top: 2px;
        padding: 7px;
        cursor: pointer;
        color: white;
        background-color: var(--bs-gray-600);
        border-radius: 50%;
        font-family: 'sficonsets';
        font-weight: bold;
        content: ""\e703"";
        font-size: 12px;
        line-height: 1;
        z-index: 9999;
        transition: color 0.1s ease-in-out;
        line-height: 100%;
        flex-shrink: 0;
        min-width: 1rem;
        text-align: center;
    }

        /* Icone specifiche */
        .move-up-icon .icon-sposta-su,
        .move-down-icon .icon-sposta-giu,
        .remove-icon .icon-elimina {
            word-wrap: break-word;
            overflow-wrap: break-word;
            line-height: 100%;
            white-space: nowrap;
            overflow: hidden;
            text-overflow: ellipsis;
            font-size: inherit;
        }

        .remove-icon:hover {
            background-color: var(--bs-secondary);
            border-color: var(--bs-secondary);
        }

    .dialogcontainer {
        width: 100%;
        height: 100%;
        overflow: auto;
    }
</style>";

        #endregion
    }
}
