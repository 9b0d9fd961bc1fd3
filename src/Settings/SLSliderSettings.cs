using System;
using Microsoft.SharePoint.Administration;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Dorririo.SharePoint.ImageSliderUP.Handler;
using Dorririo.SharePoint.ImageSliderUP.Settings;
using Dorririo.SharePoint.ImageSliderUP.Licensing;
using Dorririo.SharePoint.ImageSliderUP.WebPartCode;

namespace Dorririo.SharePoint.ImageSliderUP.Settings
{
    /// <summary>
    /// The slider settings class. Contains all properties of
    /// the slider web part and the slider control.
    /// </summary>
    public class SLSliderSettings
    {
        /// <summary>
        /// Constant for default slider theme name.
        /// </summary>
        internal const string DEFAULT_THEME_NAME = "/_layouts/Dorririo/ImageSliderUP/css/themes/default/default.css";

        /// <summary>
        /// This must be an absolute URL. Its RootFolder query parameter selects the folder for the
        /// display link and for the current-folder rule.
        /// </summary>
        private string picturesListUrl;
        private SLIncludeRule includeRule;
        private int width;
        private int height;
        /// <summary>
        /// Gets or sets the slider effect.
        /// </summary>
        /// <value>The slider effect.</value>
        private SLSliderEffects effect;
        /// <summary>
        /// Gets or sets a value indicating whether to show navigation buttons.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if show navigation buttons; otherwise, <c>false</c>.
        /// </value>
        private bool showNavButtons;
        private string navArrowsPictureUrl;
        /// <summary>
        /// Gets or sets a value indicating whether having effect automatically on
        /// mouse hover.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if show navigation on hover; otherwise, <c>false</c>.
        /// </value>
        private bool showNavOnHover;
        /// <summary>
        /// Gets or sets a value indicating whether enable keyboard navigation.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if enable keyboard nav; otherwise, <c>false</c>.
        /// </value>
        private bool enableKeyboardNav;
        /// <summary>
        /// Gets or sets a value indicating whether show control buttons.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if show control buttons; otherwise, <c>false</c>.
        /// </value>
        private bool showControlButtons;
        private string controlBulletsPictureUrl;
        private bool controlButtonsAsLink;
        private string controlButtonsLinkClassName;
        private SLLocation controlButtonLocation;
        private bool linkImageToItem;
        private SLImageUrlSource imageUrlSource;
        private string imageCustomUrlTemplate;
        private bool linkCaptionToItem;
        /// <summary>
        /// Gets or sets a value indicating whether pause on mouse hover.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if pause on mouse hover; otherwise, <c>false</c>.
        /// </value>
        private bool pauseOnMouseHover;
        /// <summary>
        /// Gets or sets a value indicating whether transition must be preformed via manual.
        /// </summary>
        /// <value>
        ///     <c>true</c> if transition must be performed via manual; otherwise, <c>false</c>.
        /// </value>
        private bool forceManualTransitions;
        /// <summary>
        /// Gets or sets a value indicating whether show caption.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if show caption; otherwise, <c>false</c>.
        /// </value>
        private bool showCaption;
        private string captionTemplate;
        private decimal captionOpacity;
        private string captionFontColor;
        private string loadingPictureUrl;
        private string themeName;
        /// <summary>
        /// Both times are in milliseconds, and the slider script adds them together for its pause
        /// value.
        /// </summary>
        private int animationSpeed;
        private int pauseTime;
        /// <summary>
        /// This default is set at the field, so it survives deserialization when the element is
        /// absent.
        /// </summary>
        private string backgroundColor = "#FFFFFF";
        /// <summary>
        /// During rendering this object is mutated for each item to build the resize request URLs.
        /// </summary>
        private SLImageParameters imageParameters;
        private bool resizeImages;

        /// <summary>
        /// The color is read only when ResizeImages is set. It must be a form
        /// ColorTranslator.FromHtml accepts, such as #FFFFFF, or rendering shows the parse error.
        /// </summary>
        public string BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                backgroundColor = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SLSliderSettings"/> class.
        /// </summary>
        public SLSliderSettings()
        {
            // XmlSerializer calls this constructor first, so these defaults apply to every
            // property whose element is missing from the stored XML.
            IncludeRule = SLIncludeRule.IncludeOnlyCurrentFolder;
            Effect = SLSliderEffects.random;
            AnimationSpeed = 500;
            PauseTime = 3000;
            ShowNavButtons = true;
            ShowNavOnHover = true;
            EnableKeyboardNav = true;
            ShowControlButtons = true;
            ControlButtonLocation = SLLocation.BottomCenterOutside;
            ControlButtonsAsLink = false;
            ControlButtonsLinkClassName = "";
            PauseOnMouseHover = true;
            ForceManualTransitions = false;
            ShowCaption = false;
            // Author.name resolves to the uploading user's display name through the user-field
            // conversion.
            CaptionTemplate = "<b>Name:</b> <a href=\"[%EncodedAbsUrl%]\">[%Name%]</a><br><b>Title:</b> [%Title%]<br><b>Uploaded by:</b> [%Author.name%]";
            // The opacity runs from 0 to 1 and is written to script in invariant culture.
            CaptionOpacity = 0.8m;
            CaptionFontColor = "";
            ThemeName = DEFAULT_THEME_NAME;
            // Width and height are pixels. They go into the embedded style, and Width also sets
            // each caption div's width.
            Width = 300;
            Height = 150;
            resizeImages = true;
            imageParameters = new SLImageParameters();
            imageUrlSource = SLImageUrlSource.ImageItem;
            // By default the custom link is the item's encoded absolute URL.
            ImageCustomUrlTemplate = "[%EncodedAbsUrl%]";
        }

