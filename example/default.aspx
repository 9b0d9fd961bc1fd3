<%@ Page Language="C#" %>
<%@ Register TagPrefix="sl" Namespace="Dorririo.SharePoint.ImageSliderUP" Assembly="Dorririo.SharePoint.ImageSliderUP" %>
<%@ Register TagPrefix="sp" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="Microsoft.SharePoint.WebPartPages" %>
<script runat="server">
    // Does SharePoint's part for the slider web part: keeps its personalized settings in a file,
    // shows its title bar with its menu, and in edit mode its tool pane with Apply and OK.
    ToolPart[] toolParts;

    string SettingsFile
    {
        get { return Server.MapPath("~/App_Data/" + slider1.ID + ".xml"); }
    }

    // "apply" or "save" when the tool pane's Apply or OK was pressed for the slider.
    string ToolPaneButton
    {
        get { return Request.Form["MSOTlPn_SelectedWpId"] == slider1.ID ? Request.Form["MSOTlPn_Button"] ?? "" : ""; }
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        if (File.Exists(SettingsFile))
        {
            slider1.WebPartXmlSettings = File.ReadAllText(SettingsFile);
        }
        if (Request.QueryString["edit"] == "1" || ToolPaneButton != "")
        {
            webPartManager.SelectedWebPart = slider1;
            form1.Action = "default.aspx";
            toolPane.Visible = true;
            toolParts = slider1.GetToolParts();
            for (int i = 0; i < toolParts.Length; i++)
            {
                toolParts[i].ID = "ToolPart" + i;
                string open = toolParts[i].ChromeState == System.Web.UI.WebControls.WebParts.PartChromeState.Minimized ? "" : " open";
                toolPaneParts.Controls.Add(new LiteralControl(string.Format("<details{0}><summary>{1}</summary>", open, HttpUtility.HtmlEncode(toolParts[i].Title))));
                toolPaneParts.Controls.Add(toolParts[i]);
                toolPaneParts.Controls.Add(new LiteralControl("</details>"));
            }
        }
    }

    protected override void OnLoadComplete(EventArgs e)
    {
        base.OnLoadComplete(e);
        if (ToolPaneButton == "apply" || ToolPaneButton == "save")
        {
            foreach (ToolPart part in toolParts)
            {
                part.ApplyChanges();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllText(SettingsFile, slider1.WebPartXmlSettings);
            toolPane.Visible = ToolPaneButton == "apply";
        }
    }

    // No indentation: Mono writes it into a multi-line box's text, and the browser posts it back.
    protected override HtmlTextWriter CreateHtmlTextWriter(TextWriter tw)
    {
        return new HtmlTextWriter(tw, "");
    }

    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        slider1.CreateWebPartMenu();
        foreach (Microsoft.SharePoint.WebPartPages.MenuItem item in slider1.WebPartMenu.MenuItems)
        {
            webPartMenu.Controls.Add(new LiteralControl(string.Format("{0}<a href=\"#\" onclick=\"{1} return false;\">{2}</a>",
                item.BeginSection ? " | " : " ", HttpUtility.HtmlAttributeEncode(item.ClientOnClickScript), HttpUtility.HtmlEncode(item.Text))));
        }
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>ImageSliderUP example</title>
    <!-- The web part menu's items call showModalDialog, which only Internet Explorer has. -->
    <script>if (!window.showModalDialog) window.showModalDialog = function (url) { window.open(url); };</script>
</head>
<body>
    <form id="form1" runat="server">
        <sp:SPWebPartManager ID="webPartManager" runat="server" />
        <table>
            <tr>
                <td style="vertical-align: top;">
                    <div class="ms-WPHeader">
                        <b>Image Slider</b> <a href="default.aspx?edit=1">Edit</a><asp:PlaceHolder ID="webPartMenu" runat="server" />
                    </div>
                    <sl:SLSlider ID="slider1" runat="server" />
                </td>
                <td style="vertical-align: top;">
                    <asp:Panel ID="toolPane" runat="server" Visible="false" Width="420px">
                        <asp:PlaceHolder ID="toolPaneParts" runat="server" />
                        <input type="hidden" name="MSOTlPn_SelectedWpId" value="slider1" />
                        <button type="submit" name="MSOTlPn_Button" value="apply">Apply</button>
                        <button type="submit" name="MSOTlPn_Button" value="save">OK</button>
                    </asp:Panel>
                </td>
            </tr>
        </table>
    </form>
</body>
</html>
