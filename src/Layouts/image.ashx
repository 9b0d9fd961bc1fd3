<%@ WebHandler Language="C#" Class="Dorririo.SharePoint.ImageSliderUP.Handler.SLImage" %>