        /// <summary>
        /// Gets or sets the pictures list URL.
        /// </summary>
        /// <value>The pictures list URL.</value>
        public string PicturesListUrl
        {
            get { return picturesListUrl; }
            set { picturesListUrl = value; }
        }

        /// <summary>
        /// Gets or sets the include rule.
        /// </summary>
        /// <value>The include rule.</value>
        public SLIncludeRule IncludeRule
        {
            get { return includeRule; }
            set { includeRule = value; }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// The member name is written into the slider script as the effect option.
        /// </summary>
        public SLSliderEffects Effect
        {
            get { return effect; }
            set { effect = value; }
        }

        public bool ShowNavButtons
        {
            get { return showNavButtons; }
            set { showNavButtons = value; }
        }

        public string NavArrowsPictureUrl
        {
            get { return navArrowsPictureUrl; }
            set { navArrowsPictureUrl = value; }
        }
        public bool ShowNavOnHover
        {
            get { return showNavOnHover; }
            set { showNavOnHover = value; }
        }
        public bool EnableKeyboardNav
        {
            get { return enableKeyboardNav; }
            set { enableKeyboardNav = value; }
        }
        public bool ShowControlButtons
        {
            get { return showControlButtons; }
            set { showControlButtons = value; }
        }
        public string ControlBulletsPictureUrl
        {
            get { return controlBulletsPictureUrl; }
            set { controlBulletsPictureUrl = value; }
        }
        public bool ControlButtonsAsLink
        {
            get { return controlButtonsAsLink; }
            set { controlButtonsAsLink = value; }
        }
        public string ControlButtonsLinkClassName
        {
            get { return controlButtonsLinkClassName; }
            set { controlButtonsLinkClassName = value; }
        }

        public SLLocation ControlButtonLocation
        {
            get { return controlButtonLocation; }
            set { controlButtonLocation = value; }
        }

        public bool LinkImageToItem
        {
            get { return linkImageToItem; }
            set { linkImageToItem = value; }
        }

        /// <summary>
        /// This chooses the link target, and it also decides whether the custom URL template's
        /// macros are extracted.
        /// </summary>
        public SLImageUrlSource ImageUrlSource
        {
            get
            {
                return imageUrlSource;
            }
            set
            {
                imageUrlSource = value;
            }
        }

        public string ImageCustomUrlTemplate
        {
            get
            {
                return imageCustomUrlTemplate;
            }
            set
            {
                imageCustomUrlTemplate = value;
            }
        }
        public bool LinkCaptionToItem
        {
            get { return linkCaptionToItem; }
            set { linkCaptionToItem = value; }
        }

        public bool PauseOnMouseHover
        {
            get { return pauseOnMouseHover; }
            set { pauseOnMouseHover = value; }
        }
        public bool ForceManualTransitions
        {
            get { return forceManualTransitions; }
            set { forceManualTransitions = value; }
        }

        public bool ShowCaption
        {
            get { return showCaption; }
            set { showCaption = value; }
        }
        public string CaptionTemplate
        {
            get { return captionTemplate; }
            set { captionTemplate = value; }
        }
        public decimal CaptionOpacity
        {
            get { return captionOpacity; }
            set { captionOpacity = value; }
        }
        public string CaptionFontColor
        {
            get { return captionFontColor; }
            set { captionFontColor = value; }
        }
        public string LoadingPictureUrl
        {
            get { return loadingPictureUrl; }
            set { loadingPictureUrl = value; }
        }
        public string ThemeName
        {
            get { return themeName; }
            set { themeName = value; }
        }
        public int AnimationSpeed
        {
            get { return animationSpeed; }
            set { animationSpeed = value; }
        }
        public int PauseTime
        {
            get { return pauseTime; }
            set { pauseTime = value; }
        }
        public bool ResizeImages
        {
            get { return resizeImages; }
            set { resizeImages = value; }
        }
        public SLImageParameters ImageParameters
        {
            get { return imageParameters; }
            set { imageParameters = value; }
        }

        /// <summary>
        /// Convert slider settings object to XML string.
        /// </summary>
        /// <param name="settings">The slider settings object.</param>
        /// <returns>The XML string</returns>
        public static string ToXmlString(SLSliderSettings settings)
        {
            // StringWriter reports UTF-16, so the XML declaration written here names utf-16.
            StringWriter writer = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(writer);
            XmlSerializer serializer = new XmlSerializer(typeof(SLSliderSettings));
            serializer.Serialize(xmlWriter, settings);

            return writer.ToString();
        }

        /// <summary>
        /// Constructs slider settings object from specified XML.
        /// </summary>
        /// <param name="xml">The XML string.</param>
        /// <returns>The slider settings object.</returns>
        public static SLSliderSettings FromXmlString(string xml)
        {
            SLSliderSettings settings = new SLSliderSettings();
            XmlSerializer serializer = new XmlSerializer(typeof(SLSliderSettings));
            StringReader reader = new StringReader(xml);
            XmlTextReader xmlReader = new XmlTextReader(reader);
            // Any DTD is rejected, and a null resolver stops external resources from being fetched
            // during parsing.
            xmlReader.DtdProcessing = DtdProcessing.Prohibit;
            xmlReader.XmlResolver = null;
            // Malformed XML throws InvalidOperationException. Elements absent from the XML keep
            // the constructor defaults.
            settings = (SLSliderSettings)serializer.Deserialize(xmlReader);
            return settings;
        }
    }
}
