// Stand-in for Syncfusion.Blazor.Inputs: a text box bound two ways, and an uploader that posts the
// chosen files to SaveUrl in chunks of ChunkSize bytes as multipart forms.
using System.Globalization;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor.Internal;

namespace Syncfusion.Blazor.Inputs;

/// <summary>
/// Lacks Auto, which Syncfusion's FloatLabelType has and which floats the label only on focus or
/// input.
/// </summary>
public enum FloatLabelType { Never, Always }

public class InputEventArgs { public string? Value { get; set; } }

public class SfTextBox : ComponentBase
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public FloatLabelType FloatLabelType { get; set; }
    [Parameter] public bool ShowClearButton { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool Readonly { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool ValidateOnInput { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public EventCallback<InputEventArgs> Input { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public Expression<Func<string>>? ValueExpression { get; set; }
    [CascadingParameter] private EditContext? EditContext { get; set; }

    // Also written by code (a ref's Value = ...): the new text shows at once.
    [Parameter]
    public string? Value
    {
        get => _value;
        set { if (_value == value) return; _value = value; if (_rendered) InvokeAsync(StateHasChanged); }
    }

    private string? _value, _supplied;
    private bool _rendered;

    public override Task SetParametersAsync(ParameterView parameters)
    {
        var current = Value;
        var keep = Sf.Unchanged(parameters, nameof(Value), ref _supplied);
        parameters.SetParameterProperties(this);
        if (keep) Value = current;
        return base.SetParametersAsync(ParameterView.Empty);
    }

    protected override void OnAfterRender(bool firstRender) => _rendered = true;

    private async Task Typed(ChangeEventArgs e)
    {
        Value = e.Value as string;
        await Input.InvokeAsync(new InputEventArgs { Value = Value });
        if (ValidateOnInput) await Changed();
    }

    private Task Committed(ChangeEventArgs e)
    {
        Value = e.Value as string;
        return Changed();
    }

    private async Task Changed()
    {
        await ValueChanged.InvokeAsync(Value);
        if (ValueExpression != null) EditContext?.NotifyFieldChanged(FieldIdentifier.Create(ValueExpression));
    }

    private async Task Clear()
    {
        Value = "";
        await Input.InvokeAsync(new InputEventArgs { Value = Value });
        await Changed();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", Sf.Css("e-input-group e-control-wrapper", CssClass, Enabled ? null : "e-disabled"));
        b.AddAttribute(2, "style", Width == null ? null : "width:" + Width);
        if (FloatLabelType == FloatLabelType.Always && Placeholder != null)
        {
            b.OpenElement(3, "label");
            b.AddAttribute(4, "class", "e-float-text");
            b.AddAttribute(5, "for", ID);
            b.AddContent(6, Placeholder);
            b.CloseElement();
        }
        b.OpenElement(7, "input");
        b.AddAttribute(8, "id", ID);
        b.AddAttribute(9, "class", "e-input");
        b.AddAttribute(10, "value", Value);
        b.AddAttribute(11, "placeholder", Placeholder);
        b.AddAttribute(12, "readonly", Readonly);
        b.AddAttribute(13, "disabled", !Enabled);
        b.AddAttribute(14, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Typed));
        b.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Committed));
        b.CloseElement();
        if (ShowClearButton && Enabled && !Readonly && !string.IsNullOrEmpty(Value))
        {
            b.OpenElement(16, "span");
            b.AddAttribute(17, "class", "e-clear-icon");
            b.AddAttribute(18, "role", "button");
            b.AddAttribute(19, "style", "cursor:pointer;padding:0 .4rem");
            b.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Clear));
            b.AddContent(21, "×");
            b.CloseElement();
        }
        b.CloseElement();
    }
}

public class UploadFileInfo
{
    public string Name { get; set; } = "";
    public long Size { get; set; }
}

public class BeforeUploadEventArgs
{
    // Objects whose properties become request headers.
    public List<object>? CurrentRequest { get; set; }
    public bool WithCredentials { get; set; }
    // Objects whose properties become form fields of every chunk.
    public List<object>? CustomFormData { get; set; }
}

public class SelectedEventArgs { }
public class UploadingEventArgs { }
public class ProgressEventArgs { }
/// <summary>
/// Empty in this stub, unlike Syncfusion's SuccessEventArgs, which gives the uploaded file, the
/// operation and the server response.
/// </summary>
public class SuccessEventArgs { }

