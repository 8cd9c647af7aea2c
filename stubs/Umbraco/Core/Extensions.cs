// Plain stand-in for Umbraco 7 (the host program, not served by any registry here), written from the
// TelleNo.Umbraco plug-in's calls. This file: the string and number extensions the plug-in uses.
using System.ComponentModel;
using System.Globalization;

namespace Umbraco.Core
{
    public static class StringExtensions
    {
        /// <summary>Converts text to T as written in invariant culture, e.g. "true" to bool, "5" to int.</summary>
        public static T ParseInto<T>(this string value)
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }

    public static class NumberExtensions
    {
        public static string ToInvariantString(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
