/*
 * Configuration section for drop shipment. It holds a providers collection checked by
 * ServiceSettingsValidation and a defaultProvider name. Because defaultProvider is marked
 * required, loading the section throws a configuration error when that attribute is absent.
 */
using System;
using System.Configuration;
using belvoVel.Config;

namespace TelleNo.Services.DropShipment
{
    class DropShipmentSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        [ConfigurationValidator(typeof(ServiceSettingsValidation))]
        public ProviderSettingsCollection Providers
        {
            get
            {
                return (ProviderSettingsCollection)this["providers"];
            }
        }

        [ConfigurationProperty("defaultProvider", IsRequired = true)]
        public string defaultProvider
        {
            get
            {
                return Convert.ToString(this["defaultProvider"]);
            }
            set
            {
                this["defaultProvider"] = value;
            }
        }
    }
}
