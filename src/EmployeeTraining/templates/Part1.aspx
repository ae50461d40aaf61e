<%@ Page Language="C#" CodeBehind="Part1.aspx.cs" Inherits="EmployeeTraining.templates.Part1" %>
<!DOCTYPE html>
<html>
<head><title>Employee Training</title></head>
<body>
  <form id="form1" runat="server">
    <p>The employee, the company logo and the team.</p>
    <asp:Button ID="RunReport" runat="server" Text="Run report" OnClick="RunReport_Click" />
    <asp:Label ID="ErrorLabel" runat="server" Visible="false" />
  </form>
</body>
</html>
