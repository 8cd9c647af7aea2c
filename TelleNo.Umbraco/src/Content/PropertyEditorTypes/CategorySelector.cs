namespace TelleNo.Umbraco.Content.PropertyEditorTypes
{
    /// <summary>One entry of a product's category selector value (JSON).</summary>
    public class CategorySelector
    {
        public int CategoriesId { get; set; }
        public bool Selected { get; set; }
    }
}
