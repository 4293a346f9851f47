<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="default.aspx.cs" Inherits="RSSEmbedServerSide._default" %>
<!DOCTYPE html>
<html>
<head><title>RSS Feed</title></head>
<body>
    <form id="form1" runat="server">
        <asp:Literal ID="litRSSFeed" runat="server" />
    </form>
</body>
</html>
