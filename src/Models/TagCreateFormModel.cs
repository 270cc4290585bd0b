/*
 * Form input for creating a tag named Nome under a customer.
 */
namespace JoinWebUI.Models
{
    public class TagCreateFormModel
    {
        public Guid ClienteId { get; set; }
        public string Nome { get; set; }
    }
}
