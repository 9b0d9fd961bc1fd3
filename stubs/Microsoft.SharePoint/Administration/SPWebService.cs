// Stand-in for SharePoint, which is not on these machines: the farm's content service, whose
// property bag is kept in a file under the site's folder.
using System.Collections;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebService
    {
        private SPWebService()
        {
            Properties = SiteFolder.LoadProperties(SiteFolder.PropertiesFile("farm"));
        }

        /// <summary>
        /// Read anew on each call, so values that another process stored are seen.
        /// </summary>
        public static SPWebService ContentService
        {
            get { return new SPWebService(); }
        }

        public Hashtable Properties { get; private set; }

        public void Update()
        {
            SiteFolder.SaveProperties(SiteFolder.PropertiesFile("farm"), Properties);
        }
    }
}
