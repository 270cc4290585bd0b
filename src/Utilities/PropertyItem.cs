namespace JoinWebUI.Utilities
{
    /// <summary>Row of the property and quantity grids; an empty value holds FragmentsHelper.NullPlaceHolder.</summary>
    public class PropertyItem
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = FragmentsHelper.NullPlaceHolder;
        public string ValueAndUnit { get; set; } = FragmentsHelper.NullPlaceHolder;
        /// <summary>Express id of a referenced entity, shown as a link to its properties.</summary>
        public long? LinkKey { get; set; }
    }
}
