// Stand-in for SharePoint, which is not on these machines: sites, webs, the request's context and
// permissions, over the site's folder on disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Configuration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A site collection: the server part of a URL, whose content is the site's folder.
    /// </summary>
    public class SPSite : IDisposable
    {
        private static readonly Dictionary<Guid, string> knownSites = new Dictionary<Guid, string>();

        public SPSite(string requestUrl)
        {
            Url = SiteFolder.ToUri(requestUrl).GetLeftPart(UriPartial.Authority);
            using (MD5 md5 = MD5.Create())
            {
                ID = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Url.ToLowerInvariant())));
            }
            lock (knownSites)
            {
                knownSites[ID] = Url;
            }
        }

        public SPSite(Guid id)
        {
            lock (knownSites)
            {
                if (!knownSites.ContainsKey(id))
                {
                    throw new FileNotFoundException(string.Format("No site with the id {0}", id));
                }
                Url = knownSites[id];
            }
            ID = id;
        }

        public Guid ID { get; private set; }

        public string Url { get; private set; }

        public SPWeb RootWeb
        {
            get { return OpenWeb(); }
        }

        public SPWeb OpenWeb()
        {
            return new SPWeb(this);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The site's one web; its property bag is kept in a file under the site's folder.
    /// </summary>
    public class SPWeb : IDisposable
    {
        /// <summary>
        /// The appSettings key that lists, comma separated, the SPBasePermissions the site's user has.
        /// </summary>
        public const string PermissionsSetting = "SPUserPermissions";

        private Hashtable allProperties;

        internal SPWeb(SPSite site)
        {
            Site = site;
        }

        public SPSite Site { get; private set; }

        public string Url
        {
            get { return Site.Url; }
        }

        public string ServerRelativeUrl
        {
            get { return "/"; }
        }

        public bool AllowUnsafeUpdates { get; set; }

        public Hashtable AllProperties
        {
            get
            {
                if (allProperties == null)
                {
                    allProperties = SiteFolder.LoadProperties(SiteFolder.PropertiesFile("web"));
                }
                return allProperties;
            }
        }

        public void Update()
        {
            SiteFolder.SaveProperties(SiteFolder.PropertiesFile("web"), AllProperties);
        }

        /// <summary>
        /// The list that holds the URL: the site's folder named by its first segment.
        /// </summary>
        public SPList GetList(string strUrl)
        {
            string[] segments = SiteFolder.PathOf(strUrl).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0 || !Directory.Exists(SiteFolder.MapPath(segments[0])))
            {
                throw new FileNotFoundException(string.Format("The list {0} does not exist.", strUrl));
            }
            return new SPList(this, segments[0]);
        }

        public SPFile GetFile(string strUrl)
        {
            return new SPFile(SiteFolder.MapPath(SiteFolder.PathOf(strUrl)));
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            SPBasePermissions granted = 0;
            string setting = WebConfigurationManager.AppSettings[PermissionsSetting] ?? "";
            foreach (string name in setting.Split(','))
            {
                SPBasePermissions permission;
                if (Enum.TryParse(name.Trim(), out permission))
                {
                    granted |= permission;
                }
            }
            return (granted & permissionMask) == permissionMask;
        }

        public void Dispose()
        {
        }
    }

    [Flags]
    public enum SPBasePermissions
    {
        EditListItems = 1,
        AddDelPrivateWebParts = 2,
        AddAndCustomizePages = 4
    }

    /// <summary>
    /// The site and web of the current request.
    /// </summary>
    public class SPContext
    {
        private SPContext(SPSite site)
        {
            Site = site;
            Web = site.OpenWeb();
        }

        public static SPContext Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null)
                {
                    return null;
                }
                SPContext current = context.Items[typeof(SPContext)] as SPContext;
                if (current == null)
                {
                    current = new SPContext(new SPSite(context.Request.Url.AbsoluteUri));
                    context.Items[typeof(SPContext)] = current;
                }
                return current;
            }
        }

        public SPSite Site { get; private set; }

        public SPWeb Web { get; private set; }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>
        /// The site's one account runs everything, so the code runs as it is.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    /// <summary>
    /// The account that runs the site.
    /// </summary>
    public class SPUser
    {
        internal SPUser(string name)
        {
            Name = name;
            LoginName = name;
            Email = "";
        }

        public string Name { get; private set; }

        public string LoginName { get; private set; }

        public string Email { get; private set; }
    }
}
