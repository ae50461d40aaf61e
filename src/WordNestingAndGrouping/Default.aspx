<%@ Page Language="C#" MasterPageFile="~/Site1.Master" %>
<asp:Content ContentPlaceHolderID="DemoTitle" runat="server">Word Nesting and Grouping</asp:Content>
<asp:Content ContentPlaceHolderID="DemoBody" runat="server">Nested and grouped content shares the master page's layout.</asp:Content>
