<%@ Page Language="C#" CodeBehind="Default.aspx.cs" Inherits="EmployeeTraining.Default" %>
<!DOCTYPE html>
<html>
<head><title>Employee Training</title></head>
<body>
  <h1>Employee Training</h1>
  <ul>
    <li><a href="templates/Part1.aspx">Part 1</a></li>
    <li><a href="Part2.aspx">Part 2</a></li>
    <li><a href="templates/Part3.aspx">Part 3</a></li>
  </ul>
</body>
</html>
