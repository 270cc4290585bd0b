/*
 * Sizes and drives a group of navigation buttons. The width string is measured by passing
 * "buttonGroup" to the window.getElementDimensions script. It is measured again when parameters
 * are set, once after the first render, and on each window resize reported by the injected
 * listener. That handler is attached on the first render and detached on dispose. A click either
 * navigates to the item's link or runs its callback.
 */
using BlazorPro.BlazorSize;

using JoinWebUI.Shared;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace JoinWebUI.Components
{
    public partial class NavigationButtonGroup : ComponentBase, IDisposable
    {

        #region parameters

        [Parameter]
        public List<NavigationComponentInfo> NavigationButtons { get; set; } = [];

        [Parameter]
        public string? ButtonWidth { get; set; } = null;

        [Parameter]
        public string ButtonHeight { get; set; } = "auto";

        #endregion parameters

        #region attributes

        /// <summary>
        /// Pixel bounds handed to ComputeWidth; the minimum also sets the width shown before any
        /// measurement succeeds.
        /// </summary>
        private const int BUTTONMINWIDTH = 240;
        private const int BUTTONMAXWIDTH = 640;

        #endregion attributes

        #region properties

        private string ButtonWidthString { get; set; } = $"{BUTTONMINWIDTH}px";

        [Inject]
        private NavigationManager? _navigation { get; set; } = null;

        [Inject]
        private IJSRuntime? _jsRuntime { get; set; } = null;

        [Inject]
        private IResizeListener _listener { get; set; } = null;

        #endregion properties

        #region internal methods and functions

        async Task ComputeButtonWidthAsync()
        {
            // A width supplied by the caller takes precedence, so nothing is measured or
            // re-rendered.
            if (ButtonWidth != null)
                return;

            // If the script call or the computation throws, the last width string is kept and the
            // component still re-renders.
            try
            {
                var size = await _jsRuntime.InvokeAsync<BrowserWindowSize>(
                    "window.getElementDimensions", "buttonGroup");
                ButtonWidthString = NavigationComponentInfo.ComputeWidth(BUTTONMINWIDTH, BUTTONMAXWIDTH, size.Width, NavigationButtons.Count);
            }
            catch (Exception)
            {
            }

            StateHasChanged();
        }

        protected override async Task OnParametersSetAsync()
        {
            await ComputeButtonWidthAsync();
            await base.OnParametersSetAsync();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Subscribing only on the first render keeps a single handler per component, and
                // Dispose removes it again.
                _listener.OnResized += WindowResized;
                ComputeButtonWidthAsync();
            }
        }

        void IDisposable.Dispose()
        {
            _listener.OnResized -= WindowResized;
        }

        /// <summary>
        /// The size reported by the listener is ignored; the group's own element is measured again
        /// instead.
        /// </summary>
        private async void WindowResized(object? _, BrowserWindowSize window)
        {
            await ComputeButtonWidthAsync();
        }

        private void Click(NavigationComponentInfo i)
        {
            // A non-blank LinkUrl wins over Callback, and navigation stays client-side without a
            // forced reload, adding a history entry.
            if (!string.IsNullOrWhiteSpace(i.LinkUrl))
                _navigation.NavigateTo(i.LinkUrl, false, false);
            else if (i.Callback != null && i.Callback.Value.HasDelegate)
                i.Callback.Value.InvokeAsync();
        }

        #endregion internal methods and functions
    }
}
