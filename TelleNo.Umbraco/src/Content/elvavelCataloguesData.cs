namespace TelleNo.Umbraco.Content
{
    /// <summary>
    /// Aliases of the catalogue document types and properties in Umbraco, and the name given to the
    /// single catalogues root.
    /// </summary>
    public static class elvavelCataloguesData
    {
        // Document type of the single top-level catalogues root.
        public static readonly string elvavelCataloguesContentTypeAlias = "elvavelCatalogues";
        public static readonly string elvavelCataloguesContentName = "Catalogues";

        public static readonly string elvavelCatalogueContentTypeAlias = "elvavelCatalogue";

        // Both name the product document type.
        public static readonly string ProductContentTypeAlias = "elvavelProduct";
        public static readonly string elvavelProductContentTypeAlias = "elvavelProduct";

        // Variant document types inherit from this one.
        public static readonly string ElvavelProductVariantContentTypeAlias = "elvavelProductVariant";

        // Properties that mark categories and products.
        public static readonly string elvavelIsCategory = "elvavelIsCategory";
        public static readonly string elvavelIsProduct = "elvavelIsProduct";

        // JSON selector properties: a category's products, a product's categories.
        public static readonly string elvavelProductSelector = "elvavelProductSelector";
        public static readonly string elvavelCategorySelector = "elvavelCategorySelector";

        // Relations run from product (parent) to category (child).
        public static readonly string elvavelCommerceRelationTypeAlias = "elvavelProductCategory";
    }
}
