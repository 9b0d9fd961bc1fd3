// Stand-in for SharePoint, which is not on these machines: links a style sheet into the page.
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class CssRegistration : Control
    {
        public string Name { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />", HttpUtility.HtmlAttributeEncode(Name)));
        }
    }
}
