/*
 * Decides whether the running site is licensed. Validate first accepts any request whose host
 * looks like a developer environment. Otherwise it builds an activation string from the assembly's
 * product name and version, the request host and the configured key, and passes that string to
 * LicenseManager.Activate. Both the host check and the activation path log their outcome, and
 * every step reads HttpContext.Current, so these calls need an active request.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Reflection;
using System.Diagnostics;
using belvoVel;
using belvoVel.Services.Logging;
using TelleNo.Services;

namespace TelleNo
{
    public class Licensing
    {

        private static bool URLCheck()
        {
            //a host containing one of these labels is treated as a developer environment
            String[] substrings = { "localhost", "dev","test"};

            String full_host_CheckString = HttpContext.Current.Request.Url.Host;
            // Splitting on dots makes the match whole-label and exact: "dev.shop.com" matches
            // "dev", while "devshop.com" does not match.
            String[] host_check = full_host_CheckString.Split('.');
                    
            foreach (string s in substrings)
            {
                int devEnvCheck = Array.IndexOf(host_check, s);

                if (devEnvCheck != -1)
                {
                    LoggingService.Log("URL validated as developer environment", DateTime.Now, "Host Value: " + full_host_CheckString, "TelleNo Licensing Manager");
                    return true;
                }

            }

            LoggingService.Log("URL was not validated as developer environment", DateTime.Now, "Host Value: " + full_host_CheckString, "TelleNo Licensing Manager");

            return false;
        }

        private static String activationString()
        {
            String activation = "";            

            //ApplicationName:Version:HostName:LicenseKey
            Assembly asm = Assembly.GetExecutingAssembly();
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(asm.Location);         
            String version = fvi.ProductVersion;
            String productname = fvi.ProductName;
            String hostname = HttpContext.Current.Request.Url.Host;
            String KeyString = ProviderUtils.GetLicenseCode();

            // GetLicenseCode signals a missing key with this sentinel, which is passed straight
            // back so Validate can refuse without attempting activation.
            if (KeyString== "nulllicense")
            {
                LoggingService.Log("License Key doesnt exist in config file", DateTime.Now, "Check License key in config", "TelleNo Licensing Manager");
                return "nulllicense";
            }

            // Example: product "Shop", version "1.2", host "store.example.com" and key "K1" give
            // "Shop:1.2:store.example.com:K1".
            activation = productname +":"+  version + ":"+hostname +":"+KeyString;
            return activation;
        }

        public static bool Validate()
        {
            // Developer hosts skip both the sentinel check and activation.
            if (Licensing.URLCheck())
            {
                return true;
            }

            String web3License = Licensing.activationString();
            if (web3License == "nulllicense")
            {
                return false;
            }
            else if (belvoVel.LicenseManager.Activate(web3License))
            {
                LoggingService.Log("License is Valid", DateTime.Now, "License checks were passed", "TelleNo Licensing Manager");
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
