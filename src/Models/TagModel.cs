/*
 * Tag of a customer, shown as a single-line card. TextLine1 is Nome and TextLine2 is always empty.
 */
namespace JoinWebUI.Models
{
    public class TagModel : IListBoxCardBaseModel
    {
        public Guid Id { get; set; }
        public string IdString => Id.ToString();
        public Guid ClienteId { get; set; }
        public string Nome { get; set; }

        public string TextLine1 => Nome;
        public string TextLine2 => string.Empty;
        public bool MultiLine => false;
    }
}
