/*
 * Read-only data for a list-box card: an identity plus one or two text lines.
 */
namespace JoinWebUI.Models
{
    public interface IListBoxCardBaseModel
    {
        Guid Id { get; }
        string IdString { get; }
        string TextLine1 { get; }
        string TextLine2 { get; }
        bool MultiLine { get; }
    }
}
