// Stand-in for SharePoint, which is not on these machines: a picture library is a sub folder of the
// site's folder, and its items are the image files in it and in its sub folders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPBaseType
    {
        DocumentLibrary
    }

    public enum PAGETYPE
    {
        PAGE_DISPLAYFORM
    }

    public class SPList
    {
        private static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        internal SPList(SPWeb web, string name)
        {
            ParentWeb = web;
            Name = name;
            Fields = new SPFieldCollection();
            Forms = new SPFormCollection(this);
        }

        public SPWeb ParentWeb { get; private set; }

        internal string Name { get; private set; }

        public SPBaseType BaseType
        {
            // Fixed to DocumentLibrary in this stub, whatever the folder holds; in SharePoint it
            // is the list's own base type.
            get { return SPBaseType.DocumentLibrary; }
        }

        public SPFieldCollection Fields { get; private set; }

        public SPFormCollection Forms { get; private set; }

        public SPFolder RootFolder
        {
            get { return new SPFolder("/" + Name); }
        }

        /// <summary>
        /// The files of the query's folder (the root folder when none is set), or of all folders
        /// with Scope="Recursive", in the order of the query's OrderBy.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            SPFolder folder = query.Folder ?? RootFolder;
            bool recursive = (query.ViewAttributes ?? "").Contains("Scope=\"Recursive");
            string folderPath = SiteFolder.MapPath(folder.ServerRelativeUrl);

            // IDs number all the library's files in the order they were created.
            List<SPListItem> all = ImageFiles(SiteFolder.MapPath(Name), SearchOption.AllDirectories)
                .OrderBy(path => File.GetCreationTime(path)).ThenBy(path => path, StringComparer.Ordinal)
                .Select((path, index) => new SPListItem(this, index + 1, path))
                .ToList();
            HashSet<string> wanted = new HashSet<string>(ImageFiles(folderPath, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
            IEnumerable<SPListItem> items = all.Where(item => wanted.Contains(item.Path));

            // Only OrderBy is read from the CAML query, and a Where clause is ignored here,
            // whereas SharePoint filters the items by it; the query text must still parse as XML
            // once wrapped in a Query element.
            XElement orderBy = XElement.Parse("<Query>" + query.Query + "</Query>").Element("OrderBy");
            if (orderBy != null)
            {
                IOrderedEnumerable<SPListItem> ordered = null;
                foreach (XElement fieldRef in orderBy.Elements("FieldRef"))
                {
                    string name = (string)fieldRef.Attribute("Name");
                    bool descending = string.Equals((string)fieldRef.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                    Func<SPListItem, object> key = item => item[name];
                    ordered = ordered == null
                        ? (descending ? items.OrderByDescending(key) : items.OrderBy(key))
                        : (descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
                }
                items = ordered ?? items;
            }
            return new SPListItemCollection(items.ToList());
        }

        private static IEnumerable<string> ImageFiles(string folderPath, SearchOption option)
        {
            return Directory.GetFiles(folderPath, "*", option)
                .Where(path => imageExtensions.Contains(System.IO.Path.GetExtension(path).ToLowerInvariant()));
        }
    }

    public class SPQuery
    {
        public SPFolder Folder { get; set; }

        public string ViewAttributes { get; set; }

        public string Query { get; set; }
    }

    public class SPFolder
    {
        internal SPFolder(string serverRelativeUrl)
        {
            ServerRelativeUrl = serverRelativeUrl;
        }

        public string ServerRelativeUrl { get; private set; }

        public SPFolderCollection SubFolders
        {
            get { return new SPFolderCollection(this); }
        }
    }

    public class SPFolderCollection
    {
        private readonly SPFolder parent;

        internal SPFolderCollection(SPFolder parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// A sub folder by its name or by its server-relative URL.
        /// </summary>
        public SPFolder this[string urlOfFolder]
        {
            get
            {
                string url = urlOfFolder.StartsWith("/")
                    ? SiteFolder.PathOf(urlOfFolder)
                    : parent.ServerRelativeUrl.TrimEnd('/') + "/" + urlOfFolder;
                if (!Directory.Exists(SiteFolder.MapPath(url)))
                {
                    throw new ArgumentException(string.Format("The folder {0} does not exist.", urlOfFolder));
                }
                return new SPFolder(url.TrimEnd('/'));
            }
        }
    }

    public class SPForm
    {
        internal SPForm(string serverRelativeUrl)
        {
            ServerRelativeUrl = serverRelativeUrl;
        }

        public string ServerRelativeUrl { get; private set; }
    }

    public class SPFormCollection
    {
        private readonly SPList list;

        internal SPFormCollection(SPList list)
        {
            this.list = list;
        }

        public SPForm this[PAGETYPE type]
        {
            // The page type is ignored and the URL is built from the folder name; SharePoint
            // returns the form registered for the requested type.
            get { return new SPForm(string.Format("/{0}/Forms/DispForm.aspx", list.Name)); }
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(List<SPListItem> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// An image file of the library.
    /// </summary>
    public class SPListItem
    {
        internal SPListItem(SPList list, int id, string path)
        {
            ParentList = list;
            ID = id;
            Path = path;
        }

        internal string Path { get; private set; }

        public SPList ParentList { get; private set; }

        public int ID { get; private set; }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        /// <summary>
        /// The URL relative to the web, such as Pictures/Trips/a.jpg.
        /// </summary>
        public string Url
        {
            get { return Path.Substring(SiteFolder.Root.TrimEnd('/').Length + 1).Replace('\\', '/'); }
        }

        public object this[string fieldName]
        {
            get
            {
                switch (ParentList.Fields.GetField(fieldName).InternalName)
                {
                    case "ID":
                        return ID;
                    case "Name":
                        return Name;
                    case "Title":
                        // Title comes from the file name here; in SharePoint it is a field of its
                        // own that can be empty.
                        return System.IO.Path.GetFileNameWithoutExtension(Path);
                    case "Created":
                        return File.GetCreationTime(Path);
                    case "Author":
                        // Every item's author is user id 1 with the account running the process;
                        // SharePoint keeps each item's own author.
                        return string.Format("1;#{0}", Environment.UserName);
                    case "EncodedAbsUrl":
                        return ParentList.ParentWeb.Url + "/" + string.Join("/", Url.Split('/').Select(Uri.EscapeDataString));
                    default:
                        return "/" + Url;
                }
            }
        }

        public object this[Guid fieldId]
        {
            get { return this[ParentList.Fields[fieldId].InternalName]; }
        }
    }

    public class SPFile
    {
        private readonly string path;

        internal SPFile(string path)
        {
            this.path = path;
        }

        public bool Exists
        {
            get { return File.Exists(path); }
        }

        public Stream OpenBinaryStream()
        {
            return File.OpenRead(path);
        }
    }
}