public class FailureEventArgs
{
    public UploadFileInfo File { get; set; } = new();
    public string? StatusText { get; set; }
}

public class UploaderEvents : SfSetting
{
    [Parameter] public EventCallback<BeforeUploadEventArgs> BeforeUpload { get; set; }
    [Parameter] public EventCallback<SelectedEventArgs> FileSelected { get; set; }
    [Parameter] public EventCallback<UploadingEventArgs> OnUploadStart { get; set; }
    [Parameter] public EventCallback<UploadingEventArgs> OnChunkUploadStart { get; set; }
    [Parameter] public EventCallback<SuccessEventArgs> Success { get; set; }
    [Parameter] public EventCallback<FailureEventArgs> OnFailure { get; set; }
    [Parameter] public EventCallback<FailureEventArgs> OnChunkFailure { get; set; }
}

public class UploaderAsyncSettings : SfSetting
{
    [Parameter] public string? SaveUrl { get; set; }
    [Parameter] public double ChunkSize { get; set; }
}

// The user picks files, then starts the upload (at once with AutoUpload). Each file is sent as
// multipart posts of ChunkSize bytes: the BeforeUpload form fields, "chunkFile" (the bytes, with the
// file name), "chunk-index" and "total-chunk".
public class SfUploader : SfHost
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public bool AllowMultiple { get; set; } = true;
    [Parameter] public bool ShowProgressBar { get; set; }
    [Parameter] public double MaxFileSize { get; set; } = 30000000;
    [Parameter] public bool AutoUpload { get; set; } = true;
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Inject] private IServiceProvider Services { get; set; } = null!;

    private sealed class Entry(IBrowserFile file)
    {
        public IBrowserFile File = file;
        public string Status = "Ready to upload";
        public int Percent;
        public bool Done;
    }

    private readonly List<Entry> _files = new();
    private bool _busy;

    private async Task Chosen(InputFileChangeEventArgs e)
    {
        _files.RemoveAll(f => f.Done);
        foreach (var file in e.GetMultipleFiles(AllowMultiple ? int.MaxValue : 1))
            _files.Add(new Entry(file) { Status = file.Size > MaxFileSize ? "File size is too large" : "Ready to upload", Done = file.Size > MaxFileSize });
        await (Get<UploaderEvents>()?.FileSelected.InvokeAsync(new SelectedEventArgs()) ?? Task.CompletedTask);
        if (AutoUpload) await UploadAll();
    }

    private async Task UploadAll()
    {
        if (_busy) return;
        _busy = true;
        try { foreach (var entry in _files.Where(f => !f.Done).ToList()) await Upload(entry); }
        finally { _busy = false; }
    }

    private async Task Upload(Entry entry)
    {
        var events = Get<UploaderEvents>();
        var settings = Get<UploaderAsyncSettings>();
        var before = new BeforeUploadEventArgs();
        await (events?.BeforeUpload.InvokeAsync(before) ?? Task.CompletedTask);
        await (events?.OnUploadStart.InvokeAsync(new UploadingEventArgs()) ?? Task.CompletedTask);
        var size = entry.File.Size;
        // With no ChunkSize, this stub still sends the whole file as one "chunkFile" part with
        // chunk-index 0 and total-chunk 1. Syncfusion's uploader instead posts an unchunked file
        // as "UploadFiles", with no chunk fields.
        var chunk = settings?.ChunkSize >= 1 ? (long)Math.Min(settings.ChunkSize, int.MaxValue) : Math.Max(size, 1);
        var total = (int)Math.Max(1, (size + chunk - 1) / chunk);
        var http = Services.GetService<HttpClient>() ?? new HttpClient();
        await using var stream = entry.File.OpenReadStream(MaxFileSize >= long.MaxValue ? long.MaxValue : (long)MaxFileSize);
        var buffer = new byte[Math.Min(chunk, Math.Max(size, 1))];
        for (var index = 0; index < total; index++)
        {
            var read = 0;
            while (read < buffer.Length && await stream.ReadAsync(buffer.AsMemory(read)) is var n and > 0) read += n;
            await (events?.OnChunkUploadStart.InvokeAsync(new UploadingEventArgs()) ?? Task.CompletedTask);
            var failure = await Post(http, settings?.SaveUrl, before, entry.File, buffer.AsMemory(0, read), index, total);
            // In this stub, a failed chunk ends that file's upload at once. Syncfusion's chunked
            // upload first retries the chunk RetryCount times.
            if (failure != null)
            {
                entry.Status = "File failed to upload";
                entry.Done = true;
                var args = new FailureEventArgs { File = new UploadFileInfo { Name = entry.File.Name, Size = size }, StatusText = failure };
                var handler = events?.OnChunkFailure is { HasDelegate: true } && total > 1 ? events.OnChunkFailure : events?.OnFailure;
                await (handler?.InvokeAsync(args) ?? Task.CompletedTask);
                StateHasChanged();
                return;
            }
            entry.Percent = (index + 1) * 100 / total;
            StateHasChanged();
        }
        entry.Status = "File uploaded successfully";
        entry.Done = true;
        await (events?.Success.InvokeAsync(new SuccessEventArgs()) ?? Task.CompletedTask);
    }

    // Sends one chunk; returns null on success, else the status text.
    private static async Task<string?> Post(HttpClient http, string? url, BeforeUploadEventArgs before, IBrowserFile file, ReadOnlyMemory<byte> bytes, int index, int total)
    {
        using var form = new MultipartFormDataContent();
        foreach (var o in before.CustomFormData ?? [])
            foreach (var p in o.GetType().GetProperties())
                form.Add(new StringContent(Value(p.GetValue(o))), p.Name);
        var content = new ByteArrayContent(bytes.ToArray());
        content.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType);
        form.Add(content, "chunkFile", file.Name);
        form.Add(new StringContent(index.ToString(CultureInfo.InvariantCulture)), "chunk-index");
        form.Add(new StringContent(total.ToString(CultureInfo.InvariantCulture)), "total-chunk");
        using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = form };
        foreach (var o in before.CurrentRequest ?? [])
            foreach (var p in o.GetType().GetProperties())
                request.Headers.TryAddWithoutValidation(p.Name, Value(p.GetValue(o)));
        if (before.WithCredentials) request.SetBrowserRequestCredentials(BrowserRequestCredentials.Include);
        try
        {
            using var response = await http.SendAsync(request);
            return response.IsSuccessStatusCode ? null : $"{(int)response.StatusCode} {response.ReasonPhrase}".Trim();
        }
        catch (HttpRequestException e) { return e.Message; }
    }

    private static string Value(object? v) => v switch
    {
        null => "",
        bool b => b ? "true" : "false",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString() ?? ""
    };

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, UnmatchedAttributes);
        b.AddAttribute(2, "class", "e-upload e-control-wrapper");
        Host(b, 3, this, ChildContent, Body);
        b.CloseElement();
    }

    private void Body(RenderTreeBuilder b)
    {
        b.OpenComponent<InputFile>(0);
        b.AddComponentParameter(1, "id", ID);
        b.AddComponentParameter(2, "multiple", AllowMultiple);
        b.AddComponentParameter(3, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, Chosen));
        b.CloseComponent();
        b.OpenElement(4, "ul");
        b.AddAttribute(5, "class", "e-upload-files");
        foreach (var f in _files)
        {
            b.OpenElement(6, "li");
            b.SetKey(f);
            b.AddAttribute(7, "class", "e-upload-file-list");
            b.AddContent(8, $"{f.File.Name} ({f.File.Size:N0} bytes) - {f.Status}");
            if (ShowProgressBar && !f.Done)
            {
                b.OpenElement(9, "progress");
                b.AddAttribute(10, "max", "100");
                b.AddAttribute(11, "value", f.Percent);
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        if (!AutoUpload && _files.Any(f => !f.Done))
        {
            b.OpenElement(12, "div");
            b.AddAttribute(13, "class", "e-upload-actions");
            Button(b, 14, "e-file-clear-btn", "Clear", () => _files.Clear());
            Button(b, 20, "e-file-upload-btn e-primary", "Upload", UploadAll);
            b.CloseElement();
        }
    }

    private void Button(RenderTreeBuilder b, int seq, string css, string text, Func<Task> click)
    {
        b.OpenElement(seq, "button");
        b.AddAttribute(seq + 1, "type", "button");
        b.AddAttribute(seq + 2, "class", "e-btn " + css);
        b.AddAttribute(seq + 3, "disabled", _busy);
        b.AddAttribute(seq + 4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, click));
        b.AddContent(seq + 5, text);
        b.CloseElement();
    }

    private void Button(RenderTreeBuilder b, int seq, string css, string text, Action click) =>
        Button(b, seq, css, text, () => { click(); return Task.CompletedTask; });
}
