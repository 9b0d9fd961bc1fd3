<%@ Page Language="C#" %>
<%@ Register TagPrefix="sl" Namespace="Dorririo.SharePoint.ImageSliderUP" Assembly="Dorririo.SharePoint.ImageSliderUP" %>
<%@ Register TagPrefix="sp" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Import Namespace="System.IO" %>
<script runat="server">
    // Does SharePoint's part for the slider web part: keeps its personalized settings in a file.
    string SettingsFile
    {
        get { return Server.MapPath("~/App_Data/" + slider1.ID + ".xml"); }
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        if (File.Exists(SettingsFile))
        {
            slider1.WebPartXmlSettings = File.ReadAllText(SettingsFile);
        }
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>ImageSliderUP example</title>
</head>
<body>
    <form id="form1" runat="server">
        <sp:SPWebPartManager ID="webPartManager" runat="server" />
        <sl:SLSlider ID="slider1" runat="server" />
    </form>
</body>
</html>
