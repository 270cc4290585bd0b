using Syncfusion.Blazor.Popups;

namespace JoinWebUI.Utilities
{
    /// <summary>
    /// Presets for SfDialogService.AlertAsync / ConfirmAsync; each read gives a fresh object.
    /// </summary>
    public static class DialogOptions
    {
        public static DialogServiceOptions AlertOptions => new() { OkButtonText = "OK" };

        public static DialogServiceOptions ConfirmOptions => new() { OkButtonText = "Sì", CancelButtonText = "No" };
    }
}
