using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using belvoVel;

namespace belvoVel
{
    /// <summary>
    /// The code has the form "a:b:c:d". The hash of a+b+c plus the key from d must equal the hash
    /// hidden in d.
    /// </summary>
    public class LicenseManager
    {
        /// <summary>
        /// Activates the license code via string input.
        /// Validates the License if it is valid then returns true, else it returns false
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        public static bool Activate(string input)
        {
            //Organization, key, expiredate
            string[] LicenseInformation = input.ToLower().Split(':');
            //hashing the concat (key(stripped) & org & expireDate)
            string hashSource = LicenseInformation[0] + LicenseInformation[1] + LicenseInformation[2] + RetrieveKey(LicenseInformation[3]);
            //createHash
            using (MD5 md5Hash = MD5.Create())
            {

                // Verify the hash against the input word.
                if (VerifyMd5Hash(md5Hash, hashSource, RetrieveLicense(LicenseInformation[3])))
                {
                    return true;
                }
                else
                {
                    // A failed check is logged before returning, so every rejected code leaves a
                    // log entry.
                    belvoVel.Services.Logging.LoggingService.Log("Licence Code verification error", DateTime.Now, "Failed to verify License code.", "belvoVel Licensing Manager");   
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the MD5 hashed input and returns it in a lower case string format
        /// </summary>
        /// <param name="md5Hash">The MD5 hash object.</param>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        static string GetMd5Hash(MD5 md5Hash, string input)
        {

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // Two lowercase hex digits per byte, so the 16-byte MD5 digest gives 32
                // characters.
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Retrieves the key by looping through each 5 alphanumeric and taking the first character and then concatinating them together.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        static string RetrieveKey(string input)
        {
            // Dashes are removed, then only full runs of five word characters count; a shorter
            // tail is dropped. Example: "abcde-fghij" gives "abcde","fghij" and the key "af".
            var OutputList = Regex.Matches(input.Replace("-", ""), @"\w{5}").Cast<Match>().Select(m => m.Value).ToList();
            string OutputString = "";
            foreach (string item in OutputList)
            {
                OutputString += item[0];
            }
            return OutputString;
        }

        /// <summary>
        /// Retrieves the original Hased string from the license code
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        static string RetrieveLicense(string input)
        {
            // Same groups as RetrieveKey, keeping characters 2–5. "abcde-fghij" gives "bcdeghij".
            // A 32-character hash needs eight groups.
            var OutputList = Regex.Matches(input.Replace("-", ""), @"\w{5}").Cast<Match>().Select(m => m.Value).ToList();
            string OutputString = "";
            foreach (string item in OutputList)
            {
                OutputString += item.Substring(1, 4);
            }
            return OutputString;

        }

        /// <summary>
        /// Verifies a hash against a string.
        /// </summary>
        /// <param name="md5Hash">The MD5 hash.</param>
        /// <param name="input">The input.</param>
        /// <param name="hash">The hash.</param>
        /// <returns></returns>
        static bool VerifyMd5Hash(MD5 md5Hash, string input, string hash)
        {
            // Hash the input.
            string hashOfInput = GetMd5Hash(md5Hash, input);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // Comparison ignores case, so an uppercase hex string in the code also matches.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
