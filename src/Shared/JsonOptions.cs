namespace JoinWebUI.Shared
{
    /// <summary>Only has to exist: UtenteProfilo imports it with <c>using static</c> and uses no member.</summary>
    public static class JsonOptions
    {
    }
}
