using System;
using System.Data;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using SoftArtisans.OfficeWriter.PowerPointWriter;

namespace EmployeeTraining
{
  public partial class Part2 : System.Web.UI.Page
  {
    protected void Page_Load(object sender, EventArgs e) { }

    protected void RunReport_Click(object sender, EventArgs e)
    {
      //Step 1 - Open an OfficeWriter PowerPointTemplate file
      try
      {
        //Open the template
        using (PowerPointTemplate ppt = new PowerPointTemplate())
        {
          // Part2 adds bullet lists to the Part1 data but copies no slides, so every binding keeps
          // the template's own slides.
          ppt.Open(Page.MapPath("/templates/part2_template.pptx"));
          //Step 2 - Bind the data to the template's tags
          //Create the PowerPointDataBindingProperties object
          DataBindingProperties dataBindingProperties = ppt.CreateDataBindingProperties();

          //A list of values for each tag
          string[] tags = new string[] {
            "Logo"
          };
          byte[] itemImage = File.ReadAllBytes(Page.MapPath("/data/logo.png"));
          object[] values = new object[] { itemImage };

          //Once you created the arrays, you send them into BindData
          ppt.BindData(values, tags, "Company", dataBindingProperties);

          //If you only want to bind one set of data as opposed to creating an array, 
          //you can create a DataTable or a datatable
          tags = new string[] {
            "Name",
            "Team"
          };
          object[] header = new object[] { "Dana Fielding", "Development" };
          ppt.BindData(header, tags, "Employee", dataBindingProperties);

          //Use GetCSVData to return a datatable of the file specified
          DataTable dt = GetCSVData(Page.MapPath("/data/Team.csv"));
          ppt.BindData(dt, "Team", dataBindingProperties);

          //Bind more data to the same slide, specifically the companyhistory and products bullets
          //Set the starting slide and number of rows 
          DataTable dtBullet = GetCSVData(Page.MapPath("/data/CompanyHistory.csv"));
          // With 8 rows per slide, a CompanyHistory file of 20 rows is spread over 3 slides (8, 8
          // and 4 rows).
          dataBindingProperties.MaxRowsPerSlide = 8;

          //Bind the data to the ppt template
          ppt.BindData(dtBullet, "CompanyHistory", dataBindingProperties);

          //Products
          DataTable dtProducts = GetCSVData(Page.MapPath("/data/Products.csv"));
          // A second properties object keeps Products at 2 rows per slide while CompanyHistory
          // keeps its limit of 8; 5 product rows would need 3 slides.
          DataBindingProperties newDataBindingProps = ppt.CreateDataBindingProperties();
          newDataBindingProps.MaxRowsPerSlide = 2;

          //Bind the data to the ppt template
          ppt.BindData(dtProducts, "Products", newDataBindingProps);

          //Process and stream out the pptx to the browser
          ppt.Process();
          // Part2 follows the same sequence as Part1: Process must run before Save streams the
          // file to the browser.
          ppt.Save(Response, "Part2_Output.pptx", false);
        }
      }
      catch (Exception ex)
      {
        // Any failure, such as a missing CSV or logo file, also ends here and is shown on the
        // label.
        ErrorLabel.Visible = true;
        //This error message is returned when you have not installed OfficeWriter
        if (ex.Message.Contains("General license key exception"))
        {
          ErrorLabel.Text = "OfficeWriter does not appear to be installed on this machine. "
                          + "If you have not purchased OfficeWriter, you can download the evaluation "
                          + "version here: http://www.officewriter.com/officewriter-free-evaluation.aspx";
        }
        else
        {
          //If OfficeWriter is installed but there is another error that we didn't expect,
          //display the error message here
          ErrorLabel.Text = ex.Message;
        }
      }
    }

    private DataTable GetCSVData(string csvFileName)
    {
      using (GenericParsing.GenericParserAdapter gp = new GenericParsing.GenericParserAdapter(csvFileName))
      {
        gp.ColumnDelimiter = ',';
        gp.FirstRowHasHeader = true;
        return gp.GetDataTable();
      }
    }
  }
}
