/*
 * Computes licensing state from data stored in SharePoint and keeps each result in static fields
 * for five minutes. Keys held as an ArrayList in a farm content-service property are each
 * MD5-hashed and looked up in an embedded table of 16-byte hashes. LicenseAndWfeDelta returns the
 * number of matches minus one. TrialDaysLeft records a first-use date in the current site's root
 * web properties and counts thirty days from it.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
namespace Dorririo.SharePoint.ImageSliderUP.Licensing
{
    static class SLLicensing
    {
        /// <summary>
        /// Holds -1 until the first refresh, and also after any refresh that finds no valid key.
        /// </summary>
        public static int licenseServerDelta = -1;
        public static DateTime licenseServerDeltaLastUpdate = DateTime.MinValue;
        /// <summary>
        /// Stays 30 until TrialDaysLeft first computes a value.
        /// </summary>
        public static int daysLeft = 30;
        public static DateTime daysLeftLastUpdate = DateTime.MinValue;
        public static string licenseKeyProp = "DorririoSliderUP_licenseKey";

        /// <summary>
        /// Returns 1 when the MD5 of the key's ASCII bytes is in the embedded table, and 0
        /// otherwise, including for null or empty keys. The encoder turns non-ASCII characters into
        /// '?' before hashing.
        /// </summary>
        public static int ValidateKey(string key)
        {
            int delta = 0;
            if (!string.IsNullOrEmpty(key))
            {
                byte[] hash = null;
                using (MD5 provider = new MD5CryptoServiceProvider())
                {
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    hash = provider.ComputeHash(encoding.GetBytes(key));
                }
                if (FindKey(hash, Dorririo.SharePoint.ImageSliderUP.Licensing.Resources.SLLicense.keys))
                {
                    delta = 1;
                }
            }
            return delta;
        }

        /// <summary>
        /// Compares the 16-byte hash as two 64-bit halves against each 16-byte record of the table
        /// in turn. The table length must be a multiple of 16, or ToUInt64 throws on the last
        /// partial record.
        /// </summary>
        private static bool FindKey(byte[] key, byte[] hashes)
        {
            ulong k1 = BitConverter.ToUInt64(key, 0);
            ulong k2 = BitConverter.ToUInt64(key, sizeof(UInt64));
            for (int i = 0; i < hashes.Length; i += sizeof(UInt64) * 2)
            {
                ulong h1 = BitConverter.ToUInt64(hashes, i);
                ulong h2 = BitConverter.ToUInt64(hashes, i + sizeof(UInt64));
                if ((k1 == h1) && (k2 == h2))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Refreshes at most once every five minutes and otherwise returns the last value. E.g. two
        /// valid keys give 2 - 1 = 1, one gives 0, and none gives -1.
        /// </summary>
        public static int LicenseAndWfeDelta()
        {
            if ((DateTime.Now - licenseServerDeltaLastUpdate) > TimeSpan.FromMinutes(5))
            {
                try
                {
                    // Elevation lets the farm property be read whatever rights the current user
                    // has.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                        {
                            ArrayList keys = null;
                            try
                            {
                                keys = SPWebService.ContentService.Properties[licenseKeyProp] as ArrayList;
                            }
                            catch
                            {
                            }

                            int delta = 0;
                            if (null != keys)
                            {
                                foreach (object o in keys)
                                {
                                    // Non-string entries are skipped, and a valid key listed twice
                                    // counts twice.
                                    if (o is string)
                                    {
                                        string key = o as string;
                                        int keydelta = ValidateKey(key);
                                        delta += keydelta;
                                    }
                                }
                            }
                            licenseServerDelta = delta - 1;
                        });
                }
                catch (Exception)
                {
                }
                // The timestamp advances even after a failed refresh, so a failure keeps the old
                // value for another five minutes.
                licenseServerDeltaLastUpdate = DateTime.Now;
            }
            return licenseServerDelta;
        }

        /// <summary>
        /// Refreshes at most every five minutes like the licence check. The result reaches zero or
        /// below once the period ends, e.g. 45 days after first use gives 30 - 45 = -15.
        /// </summary>
        public static int TrialDaysLeft()
        {
            if ((DateTime.Now - daysLeftLastUpdate) > TimeSpan.FromMinutes(5))
            {
                try
                {
                    // The site is taken from the current context before elevation and reopened by
                    // ID inside it, so the elevated code works on a site object opened under the
                    // elevated identity.
                    SPSite lsSite = SPContext.Current.Site;
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                        {
                            using (SPSite s = new SPSite(lsSite.ID))
                            using (SPWeb rootWeb = s.RootWeb)
                            {
                                DateTime cur = DateTime.Now;
                                DateTime installed = DateTime.MinValue;
                                string propValue;
                                try
                                {
                                    propValue = rootWeb.AllProperties["speslideruptr"] as string;
                                    // The value is parsed with the current culture, matching how
                                    // ToString wrote it; missing or unreadable text counts as no
                                    // recorded date.
                                    if (!DateTime.TryParse(propValue, out installed))
                                    {
                                        installed = DateTime.MinValue;
                                    }
                                }
                                catch
                                {
                                }

                                // With no recorded date, now is stored as first use, so the trial
                                // starts at this call; if the save fails, the next refresh starts
                                // the count again.
                                if (installed == DateTime.MinValue)
                                {
                                    installed = cur;
                                    // Unsafe updates are enabled only for this write, and the
                                    // previous setting is restored afterwards.
                                    bool oldMode = rootWeb.AllowUnsafeUpdates;
                                    try
                                    {
                                        rootWeb.AllowUnsafeUpdates = true;
                                        rootWeb.AllProperties["speslideruptr"] = installed.ToString();
                                        rootWeb.Update();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    rootWeb.AllowUnsafeUpdates = oldMode;
                                }

                                const int TrialDays = 30;
                                TimeSpan diff = cur - installed;
                                // Days counts whole days and truncates, so 2 days 23 hours after
                                // first use gives 30 - 2 = 28.
                                daysLeft = TrialDays - diff.Days;
                            }
                        }
                    );
                }
                catch (Exception)
                {
                }
                // Advancing the timestamp even on failure keeps the previous daysLeft for the next
                // five minutes.
                daysLeftLastUpdate = DateTime.Now;
            }
            return daysLeft;
        }
    }
}
