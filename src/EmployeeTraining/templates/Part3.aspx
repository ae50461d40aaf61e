<%@ Page Language="C#" CodeBehind="Part3.aspx.cs" Inherits="EmployeeTraining.templates.Part3" %>
<!DOCTYPE html>
<html>
<head><title>Employee Training</title></head>
<body>
  <form id="form1" runat="server">
    <p>Part 2, then the training material and one slide for each department.</p>
    <asp:Button ID="RunReport" runat="server" Text="Run report" OnClick="RunReport_Click" />
    <asp:Label ID="ErrorLabel" runat="server" Visible="false" />
  </form>
</body>
</html>
