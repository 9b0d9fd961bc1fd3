/*
 * Adds a tool pane section titled Registration that starts minimized and shows the
 * RegistrationText resource as literal markup. SLSlider lists it among its tool parts only when
 * the license delta is negative.
 */
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using Dorririo.SharePoint.ImageSliderUP.Resources;

namespace Dorririo.SharePoint.ImageSliderUP.WebPartCode
{
    public class RegistrationToolPart : ToolPart
    {
        public RegistrationToolPart()
        {
            Title = "Registration";
            ChromeState = PartChromeState.Minimized;
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            LiteralControl control = new LiteralControl(SLStrings.RegistrationText);
            Controls.Add(control);
        }
    }
}
