/*
 * A Blazor popup that edits one string and hands it back to its parent. ValidateValue copies each
 * typed input into the backing field _value and forces a re-render. The Value parameter reads and
 * writes that same field, so if the parent re-renders and passes Value again, what was typed is
 * replaced. OK and Cancel both hide the popup first, then raise OnSubmit with the current text or
 * raise OnCancel.
 */
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using JoinWebUI.Services;
using JoinWebUI.Models;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Calendars;
using System.Text.Json;
using System.Runtime;
using QuataNia.RestModelData;
using Microsoft.JSInterop;
using QuataNia.ModelData;
using System.Net.Http.Json;
using JoinWebUI.Utilities;
using System.Text.RegularExpressions;

namespace JoinWebUI.Components
{
    public partial class StringInputPopup
    {
        [Parameter]
        public string PopupTitle { get; set; }

        [Parameter]
        public EventCallback<string> OnSubmit { get; set; }

        [Parameter]
        public EventCallback OnCancel { get; set; }

        [Parameter]
        public string Value 
        {
            get => _value;
            set => _value = value;
        }
        /// <summary>
        /// Hides before notifying, so the popup closes even when no OnSubmit handler is bound.
        /// </summary>
        private async Task OkClick()
        {
            IsVisible = false;

            if (OnSubmit.HasDelegate)
                await OnSubmit.InvokeAsync(Value);
        }

        private async Task CancelClick()
        {
            IsVisible = false;

            if (OnCancel.HasDelegate)
                await OnCancel.InvokeAsync();
        }

        private bool ValueIsNotValid
        {
            get
            {
                bool result = false;

                // Only Domain is checked; None and Email reach default and always count as valid.
                switch (ValidFormat)
                {
                    case ValidFormats.Domain:
                        // Each dot-ended label is 1-63 letters, digits or hyphens, with no hyphen
                        // at either end, followed by a 2-6 letter ending: "my-site.co.uk" passes,
                        // while "-a.com" and "" fail.
                        const string DomainPattern = @"^((?!-)[A-Za-z0-9-]{1,63}(?<!-)\.)+[A-Za-z]{2,6}$";
                        result = !Regex.IsMatch(Value, DomainPattern);

                        break;
                    default:
                        break;
                }

                return result;
            }
        }

        private void ValidateValue(InputEventArgs e)
        {
            _value = e.Value;
            StateHasChanged();
        }

        [Parameter]
        public ValidFormats ValidFormat { get; set; } = ValidFormats.None;

        [Parameter]
        public bool IsVisible { get; set; } = false;

        private string _value = string.Empty;

        [Inject]
        IMapper _mapper { get; set ; } = null;

        [Inject] 
        JoinWebApiClient _apiClient { get; set ; } = null;

        public enum ValidFormats
        {
            None,
            Domain,
            Email
        }
    }
}
