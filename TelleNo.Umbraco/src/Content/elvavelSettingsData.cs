namespace TelleNo.Umbraco.Content
{
    /// <summary>Aliases of the shop's settings content in Umbraco.</summary>
    public static class elvavelSettingsData
    {
        // Document type of the root whose children are the e-mail templates.
        public static readonly string emailTemplateAlias = "elvavelEmailTemplates";
    }
}
