using System.Web.UI.HtmlControls;
using System.Web.UI;

namespace Dorririo.SharePoint.ImageSliderUP.Controls
{
    /// <summary>
    /// Slider HTML control class.
    /// </summary>
    public class SLHtmlControl : HtmlGenericControl
    {
        private string clientId;
        /// <summary>
        /// Initializes a new instance of the <see cref="SLHtmlControl"/> class.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="clientId">The client ID.</param>
        public SLHtmlControl(string tag, string clientId)
            : base(tag)
        {
            this.clientId = clientId;
        }

        /// <summary>
        /// Overrides render HTML tag with client ID.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void RenderBeginTag(HtmlTextWriter writer)
        {
            // When clientId is set it is written verbatim as the id attribute instead of the
            // generated ClientID. A null or empty value omits the id.
            if (!string.IsNullOrEmpty(clientId))
            {
                // The trailing space separates the tag name from the attributes that
                // RenderAttributes writes next.
                writer.Write(string.Format("<{0} id=\"{1}\" ", TagName, clientId));
            }
            else
            {
                writer.Write(string.Format("<{0} ", TagName));
            }
            RenderAttributes(writer);
            writer.Write(">");
        }

        /// <summary>
        /// Render end HTML tag.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void RenderEndTag(HtmlTextWriter writer)
        {
            // The closing tag is always written, even for an element with no content.
            writer.Write(string.Format("</{0}>", TagName));
        }
    }
}
