using System;
using System.ComponentModel;
using TelleNo.Models;

namespace TelleNo
{
    /// <summary>
    /// Lets a goal given as a string attribute, the goal's type name, be turned into a new
    /// PromotionGoal of that type; any other source type is passed to the base converter.
    /// </summary>
    public class PromotionGoalTypeConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string) 
                return (PromotionGoal)Activator.CreateInstance(Type.GetType((string)value, true));
            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string)) 
                return true;
            
            return base.CanConvertFrom(context, sourceType);
        }
    }
}
