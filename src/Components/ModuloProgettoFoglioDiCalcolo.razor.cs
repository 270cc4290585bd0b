/*
 * Loads a project's spreadsheet from the web API as raw bytes and shows it in a Telerik
 * Spreadsheet with a fixed toolbar. During initialization it builds the toolbar, adds its save
 * handler to a cascading handler list shared with the enclosing page, and then fetches the
 * spreadsheet for ProgettoId and passes its bytes to the render tree. Dispose takes the handler
 * back out of that shared list, so the page stops calling it once the component is gone. Load
 * errors are logged, not thrown, so the page keeps working when the fetch fails.
 */
using JoinWebUI.Services; 
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ModelData.Dto;
using ModelData.Entities; 
using ModelData.Enum;
using Blazored.SessionStorage;
using Blazored.LocalStorage;
using JoinWebUI.Utilities; 
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Spreadsheet;
using System.Text.Json.Serialization;

namespace JoinWebUI.Components
{
    public class ModuloProgettoFoglioDiCalcolo : ComponentBase, IDisposable
    {
        /// <summary>
        /// The CSS is rendered after the component and targets the div id set in BuildRenderTree.
        /// It gives the container 80% of the viewport height and lets the inner Telerik spreadsheet
        /// stretch to fill it.
        /// </summary>
        private const string SpreadsheetStyle =
            "<style>\r\n    #spreadsheet {\r\n        width: 100vw;\r\n        height: 100%;\r\n        margin: 0;\r\n        padding: 0;\r\n        border: none;\r\n    }\r\n\r\n" +
            "    #spreadsheet-container {\r\n        display: flex;\r\n        flex-direction: column;\r\n        width: 100%;\r\n        height: 80vh; /* Usa tutta l'altezza disponibile della pagina */\r\n    }\r\n\r\n" +
            "        #spreadsheet-container .k-spreadsheet {\r\n            flex-grow: 1; /* Fa crescere il componente per occupare lo spazio disponibile */\r\n            width: 100%;\r\n            height: 100%;\r\n        }\r\n</style>";

        [Parameter]
        public Guid ProgettoId { get; set; }

