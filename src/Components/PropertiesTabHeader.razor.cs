/*
 * Renders three icon buttons: back through the helper's selection history, highlight the current
 * object, and toggle null properties. The back and highlight buttons get their enabled state from
 * the helper at render time. The highlight and toggle buttons forward clicks to parent callbacks
 * and then queue a re-render. ForceUpdate lets the parent refresh the buttons after the helper's
 * state changes.
 */
using JoinWebUI.Pages;
using JoinWebUI.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using System;
using System.Threading.Tasks;

namespace JoinWebUI.Components
{
    public class PropertiesTabHeader : ComponentBase
    {
        /// <summary>
        /// Defines the placement classes that are applied to the buttons through CssClass.
        /// </summary>
        private const string HeaderStyle =
            "<style>\r\n .top-left {\r\n        position: relative;\r\n        top: 4px;\r\n        left: 4px;\r\n        z-index: 90 !important;\r\n    }\r\n\r\n" +
            "    .top-left-2 {\r\n        position: relative;\r\n        top: 4px;\r\n        left: 4px;\r\n        z-index: 90 !important;\r\n    }\r\n\r\n" +
            "    .top-right {\r\n        position: absolute;\r\n        top: 4px;\r\n        right: 4px;\r\n        z-index: 90 !important;\r\n    }\r\n\r\n</style>";

        /// <summary>
        /// Helper. Note: must be set by the caller.
        /// </summary>
        [Parameter]
        public FragmentsHelper Helper { get; set; } = null!;

        /// <summary>
        /// Parent action run when the highlight button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback OnHighlightCurrent { get; set; }

        /// <summary>
        /// Parent action run when the null-properties button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback OnToggleNullProperties { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfButton>(0);
            builder.AddComponentParameter(1, "CssClass", "e-btn-blue top-left");
            builder.AddComponentParameter(2, "IconCss", "e-icons icon-precedente");
            builder.AddComponentParameter(3, "IconPosition", IconPosition.Right);
            // GoBack is called without a null check. A null Helper or history counts as 0 on the
            // next line, so the button is disabled in that case.
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Helper.GoBack()));
            // Going back needs at least two history entries. With a history of just [A] there is
            // nothing to return to, so the button is disabled.
            builder.AddComponentParameter(5, "Disabled", (Helper?.SelectionHistory?.Count ?? 0) <= 1);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n");

            builder.OpenComponent<SfButton>(7);
            builder.AddComponentParameter(8, "CssClass", "e-btn-blue top-left-2");
            builder.AddComponentParameter(9, "IconCss", "e-icons icon-evidenzia-su-modello-IFC");
            builder.AddComponentParameter(10, "IconPosition", IconPosition.Right);
            builder.AddComponentParameter(11, "Disabled", DisableHighlightButton);
            builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickHighlight));
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\r\n");

            builder.OpenComponent<SfButton>(14);
            builder.AddComponentParameter(15, "CssClass", "e-btn-blue top-left-2");
            builder.AddComponentParameter(16, "IconCss", "e-icons icon-nascondi-vuoto");
            builder.AddComponentParameter(17, "IconPosition", IconPosition.Right);
            builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClickToggleNull));
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\r\n\r\n");
            builder.AddMarkupContent(20, HeaderStyle);
        }

        /// <summary>
        /// Disabled when no helper is set or when the helper reports the current item as not
        /// highlightable.
        /// </summary>
        private bool DisableHighlightButton
        {
            get { return (Helper == null || !Helper.Highlightable); }
        }

        private async Task ClickHighlight()
        {
            // HasDelegate skips the call when the parent bound no handler.
            if (OnHighlightCurrent.HasDelegate)
                await OnHighlightCurrent.InvokeAsync();

            // Queues a re-render through the renderer without awaiting it, so the Disabled states
            // are re-read from the helper.
            InvokeAsync(StateHasChanged);
        }

        private async Task ClickToggleNull()
        {
            if (OnToggleNullProperties.HasDelegate)
                await OnToggleNullProperties.InvokeAsync();

            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Force update
        /// </summary>
        public void ForceUpdate()
        {
            // Re-rendering re-evaluates both Disabled expressions against the helper's current
            // state.
            StateHasChanged();
        }
    }
}
