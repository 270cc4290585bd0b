/*
 * Sizes a group of navigation cards and sends a clicked card to its link. The width string is
 * measured by passing "cardGroup" to the window.getElementDimensions script and computed from
 * fixed bounds and the card count. It is measured again when parameters are set, after the first
 * render, and on each resize reported by the injected listener. That handler is subscribed on the
 * first render and removed on dispose.
 */
using BlazorPro.BlazorSize;

using JoinWebUI.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace JoinWebUI.Components
{
    public partial class NavigationCardGroup : ComponentBase, IDisposable
    {
        #region parameters

        [Parameter]
        public List<NavigationComponentInfo> NavigationCards { get; set; } = [];

        [Parameter]
        public string? CardWidth { get; set; } = null;

        [Parameter]
        public string CardHeight { get; set; } = "auto";

        #endregion parameters

        #region attributes

        /// <summary>
        /// Pixel bounds for ComputeWidth; the minimum is also the initial width before the first
        /// successful measurement.
        /// </summary>
        private const int CARDMINWIDTH = 240;
        private const int CARDMAXWIDTH = 640;

        #endregion attributes

        #region properties

        private string CardWidthString { get; set; } = $"{CARDMINWIDTH}px";

        [Inject]
        private IJSRuntime? _jsRuntime { get; set; } = null;

        [Inject]
        private IResizeListener _listener { get; set; } = null;

        [Inject]
        private NavigationManager _navigation { get; set; } = null;

        #endregion properties

        #region internal methods and functions

        private async Task ComputeCardWidthAsync()
        {
            // An explicit CardWidth from the caller disables measuring entirely.
            if (CardWidth != null)
                return;

            // A failed script call or computation leaves the previous width string in place.
            try
            {
                var size = await _jsRuntime.InvokeAsync<BrowserWindowSize>(
                    "window.getElementDimensions", "cardGroup");
                CardWidthString = NavigationComponentInfo.ComputeWidth(CARDMINWIDTH, CARDMAXWIDTH, size.Width, NavigationCards.Count);
            }
            catch (Exception)
            {
            }

            // Renders the new width, also when it was measured after a render or a resize.
            StateHasChanged();
        }

        protected override async Task OnParametersSetAsync()
        {
            await ComputeCardWidthAsync();
            await base.OnParametersSetAsync();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Attached once, on the first render only, so repeated renders never add duplicate
                // handlers.
                _listener.OnResized += WindowResized;
                // Not awaited; the width measured once the container exists renders when it is known.
                ComputeCardWidthAsync();
            }
        }

        void IDisposable.Dispose()
        {
            _listener.OnResized -= WindowResized;
        }

        /// <summary>
        /// Ignores the window size passed in and re-measures the card container itself.
        /// </summary>
        private async void WindowResized(object? _, BrowserWindowSize window)
        {
            await ComputeCardWidthAsync();
        }


        private void Click(NavigationComponentInfo i)
        {
            // Cards have no callback path: every click performs a client-side navigation to
            // LinkUrl that adds a history entry.
            _navigation.NavigateTo(i.LinkUrl, false, false);
        }

        #endregion internal methods and functions
    }
}
