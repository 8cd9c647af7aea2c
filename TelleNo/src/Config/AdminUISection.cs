namespace TelleNo.Config
{
	/// <summary>
	/// Configuration section whose "sections" element lists admin UI sections.
	/// </summary>
	public class AdminUISection : System.Configuration.ConfigurationSection
	{
        /// <summary>
        /// Gets or sets the sections.
        /// </summary>
        /// <value>
        /// The sections.
        /// </value>
        [System.Configuration.ConfigurationValidator(typeof(SectionsSettingsValidation))]
        [System.Configuration.ConfigurationProperty("sections")]
        public AdminUISectionCollection Sections
        {
            // Read-only from code; the value comes from the config file and is checked by
            // SectionsSettingsValidation.
            get { return (AdminUISectionCollection)this["sections"]; }
        }
    }
}
