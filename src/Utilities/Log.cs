using Microsoft.JSInterop;

namespace JoinWebUI.Utilities
{
    /// <summary>
    /// Writes the app's messages to the browser console.
    /// </summary>
    public class Log
    {
        private readonly IJSRuntime _js;

        public Log(IJSRuntime js)
        {
            _js = js;
        }

        public Task Information(string message) => Write("info", message);

        public Task Info(string message) => Write("info", message);

        public Task Warning(string message) => Write("warn", message);

        public Task Error(string message) => Write("error", message);

        private async Task Write(string level, string message)
        {
            try
            {
                await _js.InvokeVoidAsync("console." + level, message);
            }
            catch (Exception)
            {
                // A message that cannot reach the console is dropped.
            }
        }
    }
}
