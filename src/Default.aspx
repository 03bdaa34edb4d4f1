<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="VideoConverterSite._Default" %>
<html>
<body>
    <form id="form1" runat="server">
        New file name: <asp:TextBox ID="txtNewFileName" runat="server" />
        <asp:GridView ID="gvContainers" runat="server" AutoGenerateColumns="false"
            OnRowCommand="gvContainers_RowCommand" OnRowDeleting="gvContainers_RowDeleting"
            OnRowDataBound="gvContainers_RowDataBound">
            <Columns>
                <asp:TemplateField>
                    <ItemTemplate>
                        <asp:HyperLink ID="lnkUrl" runat="server" Text='<%# Eval("Uri") %>' />
                        <asp:Button runat="server" Text="Convert" CommandName="Convert" CommandArgument='<%# Eval("Uri") %>' />
                        <asp:Button runat="server" Text="Delete" CommandName="Delete" CommandArgument='<%# Eval("Uri") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
        <pre><asp:Literal ID="litResults" runat="server" /></pre>
    </form>
</body>
</html>
