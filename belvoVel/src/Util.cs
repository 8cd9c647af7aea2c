using System;
using System.Globalization;
using System.Security.Cryptography;

namespace belvoVel
{
    /// <summary>
    /// Small helpers shared by the models and providers.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Reads an amount's text as a currency value rounded to 2 decimal places; the text is
        /// rewritten in the same 2-place form. Text that is not a number gives 0.
        /// </summary>
        public static decimal ReturnCurrency(ref string amount)
        {
            decimal value;
            if (!decimal.TryParse(amount, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
                value = 0;

            value = Math.Round(value, 2, MidpointRounding.AwayFromZero);
            amount = value.ToString("0.00", CultureInfo.CurrentCulture);
            return value;
        }

        /// <summary>
        /// A random string of upper-case letters and digits, used for new order numbers.
        /// </summary>
        public static string GetRandomString()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            byte[] bytes = new byte[10];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);

            char[] result = new char[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
                result[i] = chars[bytes[i] % chars.Length];
            return new string(result);
        }
    }
}
