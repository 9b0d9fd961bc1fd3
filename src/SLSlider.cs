using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Dorririo.SharePoint.ImageSliderUP.Controls;
using Dorririo.SharePoint.ImageSliderUP.Licensing;
using Dorririo.SharePoint.ImageSliderUP.Resources;
using Dorririo.SharePoint.ImageSliderUP.Settings;
using Dorririo.SharePoint.ImageSliderUP.WebPartCode;

namespace Dorririo.SharePoint.ImageSliderUP
{
    /// <summary>
    /// The fixed GUID keeps the web part type identity stable for pages that already hold it.
    /// </summary>
    [System.Runtime.InteropServices.Guid("71e82f8c-e435-4b13-aa2d-a21b197b378b")]
    public class SLSlider : Microsoft.SharePoint.WebPartPages.WebPart
    {
        public static string licenseKeyProp = "DorriRioSliderUP_licenseKey";

        /// <summary>
        /// Once set, later lifecycle steps skip their work so the error message stays on its own.
        /// </summary>
        private bool error;

        // Used to determine whether the WebPart is in design mode or not
        private bool designMode = false;
        private SLSliderSettings sliderSettings;

        /// <summary>
        /// Creates the web part
        /// </summary>
        public SLSlider()
        {
            // All properties, including the XML settings, are included when the part is exported.
            ExportMode = WebPartExportMode.All;
        }

        internal SLSliderSettings SliderSettings
        {
            get
            {
                if (sliderSettings == null)
                {
                    sliderSettings = new SLSliderSettings();
                }
                return sliderSettings;
            }
            set
            {
                sliderSettings = value;
            }
        }

        /// <summary>
        /// The slider settings serialized as xml
        /// </summary>
        [Personalizable(PersonalizationScope.Shared)]
        public string WebPartXmlSettings
        {
            get
            {
                // All slider settings persist through this one shared string, so the settings
                // object round-trips through XML.
                return SLSliderSettings.ToXmlString(SliderSettings);
            }
            set
            {
                SliderSettings = SLSliderSettings.FromXmlString(value);
            }
        }

        /// <summary>
        /// Gets the name of the pressed button in the default edit webpart menu
        /// </summary>
        [XmlIgnore]
        public string PnButtonName
        {
            get
            {
                string btnName = "";
                try
                {
                    // Reading the form throws before a request is available, so both the failure
                    // and a missing field become "".
                    btnName = Page.Request.Form["MSOTlPn_Button"];
                }
                catch { }
                if (btnName == null) { btnName = ""; }
                return btnName;
            }
        }

        /// <summary>
        /// Gets the selected webpart id through the default edit webpart menu
        /// </summary>
        [XmlIgnore]
        public string PnSelectedWpId
        {
            get
            {
                string wp = "";
                try
                {
                    wp = Page.Request.Form["MSOTlPn_SelectedWpId"];
                }
                catch { }
                if (wp == null) { wp = ""; }
                return wp;
            }
        }

