<%@ Page Language="C#" CodeBehind="Part2.aspx.cs" Inherits="EmployeeTraining.Part2" %>
<!DOCTYPE html>
<html>
<head><title>Employee Training</title></head>
<body>
  <form id="form1" runat="server">
    <p>Part 1, then the company history and the products.</p>
    <asp:Button ID="RunReport" runat="server" Text="Run report" OnClick="RunReport_Click" />
    <asp:Label ID="ErrorLabel" runat="server" Visible="false" />
  </form>
</body>
</html>
