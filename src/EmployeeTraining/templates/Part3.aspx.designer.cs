namespace EmployeeTraining.templates
{
  public partial class Part3
  {
    protected global::System.Web.UI.WebControls.Button RunReport;

    protected global::System.Web.UI.WebControls.Label ErrorLabel;
  }
}
