/*
 * One selectable option that pairs an integer key and a nullable bool with display text.
 */
namespace JoinWebUI.Utilities
{
    public struct NullableBoolChoices
    {
        public int Value;

        public bool? BoolValue;

        public string Description;
    }
}
