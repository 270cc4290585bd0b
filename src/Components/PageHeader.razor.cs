/*
 * Holds the parameters of a page header: title, subtitle, object labels, breadcrumbs, an optional
 * right-hand drop-down menu and request status flags with a message. A selection in the drop-down
 * menu is passed on to the parent's callback. OnAggiorna runs every function in
 * InteractWithProjectDetails in list order, each with the argument true. A failure in one function
 * is logged and the remaining ones still run.
 */
using JoinWebUI.Utilities;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

using Syncfusion.Blazor.SplitButtons;

namespace JoinWebUI.Components
{
    public partial class PageHeader : ComponentBase
    {
        #region parameters

        [Parameter]
        public string Title { get; set; } = "[Titolo]";

        [Parameter]
        public string? SubTitle { get; set; } = null;

        [Parameter]
        public string? ObjectType { get; set; } = null;

        [Parameter]
        public string? ObjectName { get; set; } = null;

        [Parameter]
        public IEnumerable<(string Name, string Url)> Breadcrumbs { get; set; } = [];

        [Parameter]
        public bool ShowRightMenu { get; set; } = true;

        /// <summary>
        /// Each tuple describes one drop-down entry: display name, numeric id, icon CSS class and
        /// whether it is flagged for a border.
        /// </summary>
        [Parameter]
        public IEnumerable<(string ItemName, int Id, string IconCssClass, bool NeedsBorder)>? DataElementsMenu { get; set; }

        [Parameter]
        public EventCallback<MenuEventArgs> OnHamburgerItemSelectedMenu { get; set; }
        /// <summary>
        /// Forwards a Syncfusion drop-down selection only when the parent bound a handler; an
        /// exception thrown while starting the call is logged by message and then rethrown.
        /// </summary>
        private void OnDropDownButtonClick(Syncfusion.Blazor.SplitButtons.MenuEventArgs menuEventArgs)
        {
            try
            {
                if (OnHamburgerItemSelectedMenu.HasDelegate)
                {
                    OnHamburgerItemSelectedMenu.InvokeAsync(menuEventArgs);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Each function is awaited by OnAggiorna with true; the bool results are not read.
        /// </summary>
        [Parameter]
        public List<Func<bool, Task<bool>>> InteractWithProjectDetails { get; set; } = new List<Func<bool, Task<bool>>>();

        [Parameter]
        public bool RequestError { get; set; } = false;

        [Parameter]
        public bool RequestSuccess { get; set; } = false;

        [Parameter]
        public string RequestMessage { get; set; } = string.Empty;

        [Parameter]
        public bool ShowAggiornaButton { get; set; } = false;

        [Inject]
        private Log? Log { get; set; } = null;

        #endregion parameters

        #region internal methods and functions

        /// <summary>
        /// The functions are awaited one after another. The inner try logs a failing function and
        /// moves on to the next one. The outer catch logs anything thrown while walking the list
        /// itself, such as the list being changed during an await.
        /// </summary>
        internal async void OnAggiorna(MouseEventArgs? args = null)
        {
            try
            {
                foreach (var itemFunc in InteractWithProjectDetails)
                {
                    try
                    {
                        await itemFunc.Invoke(true);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        #endregion

    }
}
