/*
 * Validator for AdminUISectionCollection values. CanValidate accepts only that exact type, and
 * Validate casts the value and does nothing more when it is null.
 */
using System;
using System.Configuration;

namespace TelleNo.Config
{
    public class SectionsSettingsValidation : ConfigurationValidatorBase
    {
        public override bool CanValidate(Type type)
        {
            // This is an exact type match, so a subclass of AdminUISectionCollection is rejected.
            return typeof(AdminUISectionCollection).Equals(type);
        }

        public override void Validate(object value)
        {
            AdminUISectionCollection collection = (AdminUISectionCollection)value;
            if (collection != null)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    belvoVel.Config.SectionElement section = collection.Item(i);
                }
            }
        }
    }
}
