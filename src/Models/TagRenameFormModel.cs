/*
 * Form input carrying a tag's Id and its new Nome.
 */
namespace JoinWebUI.Models
{
    public class TagRenameFormModel
    {
        public Guid Id { get; set; }
        public string Nome { get; set; }
    }
}