        /// <summary>
        /// Shared list owned by the enclosing page; this component appends its handler to it and
        /// removes it when disposed.
        /// </summary>
        [CascadingParameter(Name = "OnInteractWithProjectDetails")]
        public List<Func<bool, Task<bool>>> OnInteractWithProjectDetails { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null;

        [Inject]
        private Log Log { get; set; } = null;

        [Inject]
        private ILocalStorageService LocalStorage { get; set; } = null;

        [Inject]
        private ISessionStorageService SessionStorage { get; set; } = null; 

        [Inject]
        private NavigationManager _navigation { get; set; } = null;

        [Inject]
        JoinWebApiClient _apiClient { get; set; } = null;

        private bool _isDataLoading = true;
        private bool _isNoDataLoaded = false;
        private bool _computoLoadingStopSpinner = false; 

        public string FoglioDiCalcoloBase { get; set; } = null;
        private TelerikSpreadsheet SpreadsheetRef { get; set; }
        private SpreadsheetToolSet CustomTools { get; set; } = new SpreadsheetToolSet();
        private byte[] FileData { get; set; }
        private bool FreezePanesSelected { get; set; }
        private bool LoaderVisible { get; set; }
        /// <summary>
        /// Convert.FromBase64String throws on null or malformed input, so callers must pass valid
        /// base64 text.
        /// </summary>
        void LoadExcelFile(string source)
        {
            FileData = Convert.FromBase64String(source);
        }

        /// <summary>
        /// The sequence numbers must stay fixed for each position so Blazor's diffing matches
        /// elements between renders, and any new node needs its own number. The captured reference
        /// is assigned after the spreadsheet component is created.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "spreadsheet-container");
            builder.OpenComponent<TelerikSpreadsheet>(2);
            // FileData is still null on the first render, because that render happens at the first
            // await in OnInitializedAsync. Once initialization finishes, Blazor renders again with
            // the loaded bytes.
            builder.AddComponentParameter(3, "Data", FileData);
            builder.AddComponentParameter(4, "Tools", CustomTools);
            builder.AddComponentReferenceCapture(5, value => SpreadsheetRef = (TelerikSpreadsheet)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n\r\n");
            builder.AddMarkupContent(7, SpreadsheetStyle);
        }

        protected override async Task OnInitializedAsync()
        {
            // The toolbar is filled in before any await, so the spreadsheet already has its tools
            // on the very first render.
            CustomTools.Items = new List<SpreadsheetToolSetItem>
            {
                new SpreadsheetToolSetItem
                {
                    Tools = new List<SpreadsheetTool>
                    {
                        new SpreadsheetOpenFileTool(),
                        new SpreadsheetDownloadFileTool(),
                        new SpreadsheetToolSeparator(),
                        new SpreadsheetBoldTool(),
                        new SpreadsheetItalicTool(),
                        new SpreadsheetUnderlineTool(),
                        new SpreadsheetTextColorTool(),
                        new SpreadsheetBackgroundColorTool(),
                        new SpreadsheetFontSizeTool(),
                        new SpreadsheetUndoTool(),
                        new SpreadsheetRedoTool(),
                        new SpreadsheetHorizontalAlignTool(),
                        new SpreadsheetVerticalAlignTool(),
                        new SpreadsheetTextWrapTool(),
                        new SpreadsheetMergeCellsTool(),
                        new SpreadsheetInsertImageTool()
                    }
                }
            };

            try
            {
                //Aggiungo la funzione per il chaimed event del save della shell
                if (!OnInteractWithProjectDetails.Contains(AggiornaFoglioDiCalcolo))
                {
                    // Two delegates for the same method on the same instance compare equal, so
                    // initializing again never adds a duplicate. If the cascading list is missing,
                    // the null dereference is caught below, and the spreadsheet fetch in this same
                    // try block is skipped.
                    OnInteractWithProjectDetails.Add(AggiornaFoglioDiCalcolo);
                }
                //recupero il foglio di calcolo 
                var foglioDiCalcoloData = await GetFoglioDiCalcolo(); 
                // The DTO's FoglioDiCalcoloBase carries the file bytes. When the fetch fails, this
                // comes from the fresh DTO that GetFoglioDiCalcolo returns.
                FileData = foglioDiCalcoloData.FoglioDiCalcoloBase;

            }
            catch (Exception ex)
            {
                //mi aspetto di non arrivarci mai
                Log.Error(ex.Message);
            }

            await base.OnInitializedAsync();
        }
        /// <summary>
        /// Only the first render resets the loading flags; later renders return at once.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {  
            try
            {
                if (firstRender is false)
                {
                    return;
                }
                //============================================================================================
                //elimino lo spinner
                _isDataLoading= false;
                _isNoDataLoaded = false;
                //==============================================================================================
            }
            catch (Exception ex)
            {
                //mi aspetto di non arrivarci mai
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// API failures never escape this method. An unsuccessful result, an exception or a null
        /// body all produce a newly constructed DTO, and only the non-success case marks no data as
        /// loaded.
        /// </summary>
        private async Task<FoglioDiCalcoloDto> GetFoglioDiCalcolo()
        {
            FoglioDiCalcoloDto foglioDiCalcoloData = new FoglioDiCalcoloDto();
            try
            {
                // The project id is embedded in the route. If the parameter is never set, it is
                // Guid.Empty.
                var foglioDiCalcoloResult = await _apiClient.JsonGetAsync<FoglioDiCalcoloDto>($"fogliodicalcolo/get-foglio-di-calcolo-progetto/{ProgettoId}");
                if (!foglioDiCalcoloResult.Success)
                {
                    _isDataLoading = false;
                    _isNoDataLoaded = true;
                }
                else
                {
                    _isNoDataLoaded = false;
                    foglioDiCalcoloData = foglioDiCalcoloResult.ResponseContentData ?? new();
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
            }
            return foglioDiCalcoloData;
        }

        /// <summary>
        /// This matches the Func&lt;bool, Task&lt;bool&gt;&gt; shape the shared list expects. It
        /// ignores its argument, only logs, and always reports true to the page.
        /// </summary>
        private async Task<bool> AggiornaFoglioDiCalcolo(bool data)
        {
            try
            {
                Log.Information("Aggiorna Foglio di Calcolo clicked");
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return true;
        }

        public void Dispose()
        {
            // The null-conditional covers the case where no cascading list was supplied. Remove
            // finds the handler by delegate equality, the same way Contains does during
            // initialization.
            OnInteractWithProjectDetails?.Remove(AggiornaFoglioDiCalcolo);
        }
    }
}
