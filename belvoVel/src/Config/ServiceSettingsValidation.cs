/*
 * Checks every provider entry in a ProviderSettingsCollection when the framework validates a
 * property that carries this validator. An entry fails when its type string is empty or when
 * Type.GetType cannot resolve it.
 */
using System;
using System.Configuration;

namespace belvoVel.Config
{
    public class ServiceSettingsValidation : ConfigurationValidatorBase
    {
        public override bool CanValidate(Type type)
        {
            return typeof(ProviderSettingsCollection).Equals(type);
        }

        public override void Validate(object value)
        {
            ProviderSettingsCollection providers = (ProviderSettingsCollection)value;
            if (providers != null)
            {
                foreach (ProviderSettings provider in providers)
                {
                    // An empty or missing type raises a configuration error before any type lookup
                    // is tried.
                    if (String.IsNullOrEmpty(provider.Type))
                        throw new ConfigurationErrorsException("Type was not defined in the provider");
                    // Type.GetType returns null for a name it cannot find, which becomes an
                    // InvalidOperationException. A name without assembly qualification only
                    // resolves from the calling assembly or the core library.
                    Type svcProvider = Type.GetType(provider.Type);
                    if (svcProvider == null)
                        throw new InvalidOperationException("Provider's Type could not be found");
                }
            }
        }
    }
}