        /// <summary>
        /// Overriden. Called on rendering the web part if not in design mode.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Design mode is "apply" pressed for the selected part; the slider is then built in
            // OnPreRender instead, after the new settings are in place.
            if (error) { return; }
            try
            {
                base.CreateChildControls();

                // Check whether the Web Part is in design mode
                if (PnButtonName == "apply"
                  && WebPartManager != null
                  && WebPartManager.SelectedWebPart == this)
                {
                    // The Web Part appears to be in design mode so re-render the Web Part
                    designMode = true;
                }

                // If not in design mode, call populate the slider
                if (!designMode)
                {
                    // With no list URL set, the configuration message is shown in place of the
                    // slider.
                    if (string.IsNullOrEmpty(SliderSettings.PicturesListUrl))
                    {
                        // If no list is set then we show the configuration message
                        string controlConfigHTML = SLStrings.ConfigMessage.Replace("%controlId%", ID);
                        Controls.Add(new LiteralControl(controlConfigHTML));
                    }
                    else
                    {
                        CreateSlider();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Override from System.Web.UI.Control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            if (error) { return; }
            try
            {
                base.OnPreRender(e);

                if (designMode)
                {
                    // As in CreateChildControls, no list URL shows the configuration message.
                    if (string.IsNullOrEmpty(SliderSettings.PicturesListUrl))
                    {
                        Controls.Add(new LiteralControl(SLStrings.ConfigMessage.Replace("%controlId%", ID)));
                    }
                    else
                    {
                        CreateSlider();
                    }
                }
                else
                {
                    // Register an empty startup script block
                    if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(HtmlForm), "Focus"))
                    {
                        // Register the "Focus" key with an empty script only when no block already
                        // uses it.
                        Page.ClientScript.RegisterStartupScript(typeof(HtmlForm), "Focus",
                          "", true);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            try
            {
                base.Render(writer);

                // After Save on this part, a non-empty new list URL triggers a redirect to reload
                // the page with the new settings.
                if (PnButtonName == "save"
                  && PnSelectedWpId == ID // If this is the Web Part whose Save button was pressed
                  && Page.IsPostBack)
                {
                    if(!string.IsNullOrEmpty(Page.Request.Form["ListUrlFieldName"]))
                    {
                        string newUrl = Page.Request.Form[Page.Request.Form["ListUrlFieldName"]];
                        if (!string.IsNullOrEmpty(newUrl))
                        {
                            Page.Response.Redirect(Page.Request.Url.PathAndQuery);
                        }
                    }
                    // Return to prevent the control from trying to render
                    return;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex, writer);
            }
        }

        private void HandleException(Exception ex, HtmlTextWriter writer)
        {
            error = true;
            // The message is HTML-encoded here as in the other overload.
            writer.Write(HttpUtility.HtmlEncode(ex.Message));
        }

        /// <summary>
        /// Creates an error message
        /// </summary>
        /// <param name="message"></param>
        public void CreateErrorMessage(string message)
        {
            // The message is written as raw HTML, so callers pass markup-safe text.
            Controls.Add(new LiteralControl(String.Format("<font style=\"color: red;\">{0}</font>", message)));
            string controlConfigHTML = SLStrings.ConfigMessage.Replace("%controlId%", ID);
            Controls.Add(new LiteralControl(controlConfigHTML));
        }

        /// <summary>
        /// Create the image rotator
        /// </summary>
        private void CreateSlider()
        {
            int wfeDelta = SLLicensing.LicenseAndWfeDelta();

            // Expired trial without a license: every other control is removed and only the expiry
            // notice shows.
            if (wfeDelta < 0 && SLLicensing.TrialDaysLeft() < 0)
            {
                UseDefaultStyles = true;

                Controls.Clear();
                string expired = SLStrings.TrialExpiredText.Replace("%wfecount%", (-wfeDelta).ToString());
                Controls.Add(new LiteralControl(expired));

                return;
            }

            using (SPSite site = new SPSite(SliderSettings.PicturesListUrl))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    SPList list = null;
                    try
                    {
                        list = web.GetList(SliderSettings.PicturesListUrl);
                    }
                    catch (System.IO.FileNotFoundException fileNotFoundEx)
                    {
                        // A missing list comes back as FileNotFoundException; it is rethrown with
                        // a readable message that HandleException then shows.
                        throw new ApplicationException(SLStrings.ErrorLibraryNotRecognized, fileNotFoundEx);
                    }

                    // Picture libraries are document-library based, so other list types are
                    // refused.
                    if (list.BaseType != SPBaseType.DocumentLibrary)
                    {
                        throw new ApplicationException(SLStrings.ErrorLibraryNotRecognized);
                    }

                    Controls.Add(new SLSliderControl(list, SliderSettings));
                }
            }
        }

        /// <summary>
        /// Called on webpart checkout in edit mode in the browser
        /// </summary>
        public override ToolPart[] GetToolParts()
        {
            int wfeDelta = SLLicensing.LicenseAndWfeDelta();

            // The registration pane appears only while no valid license covers the servers.
            if (wfeDelta < 0)
            {
                return new ToolPart[] { new SLSliderToolPart(SliderSettings), new RegistrationToolPart(), new WebPartToolPart(), new CustomPropertyToolPart() };
            }

            return new ToolPart[] { new SLSliderToolPart(SliderSettings), new WebPartToolPart(), new CustomPropertyToolPart() };
        }

        /// <summary>
        /// Called when building the web part menu
        /// </summary>
        public override void CreateWebPartMenu()
        {
            base.CreateWebPartMenu();
            // The about entry is shown to users who can customize pages, manage web parts or edit
            // items.
            if (SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.AddAndCustomizePages) ||
                SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.AddDelPrivateWebParts) ||
                SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.EditListItems))
            {
                WebPartMenu.MenuItems.Add(Utilities.AboutMenuItem);
            }
        }

        private void HandleException(Exception ex)
        {
            error = true;
            this.Controls.Clear();
            Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(ex.Message)));
        }
    }
}
