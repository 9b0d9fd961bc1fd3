/*
 * Implements an stsadm command that stores a license key in the farm content service's property
 * bag. Run reads the "key" argument and validates it. A valid key is added without duplicates to
 * the ArrayList kept under the license property, and Update persists the service. Any error is
 * printed to the console, in full when "debug" is passed, and reported as -1 with an error
 * message.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.StsAdmin;
using Dorririo.SharePoint.ImageSliderUP.Licensing;
using Dorririo.SharePoint.ImageSliderUP.Resources;

namespace Dorririo.SharePoint.ImageSliderUP.stsadm
{
    /// <summary>
    /// Class implements slider registration stsadm extension command.
    /// </summary>
    public class SLRegister : ISPStsadmCommand
    {
        /// <summary>
        /// Gets the help message.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns></returns>
        public string GetHelpMessage(string command)
        {
            return SLStrings.StsadmHelp_Register;
        }

        /// <summary>
        /// Runs the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="keyValues">The key values.</param>
        /// <param name="output">The output.</param>
        /// <returns></returns>
        public int Run(string command, StringDictionary keyValues, out string output)
        {
            output = "Operation completed successfully";
            int result = 0;
            bool hasErrors = false;
            try
            {
                string key = "";
                try
                {
                    // A missing key argument leaves the key null or empty. Validation is then
                    // skipped, but Update still runs.
                    key = keyValues["key"];
                }
                catch { }

                SPWebService service = SPWebService.ContentService;
                if (!string.IsNullOrEmpty(key))
                {
                    // A positive day count means the key is valid. Zero or negative throws, and
                    // the catch below reports it.
                    int expirationDays = SLLicensing.ValidateKey(key);
                    if (expirationDays > 0)
                    {
                        ArrayList keys = null;
                        try
                        {
                            // A stored value of another type fails the cast, which is swallowed.
                            // The list then starts empty and replaces that value.
                            keys = (ArrayList)service.Properties[SLLicensing.licenseKeyProp];
                        }
                        catch { }
                        if (keys == null) keys = new ArrayList();
                        if (!keys.Contains(key)) keys.Add(key);
                        service.Properties[SLLicensing.licenseKeyProp] = keys;
                    }
                    else throw new ApplicationException(SLStrings.InvalidLicenseKey);
                }

                service.Update();
            }
            catch (Exception ex)
            {
                // With "debug", the full exception including the stack trace is printed; otherwise
                // only its message.
                if (keyValues.ContainsKey("debug"))
                {
                    Console.WriteLine(ex.ToString());
                }
                else
                {
                    Console.WriteLine(ex.Message);
                }
                hasErrors = true;
            }
            if (hasErrors)
            {
                // On error, -1 replaces the default 0 and the output text becomes an error
                // message.
                result = -1;
                output = "Operation completed with errors";
                return result;
            }

            return result;
        }
    }
}
