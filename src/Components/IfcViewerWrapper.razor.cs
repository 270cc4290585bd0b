/*
 * The load runs once per project, and only while the tab is visible and a work is set. It
 * downloads each matching attachment as UTF-8 text into a new FragmentsHelper. That helper
 * replaces the current one only when every download succeeds. A highlight request that comes in
 * before any model is loaded is stored and applied right after the swap. Every PropertyChanged on
 * the current helper triggers a re-render.
 */
using System.ComponentModel;
using System.Text;
using JoinWebUI.Services;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components;
using ModelData.Dto;
using ModelData.Model;
using Syncfusion.Blazor.Navigations;

namespace JoinWebUI.Components;

/// <summary>
/// The project's 3D model tab: when first visible for a project it loads the converted IFC attachments the
/// project uses into the viewer, and joins the viewer to the model tree and the property panels.
/// </summary>
public partial class IfcViewerWrapper : ComponentBase, IDisposable
{
    [Parameter] public string DivId { get; set; } = "";
    [Parameter] public Guid OperaId { get; set; }
    [Parameter] public Guid ProgettoId { get; set; }
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<List<GlobalIdPair>> OnShowInBoQ { get; set; }

    [Inject] private JoinWebApiClient _apiClient { get; set; } = default!;
    [Inject] private HttpClient _http { get; set; } = default!;
    [Inject] private Log Log { get; set; } = default!;

    private FragmentsHelper _helper = new();
    private Guid _loadedProgettoId;
    private List<GlobalIdPair>? _pending;
    private string? _message;
    private bool _showNull = true;
    private SfTab? _navTab;
    private readonly ModelNavTabItem?[] _trees = new ModelNavTabItem?[3];

    protected override async Task OnParametersSetAsync()
    {
        // The project id is recorded before the first await, so a parameter update that arrives
        // during the load does not start a second one. After a failure the id stays recorded, and
        // the same project is not loaded again until ProgettoId changes.
        if (!Visible || OperaId == Guid.Empty || _loadedProgettoId == ProgettoId) return;
        _loadedProgettoId = ProgettoId;
        _message = "Caricamento del modello...";
        var result = await _apiClient.JsonGetAsync<List<AllegatoDto>>("allegati", null, new Dictionary<string, string> { { "operaId", OperaId.ToString() } });
        if (!result.Success || result.ResponseContentData == null)
        {
            _message = "Errore scaricamento dati - allegati";
            return;
        }
        // A separate helper is filled, so a failed download leaves the previously shown model and
        // its subscriptions untouched.
        var helper = new FragmentsHelper();
        try
        {
            foreach (var a in result.ResponseContentData.Where(a => a.ConversionState == AllegatoConversionState.Converted && a.Progetti.Contains(ProgettoId)))
            {
                // Compressed.ToString() gives "True" or "False"; ToLower makes the query value
                // "true" or "false".
                var bytes = await _http.GetByteArrayAsync($"allegati/download?operaId={OperaId}&uploadGuid={a.Id}&decompress={a.Compressed.ToString().ToLower()}");
                // Each model is keyed by its attachment id in string form.
                helper.AddModel(a.Id.ToString(), Encoding.UTF8.GetString(bytes));
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Errore caricamento modello IFC, dettaglio: {ex.Message}.");
            _message = "Errore caricamento del modello";
            return;
        }
        // A successful load with no matching attachment clears the spinner text and shows this
        // message instead.
        _message = helper.Models.Count == 0 ? "Nessun modello convertito per questo progetto" : null;
        // The handler is moved from the old helper to the new one, so only the helper on screen
        // can trigger renders.
        _helper.PropertyChanged -= OnHelperChanged;
        _helper = helper;
        _helper.PropertyChanged += OnHelperChanged;
        // The stored selection is applied once to the new models and then dropped.
        if (_pending != null) _helper.SelectByGlobalIds(_pending);
        _pending = null;
    }

    /// <summary>Selects and highlights those elements; before the model is loaded, once it is.</summary>
    public Task HighlightByGlobalIDs(List<GlobalIdPair> selection)
    {
        // Having any model counts as loaded; before that, a newer call replaces any stored
        // selection.
        if (_helper.Models.Count > 0) _helper.SelectByGlobalIds(selection);
        else _pending = selection;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Uses the selected tab index as the index into _trees (three slots), and falls back to slot 0
    /// before the tab exists.
    /// </summary>
    private ModelNavTabItem? NavTab() => _trees[_navTab?.SelectedItem ?? 0];

    private void OnSelection((ModelNavTreeNode Node, bool RemovePrevious) args) => _helper.Select(args.Node, args.RemovePrevious);

    private Task ShowInBoQ() => OnShowInBoQ.InvokeAsync(_helper.SelectedGlobalIds());

    private static HashSet<(string, long)> Keys(IEnumerable<ObjectKey> keys) => keys.Select(k => (k.IfcModelKey, k.ExpressID)).ToHashSet();

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's context, since the event can come from
    /// outside it.
    /// </summary>
    private async void OnHelperChanged(object? sender, PropertyChangedEventArgs e) => await InvokeAsync(StateHasChanged);

    /// <summary>
    /// Detaches from the current helper only; earlier helpers were already detached when they were
    /// replaced.
    /// </summary>
    public void Dispose() => _helper.PropertyChanged -= OnHelperChanged;
}
