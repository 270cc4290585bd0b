using Syncfusion.Blazor.Popups;

namespace JoinWebUI.Utilities
{
    /// <summary>
    /// Presets for SfDialogService.AlertAsync / ConfirmAsync; each read gives a fresh object.
    /// </summary>
    public static class DialogOptions
    {
        public static Syncfusion.Blazor.Popups.DialogOptions AlertOptions => new() { PrimaryButtonOptions = new DialogButtonOptions { Content = "OK" } };

        public static Syncfusion.Blazor.Popups.DialogOptions ConfirmOptions => new() { PrimaryButtonOptions = new DialogButtonOptions { Content = "Sì" }, CancelButtonOptions = new DialogButtonOptions { Content = "No" } };
    }
}
