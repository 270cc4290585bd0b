namespace JoinWebUI.Utilities
{
    /// <summary>Identity of an IFC entity: the key of its model (the attachment id) and its express id.</summary>
    public record ObjectKey(string IfcModelKey, long ExpressID);
}
