<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head>
    <title>About Dorririo Image Rotator</title>
</head>
<body>
    <h3>About Dorririo Image Rotator</h3>
    <p>Version <%= HttpUtility.HtmlEncode(Request.QueryString["v"]) %></p>
    <p><%= HttpUtility.HtmlEncode(Request.QueryString["t"]) %></p>
</body>
</html>
