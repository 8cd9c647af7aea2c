/*
 * Describes a workflow configuration section that holds only a list of provider settings, with no
 * default provider name.
 */
using System.Configuration;

namespace belvoVel.Services.WorkFlows
{
    class WorkFlowServiceSection : ConfigurationSection
    {
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get { return (ProviderSettingsCollection)base["providers"]; }
        }

    }
}
