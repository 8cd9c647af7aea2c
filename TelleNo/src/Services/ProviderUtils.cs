/*
 * Opens the elvavelCommerce.config file under the site's config folder and returns one piece of
 * it: the services section, the promotions section, its connection strings or the licence code.
 * Each method maps the path afresh through HttpContext.Current, so each call reads the file again,
 * and none of them works outside an HTTP request. Nothing is cached between calls.
 */
using TelleNo.Config;
using System.Configuration;
using System.Web;

namespace TelleNo.Services
{

    /// <summary>
    /// Configuration file utilities.
    /// </summary>
    public class ProviderUtils
    {

        /// <summary>
        /// Opens the elvavelCommerce.config file mapped under the site root on every call; it needs
        /// HttpContext.Current, so it fails outside a request.
        /// </summary>
        public static ServicesSection GetServiceSection()
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            // MapPath resolves the virtual path against the current application's root folder.
            fileMap.ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");

            // The mapped file is opened as a standalone configuration; saving through eConfig
            // would write to that same file.
            System.Configuration.Configuration eConfig = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            ConfigurationSectionGroup sectionGroup = eConfig.GetSectionGroup("elvavelCommerce");

            // The cast returns null if the "elvavelCommerce" group holds no "services" section; a
            // missing group throws before that.
            return (ServicesSection)sectionGroup.Sections["services"];

        }

        public static PromotionsSection GetPromotionSection()
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");

            System.Configuration.Configuration eConfig = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            ConfigurationSectionGroup sectionGroup = eConfig.GetSectionGroup("elvavelCommerce");

            // Same cast rule as for services: a missing "promotions" section gives null, and
            // callers then fail at their first lookup.
            return (PromotionsSection)sectionGroup.Sections["promotions"];

        }

        

        public static ConnectionStringSettingsCollection GetConnectionStrings()
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");

            System.Configuration.Configuration eConfig = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            // Indexing this collection by a name that is absent returns null.
            return eConfig.ConnectionStrings.ConnectionStrings;
        }


        public static string GetLicenseCode()
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config");

            System.Configuration.Configuration eConfig = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            // A missing licenseCode key makes the indexer return null, so reading Value throws.
            string licenseCode = eConfig.AppSettings.Settings["licenseCode"].Value;

            // Only an exactly empty value is replaced; whitespace or any other text is returned as
            // is.
            if (licenseCode == string.Empty)
            {
                return "nulllicense";
            }
            else
            {
                return licenseCode;
            }
        }

    }

}
