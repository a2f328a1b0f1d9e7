<%@ Page Language="C#" Inherits="TableEditor.Main" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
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
        <input type="hidden" name="Updates" />
        <input type="button" value="Save" onclick="save()" />
    </form>
    <script>
        var grid = document.getElementById("gvData");

        function values(row, attribute)
        {
            var result = [];

            for (var j = 1; j < row.cells.length; j++)
            {
                var text = attribute ? row.cells[j].getAttribute(attribute) : row.cells[j].textContent;

                result.push(text == "\u00a0" ? "" : text);
            }

            return result;
        }

        for (var i = 1; grid && i < grid.rows.length; i++)
        {
            for (var j = 1; j < grid.rows[i].cells.length; j++)
            {
                grid.rows[i].cells[j].setAttribute("data-old", grid.rows[i].cells[j].textContent);
                grid.rows[i].cells[j].contentEditable = true;
                grid.rows[i].cells[j].onfocus = function ()
                {
                    if (this.textContent == "\u00a0")
                    {
                        this.textContent = "";
                    }
                };
            }
        }

        function save()
        {
            var updates = [];

            for (var i = 1; grid && i < grid.rows.length; i++)
            {
                var oldValues = values(grid.rows[i], "data-old").join("~~");
                var newValues = values(grid.rows[i]);

                if (newValues.join("~~") != oldValues)
                {
                    updates.push((grid.rows[i].cells[0].textContent == "*" ? "" : oldValues) + "~@~" + (newValues.join("") == "" ? "" : newValues.join("~~")));
                }
            }

            document.forms.frmMain.Updates.value = updates.join("~!~");
            document.forms.frmMain.submit();
        }
    </script>
</body>
</html>
