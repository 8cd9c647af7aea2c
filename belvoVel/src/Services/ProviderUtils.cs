/*
 * Opens the application's mapped configuration file and returns either its services section or its
 * connection strings. Each call resolves the app-relative path through the current HTTP request
 * and parses the file again. Nothing is cached here, so callers that run often re-read the file
 * every time.
 */
using System.Configuration;
using System.Web;
using belvoVel.Config;

namespace belvoVel.Services
{
    public class ProviderUtils
    {
        public static ServicesSection GetServiceSection()
        {
            // Needs a live request, because HttpContext.Current is null outside one and it is
            // dereferenced here.
            var configFile = new ExeConfigurationFileMap { ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config") };
            var config = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
            var cGrp = config.GetSectionGroup("belvoVel");
            // Expects a section group named "belvoVel" that holds a "services" section.
            return (ServicesSection)cGrp.Sections["services"];
        }
        
        public static ConnectionStringSettingsCollection GetConnectionStrings()
        {
            var configFile = new ExeConfigurationFileMap { ExeConfigFilename = HttpContext.Current.Server.MapPath("~/config/TelleNo/elvavelCommerce.config") };
            System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);            
            return config.ConnectionStrings.ConnectionStrings;

        }

    }
}
