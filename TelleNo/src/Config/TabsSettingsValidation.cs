/*
 * Validator for AdminUISectionTabCollection values. CanValidate accepts only that exact type, and
 * Validate casts the value and does nothing more when it is null.
 */
using System;
using System.Configuration;

namespace TelleNo.Config
{
    public class TabsSettingsValidation : ConfigurationValidatorBase
    {
        public override bool CanValidate(Type type)
        {
            return typeof(AdminUISectionTabCollection).Equals(type);
        }

        public override void Validate(object value)
        {
            // A value of any other type throws InvalidCastException here.
            AdminUISectionTabCollection collection = (AdminUISectionTabCollection)value;
            if (collection != null)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    TabElement tab = collection.Item(i);
                }
            }
        }
    }
}
