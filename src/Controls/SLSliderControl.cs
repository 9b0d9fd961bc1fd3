/*
 * Renders a jQuery Nivo slider from the pictures in a SharePoint list. During PreRender it
 * registers the theme and slider stylesheets, adds a size-specific style block to the page header,
 * includes jQuery and the Nivo plugin, and registers an inline script that starts '#slider' with
 * options taken from the settings object. During Render it queries the list and builds one img
 * element per item, optionally resized through the handler URL, captioned and wrapped in a link,
 * inside the '#slider' markup; any exception is written as encoded text instead. RenderInternal
 * creates the macro processor, and AppendCaption and CreateDisplayItemLink both reuse the macros
 * it extracted.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using System.Web;
using System.Drawing;
using Microsoft.SharePoint.WebControls;
using System.Web.Security;
using Dorririo.SharePoint.ImageSliderUP;
using Dorririo.SharePoint.ImageSliderUP.Settings;
using Dorririo.SharePoint.ImageSliderUP.Resources;
using Dorririo.SharePoint.ImageSliderUP.WebPartCode;
using System.Text;
using Dorririo.SharePoint.ImageSliderUP.MacrosProcessing;

namespace Dorririo.SharePoint.ImageSliderUP.Controls
{
    /// <summary>
    /// Image slider control class. jQuery slider effect control.
    /// </summary>
    public class SLSliderControl : WebControl
    {
        /// <summary>
        /// Read throughout PreRender and Render. Its ImageParameters object is also overwritten for
        /// each item during rendering, so the instance passed to the constructor is changed.
        /// </summary>
        private SLSliderSettings settings;
        /// <summary>
        /// Source of the queried items, its root folder's subfolders and the display form URL used
        /// for item links.
        /// </summary>
        private SPList list;
        /// <summary>
        /// Initializes a new instance of the <see cref="SLSliderControl"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="settings">The settings.</param>
        public SLSliderControl(SPList list, SLSliderSettings settings)
            : base()
        {
            this.list = list;
            this.settings = settings;
        }

        /// <summary>
        /// Gets the name of the theme.
        /// </summary>
        /// <value>The name of the theme.</value>
        public string ThemeName
        {
            get
            {
                // A null or empty theme, for example from XML that left it blank, falls back to
                // the default theme stylesheet path.
                if (string.IsNullOrEmpty(settings.ThemeName))
                {
                    return SLSliderSettings.DEFAULT_THEME_NAME;
                }
                else
                {
                    return settings.ThemeName;
                }
            }
        }

        /// <summary>
        /// Handles the <see cref="E:System.Web.UI.Control.PreRender"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // Base processing runs first; the registrations below then follow in a fixed order.
            base.OnPreRender(e);
            // The theme stylesheet is added before the nivo-slider stylesheet. Both are child
            // controls, so each CssRegistration takes part in the page lifecycle.
            CssRegistration cssTheme = new CssRegistration();
            cssTheme.Name = Utilities.GetRelativeUrl(ThemeName);
            this.Controls.Add(cssTheme);
            CssRegistration cssSliderStyle = new CssRegistration();
            cssSliderStyle.Name = Utilities.GetRelativeUrl("/_layouts/Dorririo/ImageSliderUP/css/nivo-slider.css");
            this.Controls.Add(cssSliderStyle);

            // A null client ID makes SLHtmlControl write the tag without an id. The resource's
            // #width# and #height# placeholders become pixel numbers, e.g. 300 and 150 with the
            // defaults. Page.Header is only non-null when the page has a server-side head element.
            SLHtmlControl sliderStyle = new SLHtmlControl("style", null);
            sliderStyle.Attributes.Add("type", "text/css");
            sliderStyle.InnerHtml = Resources.Styles.Style.Replace("#width#", settings.Width.ToString()).Replace("#height#", settings.Height.ToString());
            this.Page.Header.Controls.Add(sliderStyle);

            // jQuery is registered before the Nivo plugin because the plugin depends on it. The
            // fixed keys "jquery" and "nivo" keep a second registration under the same key from
            // adding the file again.
            string jqueryPath = Utilities.GetRelativeUrl("/_layouts/Dorririo/ImageSliderUP/scripts/jquery-1.7.1.min.js");
            string scriptPath = Utilities.GetRelativeUrl("/_layouts/Dorririo/ImageSliderUP/scripts/jquery.nivo.slider.pack.js");
            this.Page.ClientScript.RegisterClientScriptInclude("jquery", jqueryPath);
            this.Page.ClientScript.RegisterClientScriptInclude("nivo", scriptPath);
            // Runs during PreRender so the script block is registered before the page renders.
            RegisterSliderScript();
        }

        /// <summary>
        /// Renders the control to the specified HTML writer.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the control content.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // Base rendering comes first, so the slider markup is written after the control's own
            // tag and children rather than inside them.
            base.Render(writer);
            try
            {
                // Failures in the query, field lookups, URL parsing or colour parsing become a
                // visible message instead of breaking the page.
                RenderInternal(writer);
            }
            catch (Exception ex)
            {
                HandleException(ex, writer);
            }
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="writer">The writer.</param>
        private void HandleException(Exception ex, HtmlTextWriter writer)
        {
            // The message is HTML-encoded, so its text shows literally rather than as markup.
            writer.Write(HttpUtility.HtmlEncode(ex.Message));
        }

        /// <summary>
        /// Created anew by each RenderInternal call. It holds the macros from the caption template
        /// and, for custom URLs, the URL template in one table.
        /// </summary>
        private SLMacrosProcessor macrosProcessor;

        private void RenderInternal(HtmlTextWriter writer)
        {
            string licenseKey = string.Empty;
            if (string.IsNullOrEmpty(licenseKey))
            {
                // Both templates are extracted into the same processor, so one InitializeMacros
                // call per item fills the values for the caption and the link alike.
                macrosProcessor = new SLMacrosProcessor();
                macrosProcessor.ExtractMacros(settings.CaptionTemplate);
                if (settings.ImageUrlSource == SLImageUrlSource.ImageCustomUrl)
                {
                    macrosProcessor.ExtractMacros(settings.ImageCustomUrlTemplate);
                }
                SPListItemCollection items = GetItems();

                StringBuilder captionDivs = new StringBuilder();
                // The font colour style block is only written when a colour is set. It is written
                // directly before the slider markup.
                if (!string.IsNullOrEmpty(settings.CaptionFontColor))
                {
                    string captionFontStyle = string.Format(@"
<style type=""text/css"">
.nivo-caption, .nivo-caption p, .nivo-caption a.nivocaption {{ color: {0}; }}
</style>
", settings.CaptionFontColor);
                    writer.Write(captionFontStyle);
                }
                StringBuilder imagesForSlider = new StringBuilder();

                // The '#wrapper' id is padded by the location script. The '#slider' id is the
                // element the registered script starts the plugin on.
                imagesForSlider.AppendLine("<div id=\"wrapper\">");
                imagesForSlider.AppendLine("<div class=\"slider-wrapper theme-default\">");

                imagesForSlider.AppendLine(@"<div id=""slider"" class=""nivoSlider"">");

                // Base for the absolute image path that is handed to the resizing handler.
                string webUrl = SPContext.Current.Web.Url;
                foreach (SPListItem listItem in items)
                {
                    string captionID = string.Empty;
                    string image = string.Empty;
                    // The server-relative file path is used as the src when images are not
                    // resized.
                    string imagePath = (string)listItem["ServerUrl"];
                    if (settings.ResizeImages)
                    {
                        // The shared parameters object is overwritten for this item before the
                        // request URL is built. A BackgroundColor of "#FFFFFF" becomes white; a
                        // malformed value throws, and Render then shows the message.
                        settings.ImageParameters.imagePath = Utilities.ConcatUrls(webUrl,listItem.Url);
                        settings.ImageParameters.backgroundColor = ColorTranslator.FromHtml(settings.BackgroundColor);

                        imagePath = Handler.SLImageParameters.CreateRequestUrl(settings.ImageParameters);
                    }
                    if (settings.ShowCaption)
                    {
                        // For item 7 the id is "Caption7" and the img title is "#Caption7". That
                        // title ties the slide to the nivo-html-caption div with that id.
                        captionID = string.Format("Caption{0}", listItem.ID.ToString());
                        image = string.Format("<img src=\"{0}\" title=\"#{1}\"/>", imagePath, captionID);
                        AppendCaption(captionDivs, listItem, captionID);
                    }
                    else
                    {
                        image = string.Format("<img src=\"{0}\" />", imagePath);
                    }
                    // The link wraps the img element, so either caption mode can be linked.
                    if (settings.LinkImageToItem)
                    {
                        string link = CreateDisplayItemLink(listItem);
                        image = string.Format("<a href=\"{0}\">{1}</a>", link, image);
                    }

                    imagesForSlider.AppendLine(image);
                }

                // Closes '#slider'. The caption divs go after it, inside slider-wrapper, so they
                // are not treated as slides. The next two closes end slider-wrapper and wrapper.
                imagesForSlider.AppendLine(@"</div>");
                imagesForSlider.AppendLine(captionDivs.ToString());

                imagesForSlider.AppendLine("</div>");

                imagesForSlider.AppendLine("</div>");

                writer.Write(imagesForSlider.ToString());
            }
            else
            {
                writer.Write(string.Format("<font style=\"color: red;\">{0}</font>", licenseKey));
                writer.Write(SLStrings.ConfigMessage.Replace("%controlId%", Parent.ID));
            }
        }

        /// <summary>
        /// Fills the macro values from this picture and expands the template. Replace HTML-encodes
        /// the field values, while the template's own HTML is kept. The div width matches the
        /// slider width.
        /// </summary>
        private void AppendCaption(StringBuilder captions, SPListItem picture, string captionID)
        {
            macrosProcessor.InitializeMacros(picture);
            string caption = macrosProcessor.Replace(settings.CaptionTemplate);

            captions.AppendLine(string.Format("<div id=\"{0}\" class=\"nivo-html-caption\" style=\"width: {2}px;\">\r\n{1}\r\n</div>",
                captionID, caption, settings.Width));
        }

        /// <summary>
        /// For ImageItem, builds the list display form URL with the item ID and the URL-encoded
        /// RootFolder, e.g. "?ID=7&amp;RootFolder=%2fPics%2fSub". Otherwise the custom template is
        /// expanded with this item's macro values.
        /// </summary>
        private string CreateDisplayItemLink(SPListItem picture)
        {
            string link = "";
            if (settings.ImageUrlSource == SLImageUrlSource.ImageItem)
            {
                string rootFolder = GetRootFolderString();
                link = string.Format("{0}?ID={1}&RootFolder={2}",
                    list.Forms[PAGETYPE.PAGE_DISPLAYFORM].ServerRelativeUrl,
                    picture.ID,
                    HttpUtility.UrlEncode(rootFolder));
            }
            else
            {
                macrosProcessor.InitializeMacros(picture);
                link = macrosProcessor.Replace(settings.ImageCustomUrlTemplate);
            }
            return link;
        }

        /// <summary>
        /// The pause sent to the plugin adds the animation time; the defaults 3000 + 500 give
        /// pauseTime 3500. Effect is written by enum name, e.g. 'random'. The opacity uses the
        /// invariant culture, so 0.8 stays "0.8" and never becomes "0,8".
        /// </summary>
        private void RegisterSliderScript()
        {
            string afterLoad = CreateLocationScriptPart();

            string script = "<script type=\"text/javascript\">\r\n" +
                "$(window).load(function () {\r\n" +
                "$('#slider').nivoSlider({\r\n" +
                "animSpeed: " + settings.AnimationSpeed + ",\r\n" +
                "pauseTime: " + (settings.PauseTime + settings.AnimationSpeed) + ",\r\n" +
                "effect: '" + settings.Effect + "', \r\n" +
                "directionNav: " + Utilities.toJsBoolean(settings.ShowNavButtons) + ", \r\n" +
                "directionNavHide: " + Utilities.toJsBoolean(settings.ShowNavOnHover) + ",\r\n" +
                "controlNav: " + Utilities.toJsBoolean(settings.ShowControlButtons) + ", \r\n" +
                "keyboardNav: " + Utilities.toJsBoolean(settings.EnableKeyboardNav) + ", \r\n" +
                "pauseOnHover: " + Utilities.toJsBoolean(settings.PauseOnMouseHover) + ", \r\n" +
                "manualAdvance: " + Utilities.toJsBoolean(settings.ForceManualTransitions) + ",\r\n" +
                "captionOpacity: " + settings.CaptionOpacity.ToString(CultureInfo.InvariantCulture) + ", \r\n" +
                "afterLoad: function () {\r\n" +
                afterLoad +
                "}\r\n" +
                "});\r\n" +
                "});\r\n" +
                "</script>\r\n";

            // The block is registered once per page under the control type and the "slider" key.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "slider", script, false);
        }

        /// <summary>
        /// Returns jQuery that moves .nivo-controlNav once the slider has loaded, or nothing when
        /// control buttons are hidden. Outside placements shift the buttons by their height and pad
        /// '#wrapper' by the same amount. The bottom cases add 10px, so a 20px bar gets bottom
        /// -30px and padding-bottom 30px. Centre cases set left 50% with a negative margin of half
        /// the width.
        /// </summary>
        private string CreateLocationScriptPart()
        {
            if (!settings.ShowControlButtons)
            {
                return string.Empty;
            }
            StringBuilder location = new StringBuilder();

            location.AppendLine(@"var controlNav = $('.nivo-controlNav');");
            location.AppendLine(@"var wrapper = $('#wrapper');");

            // TopLeftInside has no case, so only the two variable lines are emitted and the
            // buttons keep their stylesheet position.
            switch (settings.ControlButtonLocation)
            {
                case SLLocation.TopRightInside:
                    location.AppendLine("controlNav.css('right', '0px');");
                    break;
                case SLLocation.TopCenterInside:
                    location.AppendLine("controlNav.css('left', '50%');");
                    location.AppendLine("controlNav.css('margin-left', (0 - (controlNav.width() / 2)));");
                    break;
                case SLLocation.BottomRightInside:
                    location.AppendLine("controlNav.css('bottom', '0px');");
                    location.AppendLine("controlNav.css('right', '0px');");
                    break;
                case SLLocation.BottomLeftInside:
                    location.AppendLine("controlNav.css('bottom', '0px');");
                    break;
                case SLLocation.BottomCenterInside:
                    location.AppendLine("controlNav.css('bottom', '0px');");
                    location.AppendLine("controlNav.css('left', '50%');");
                    location.AppendLine("controlNav.css('margin-left', (0 - (controlNav.width() / 2)));");
                    break;
                case SLLocation.TopRightOutside:
                    location.AppendLine("var ctrNavHeight = controlNav.height();");
                    location.AppendLine("controlNav.css('top', -ctrNavHeight + 'px');");
                    location.AppendLine("controlNav.css('right', '0px');");
                    location.AppendLine("wrapper.css('padding-top', controlNav.height() + 'px');");
                    break;
                case SLLocation.TopLeftOutside:
                    location.AppendLine("var ctrNavHeight = controlNav.height();");
                    location.AppendLine("controlNav.css('top', -ctrNavHeight + 'px');");
                    location.AppendLine("wrapper.css('padding-top', controlNav.height() + 'px');");
                    break;
                case SLLocation.TopCenterOutside:
                    location.AppendLine("var ctrNavHeight = controlNav.height();");
                    location.AppendLine("wrapper.css('padding-top', ctrNavHeight + 'px');");
                    location.AppendLine("controlNav.css('top', -ctrNavHeight + 'px');");
                    location.AppendLine("controlNav.css('left', '50%');");
                    location.AppendLine("controlNav.css('margin-left', (0 - (controlNav.width() / 2)));");
                    break;
                case SLLocation.BottomRightOutside:
                    location.AppendLine("var ctrNavHeight = controlNav.height() + 10;");
                    location.AppendLine("controlNav.css('bottom', -ctrNavHeight + 'px');");
                    location.AppendLine("controlNav.css('right', '0px');");
                    location.AppendLine("wrapper.css('padding-bottom', controlNav.height() + 10 + 'px');");
                    break;
                case SLLocation.BottomLeftOutside:
                    location.AppendLine("var ctrNavHeight = controlNav.height() + 10;");
                    location.AppendLine("controlNav.css('bottom', -ctrNavHeight + 'px');");
                    location.AppendLine("wrapper.css('padding-bottom', controlNav.height() + 10 + 'px');");
                    break;
                case SLLocation.BottomCenterOutside:
                    location.AppendLine("var ctrNavHeight = controlNav.height() + 10;");
                    location.AppendLine("controlNav.css('bottom', -ctrNavHeight + 'px');");
                    location.AppendLine("controlNav.css('left', '50%');");
                    location.AppendLine("controlNav.css('margin-left', (0 - (controlNav.width() / 2)));");
                    location.AppendLine("wrapper.css('padding-bottom', controlNav.height() + 10 + 'px');");
                    break;
            }
            return location.ToString();
        }

        /// <summary>
        /// Current-folder mode queries the RootFolder subfolder, or the list root when the
        /// parameter is absent because Folder stays null. The other mode uses a recursive scope
        /// over all folders. In both modes items are ordered by Created, oldest first.
        /// </summary>
        private SPListItemCollection GetItems()
        {
            SPQuery itemsQuery = new SPQuery();
            if (settings.IncludeRule == SLIncludeRule.IncludeOnlyCurrentFolder)
            {
                string rootFolder = GetRootFolderString();
                SPFolder rootFolderItem = null;
                if (!string.IsNullOrEmpty(rootFolder))
                {
                    rootFolderItem = list.RootFolder.SubFolders[rootFolder];
                }

                itemsQuery.Folder = rootFolderItem;
            }
            else
            {
                itemsQuery.ViewAttributes = "Scope=\"Recursive\"";
            }
            itemsQuery.Query = @"<OrderBy><FieldRef Name='Created' Ascending='ASC'></FieldRef></OrderBy>";
            return list.GetItems(itemsQuery);
        }

        /// <summary>
        /// Reads the RootFolder query parameter from the pictures list URL. ParseQueryString
        /// decodes it, so "?RootFolder=%2fPics%2fSub" yields "/Pics/Sub". The URL must be absolute,
        /// since the Uri constructor throws on relative or null strings.
        /// </summary>
        private string GetRootFolderString()
        {
            Uri picturesUri = new Uri(settings.PicturesListUrl);
            NameValueCollection queryParams = HttpUtility.ParseQueryString(picturesUri.Query);
            string rootFolder = queryParams.Get("RootFolder");
            // A missing parameter comes back from Get as null and is normalised to an empty
            // string.
            if (string.IsNullOrEmpty(rootFolder))
            {
                return string.Empty;
            }
            else
            {
                return rootFolder;
            }
        }
    }
}
