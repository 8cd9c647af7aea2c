namespace TelleNo.Umbraco.Content.PropertyEditorTypes
{
    /// <summary>One entry of a category's product selector value (JSON).</summary>
    public class ProductSelector
    {
        public int ProductId { get; set; }
        public bool Selected { get; set; }
    }
}
