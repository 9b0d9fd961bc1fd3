// Stand-in for SharePoint, which is not on these machines: the web part base class with its tool
// parts and menu, and the page's web part manager. Mono's System.Web has no WebPartManager type, so
// the manager here stands alone and the web part's WebPartManager member hides the base class's.
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        private WebPartMenu webPartMenu;

        public bool UseDefaultStyles { get; set; }

        /// <summary>
        /// Mono's WebPart leaves Direction unimplemented, and a Panel reads it while rendering.
        /// </summary>
        public override ContentDirection Direction { get; set; }

        public WebPartMenu WebPartMenu
        {
            get
            {
                if (webPartMenu == null)
                {
                    webPartMenu = new WebPartMenu();
                }
                return webPartMenu;
            }
        }

        /// <summary>
        /// The page's web part manager; null on a page that has none.
        /// </summary>
        protected new SPWebPartManager WebPartManager
        {
            get { return Page == null ? null : SPWebPartManager.GetCurrentWebPartManager(Page); }
        }

        /// <summary>
        /// The parts of the tool pane that edits this web part.
        /// </summary>
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart(), new CustomPropertyToolPart() };
        }

        /// <summary>
        /// Fills WebPartMenu before the host shows it.
        /// </summary>
        public virtual void CreateWebPartMenu()
        {
        }
    }

    /// <summary>
    /// The page's web part manager: the host page holds one and sets the web part whose tool pane is open.
    /// </summary>
    public class SPWebPartManager : Control
    {
        public System.Web.UI.WebControls.WebParts.WebPart SelectedWebPart { get; set; }

        public static SPWebPartManager GetCurrentWebPartManager(Page page)
        {
            return page.Items[typeof(SPWebPartManager)] as SPWebPartManager;
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(SPWebPartManager)] = this;
        }
    }

    /// <summary>
    /// A part of the tool pane; the host calls ApplyChanges when Apply or OK is pressed.
    /// </summary>
    public abstract class ToolPart : Panel, INamingContainer
    {
        public string Title { get; set; }

        public PartChromeState ChromeState { get; set; }

        public virtual void ApplyChanges()
        {
        }
    }

    /// <summary>
    /// Plain stand-in for SharePoint's part that edits the common web part properties.
    /// </summary>
    public class WebPartToolPart : ToolPart
    {
        public WebPartToolPart()
        {
            Title = "Web Part";
        }
    }

    /// <summary>
    /// Plain stand-in for SharePoint's part that edits a web part's own browsable properties.
    /// </summary>
    public class CustomPropertyToolPart : ToolPart
    {
        public CustomPropertyToolPart()
        {
            Title = "Custom Properties";
        }
    }

    public class WebPartMenu
    {
        private readonly List<MenuItem> menuItems = new List<MenuItem>();

        public List<MenuItem> MenuItems
        {
            get { return menuItems; }
        }
    }

    public class MenuItem
    {
        public MenuItem(string text, string clientOnClickScript)
        {
            Text = text;
            ClientOnClickScript = clientOnClickScript;
        }

        public string Text { get; private set; }

        public string ClientOnClickScript { get; private set; }

        public bool BeginSection { get; set; }
    }
}
