namespace EmployeeTraining
{
  public partial class Part2
  {
    protected global::System.Web.UI.WebControls.Button RunReport;

    protected global::System.Web.UI.WebControls.Label ErrorLabel;
  }
}
