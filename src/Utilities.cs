/*
 * Static helpers for the web part: enum display names from the resource strings, opening a list
 * from an absolute URL, joining URL pieces with one slash at the joint, JavaScript booleans, and
 * the About menu item. GetRelativeUrl builds on ConcatUrls and the current SharePoint context,
 * while AboutMenuItem combines the licensing counts with the assembly's file version into a
 * modal-dialog script.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Dorririo.SharePoint.ImageSliderUP.MacrosProcessing;
using Dorririo.SharePoint.ImageSliderUP.Resources;

namespace Dorririo.SharePoint.ImageSliderUP
{
    public static class Utilities
    {
        /// <summary>
        /// Returns enumeration item's displayed name
        /// </summary>
        public static string GetEnumValueDisplayName(object item)
        {
            // Only enum values pass; anything else, null included, throws ArgumentException.
            if (!(item is Enum))
            {
                throw new ArgumentException("item is not Enum", "item");
            }

            // Falls back to the raw enum name when the lookup throws or finds no entry, e.g.
            // SLResizeMode.Zoom stays "Zoom".
            string result = item.ToString();
            // The key is the enum type name and value joined by an underscore, e.g. value Left of
            // an enum Align gives Align_Left.
            string key = string.Format("{0}_{1}", item.GetType().Name, item.ToString());

            try
            {
                result = SLStrings.ResourceManager.GetString(key) ?? result;
            }
            catch { }
            return result;
        }

        public static SPList GetListByUrl(string listUrl)
        {
            if (string.IsNullOrEmpty(listUrl))
            {
                throw new ArgumentNullException("List url is not valid");
            }

            SPList list;

            // The site and web are disposed on leaving, and web.GetList receives only the path and
            // query part of listUrl, so listUrl must be absolute.
            using (SPSite site = new SPSite(listUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    Uri u = new Uri(listUrl);
                    list = web.GetList(u.PathAndQuery);
                }
            }

            return list;
        }

        /// <summary>
        /// Prepends the current web.ServerRelativeUrl to the url.
        /// </summary>
        /// <param name="url">A url to convert</param>
        /// <returns></returns>
        public static string GetRelativeUrl(string url)
        {
            string retValue = url;

            // Any failure, such as having no current SharePoint context, leaves the url unchanged.
            try
            {
                retValue = ConcatUrls(SPContext.Current.Web.ServerRelativeUrl, retValue);
            }
            catch { }

            return retValue;
        }

        /// <summary>
        /// Concatenates 2 url strings
        /// </summary>
        /// <param name="firstPart"></param>
        /// <param name="secondPart"></param>
        /// <returns></returns>
        public static string ConcatUrls(string firstPart, string secondPart)
        {
            // A null first part returns the second part as is, and a null second part returns
            // null.
            if (firstPart == null)
            {
                return secondPart;
            }
            if (secondPart == null)
            {
                return secondPart;
            }

            string slash = "/";

            // One slash is kept at the joint: "/a/" + "/b" and "/a" + "b" both give "/a/b".
            // TrimEnd strips every trailing slash, so "/a//" + "/b" also gives "/a/b".
            if (firstPart.EndsWith(slash, StringComparison.OrdinalIgnoreCase))
            {
                if (secondPart.StartsWith(slash, StringComparison.OrdinalIgnoreCase))
                {
                    firstPart = firstPart.TrimEnd(slash.ToCharArray());
                }

                return firstPart + secondPart;
            }
            else
            {
                if (secondPart.StartsWith(slash, StringComparison.OrdinalIgnoreCase))
                {
                    return firstPart + secondPart;
                }
                return firstPart + slash + secondPart;
            }
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", so lower-casing yields the JavaScript literals.
        /// </summary>
        public static string toJsBoolean(bool value)
        {
            return value.ToString().ToLower();
        }

        public static MenuItem AboutMenuItem
        {
            get
            {
                // The format takes the version in {0}, an optional query suffix in {1} and the
                // dialog height in pixels in {2}.
                string aboutPageUrl = "window.showModalDialog(\"/_layouts/Dorririo/ImageSliderUP/about.aspx?v={0}{1}\", \"\", \"dialogHeight:{2}px;dialogWidth:335px;edge:Raised;center:Yes;help:No;scroll:No;unadorned:No;resizable:No;status:No;\");";

                int height = 165;
                int wfeDelta = Dorririo.SharePoint.ImageSliderUP.Licensing.SLLicensing.LicenseAndWfeDelta();
                string query = string.Empty;

                // A negative delta adds a URL-encoded t parameter and a taller dialog: 240 px when
                // TrialDaysLeft is below zero, otherwise 195 px. Any other delta keeps 165 px and
                // no query.
                if (wfeDelta < 0)
                {
                    int days = Dorririo.SharePoint.ImageSliderUP.Licensing.SLLicensing.TrialDaysLeft();
                    if (days < 0)
                    {
                        // The negated delta fills %wfecount%, so a delta of -2 shows 2.
                        string textExpired = SLStrings.TrialExpiredText.Replace("%wfecount%", (-wfeDelta).ToString());
                        query = string.Format("&t={0}", HttpUtility.UrlEncode(textExpired));
                        height = 240;
                    }
                    else
                    {
                        string textDays = SLStrings.TrialDaysLeftText.Replace("%wfecount%", days.ToString());
                        query = string.Format("&t={0}", HttpUtility.UrlEncode(textDays));
                        height = 195;
                    }
                }

                System.Diagnostics.FileVersionInfo info = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(SLSlider).Assembly.Location);

                string version = string.Format("{0}.{1}.{2}", info.FileMajorPart, info.FileMinorPart, info.FileBuildPart);
                string aboutPageUrlWithVersion = string.Format(aboutPageUrl, version, query, height);
                return new MenuItem(SLStrings.AboutMenuItem, aboutPageUrlWithVersion)
                {
                    BeginSection = true
                };
            }
        }
    }
}
