// Stand-in for BlazorPro.BlazorSize: IResizeListener raises OnResized on every browser window
// resize (wwwroot/blazorSize.js) and answers MatchMedia.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BlazorPro.BlazorSize;

public class BrowserWindowSize
{
    public int Width { get; set; }
    public int Height { get; set; }
}

public interface IResizeListener
{
    event EventHandler<BrowserWindowSize>? OnResized;
    ValueTask<bool> MatchMedia(string mediaQuery);
}

public class ResizeListener(IJSRuntime js) : IResizeListener
{
    private Task<IJSObjectReference>? _modulo;
    private DotNetObjectReference<ResizeListener>? _ref;
    private EventHandler<BrowserWindowSize>? _onResized;

    private Task<IJSObjectReference> Modulo => _modulo ??= js.InvokeAsync<IJSObjectReference>("import", "./_content/BlazorPro.BlazorSize/blazorSize.js").AsTask();

    public event EventHandler<BrowserWindowSize>? OnResized
    {
        add
        {
            if (_onResized == null) _ = Ascolta(true);
            _onResized += value;
        }
        remove
        {
            _onResized -= value;
            if (_onResized == null) _ = Ascolta(false);
        }
    }

    private async Task Ascolta(bool attivo)
    {
        var modulo = await Modulo;
        if (attivo) await modulo.InvokeVoidAsync("listen", _ref ??= DotNetObjectReference.Create(this));
        else await modulo.InvokeVoidAsync("stop");
    }

    [JSInvokable]
    public void RaiseOnResized(BrowserWindowSize size) => _onResized?.Invoke(this, size);

    public async ValueTask<bool> MatchMedia(string mediaQuery) => await (await Modulo).InvokeAsync<bool>("matchMedia", mediaQuery);
}

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// This stub offers only the plain registration, whereas the public BlazorPro.BlazorSize also
    /// has an AddResizeListener overload that takes a callback to set resize options such as the
    /// report rate.
    /// </summary>
    public static IServiceCollection AddResizeListener(this IServiceCollection services) => services.AddScoped<IResizeListener, ResizeListener>();
}
