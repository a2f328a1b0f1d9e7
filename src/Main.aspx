<%@ Page Language="C#" Inherits="TableEditor.Main" %>
<!DOCTYPE html>
<html>
<head>
    <title>Table Editor</title>
    <style>
        .button, .buttonSelected { display: inline-block; padding: 4px 12px; border: 1px solid #888; text-decoration: none; color: black; background: #eee; }
        .buttonSelected { background: #8bf; font-weight: bold; }
    </style>
</head>
<body>
    <form id="frmMain" runat="server">
        <asp:Repeater ID="rptTables" runat="server">
            <ItemTemplate>
                <a class="<%# Eval("Style") %>" href="Main.aspx?Vault=<%# HttpUtility.UrlEncode(Request.QueryString["Vault"]) %>&amp;Tables=<%# HttpUtility.UrlEncode(Request.QueryString["Tables"]) %>&amp;Table=<%# HttpUtility.UrlEncode((string)Eval("Name")) %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></a>
            </ItemTemplate>
        </asp:Repeater>
        <asp:GridView ID="gvData" runat="server" AutoGenerateColumns="true" />
    </form>
</body>
</html>
