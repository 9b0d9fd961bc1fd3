// Stand-in for SharePoint, which is not on these machines: a site's content is a folder on disk.
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Finds the site's folder and maps URLs into it; keeps property bags in files under it.
    /// </summary>
    internal static class SiteFolder
    {
        /// <summary>
        /// The setting that names the site's folder when ASP.NET does not host the code (tests, stsadm).
        /// </summary>
        public const string FolderSetting = "SHAREPOINT_SITE_FOLDER";

        public static string Root
        {
            get
            {
                return HttpRuntime.AppDomainAppPath
                    ?? Environment.GetEnvironmentVariable(FolderSetting)
                    ?? Directory.GetCurrentDirectory();
            }
        }

        /// <summary>
        /// Turns an absolute or a server-relative URL into an absolute one; a server-relative URL
        /// takes the current request's server.
        /// </summary>
        public static Uri ToUri(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }
            Uri absolute;
            if (Uri.TryCreate(url, UriKind.Absolute, out absolute) && absolute.Scheme.StartsWith("http"))
            {
                return absolute;
            }
            if (!url.StartsWith("/"))
            {
                throw new ArgumentException(string.Format("Invalid URL: {0}", url), "url");
            }
            HttpContext context = HttpContext.Current;
            Uri server = context != null ? context.Request.Url : new Uri("http://localhost/");
            return new Uri(server, url);
        }

        /// <summary>
        /// The server-relative path of a URL, unescaped, without its query.
        /// </summary>
        public static string PathOf(string url)
        {
            return Uri.UnescapeDataString(ToUri(url).AbsolutePath);
        }

        public static string MapPath(string serverRelativePath)
        {
            return Path.Combine(Root, serverRelativePath.Trim('/'));
        }

        public static string PropertiesFile(string name)
        {
            return Path.Combine(Root, "App_Data", name + ".properties.xml");
        }

        /// <summary>
        /// Reads a property bag: string values, and lists of strings.
        /// </summary>
        public static Hashtable LoadProperties(string file)
        {
            Hashtable properties = new Hashtable();
            if (!File.Exists(file))
            {
                return properties;
            }
            foreach (XElement property in XElement.Load(file).Elements("Property"))
            {
                string name = (string)property.Attribute("Name");
                if (property.HasElements)
                {
                    ArrayList items = new ArrayList();
                    foreach (XElement item in property.Elements("Item"))
                    {
                        items.Add(item.Value);
                    }
                    properties[name] = items;
                }
                else
                {
                    properties[name] = property.Value;
                }
            }
            return properties;
        }

        public static void SaveProperties(string file, Hashtable properties)
        {
            XElement root = new XElement("Properties");
            foreach (DictionaryEntry entry in properties)
            {
                XElement property = new XElement("Property", new XAttribute("Name", entry.Key));
                ICollection items = entry.Value as ICollection;
                if (items != null)
                {
                    foreach (object item in items)
                    {
                        property.Add(new XElement("Item", item));
                    }
                }
                else
                {
                    property.Value = Convert.ToString(entry.Value);
                }
                root.Add(property);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            root.Save(file);
        }
    }
}
