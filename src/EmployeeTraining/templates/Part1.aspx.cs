using System;
using System.Data;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using SoftArtisans.OfficeWriter.PowerPointWriter;

namespace EmployeeTraining.templates
{
    public partial class Part1 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void RunReport_Click(object sender, EventArgs e)
        {
            //Step 1 - Open an OfficeWriter PowerPointTemplate file
            try
            {
                //Open the template
                using (PowerPointTemplate ppt = new PowerPointTemplate())
                {
                    // Unlike Part3, this opens the file directly, because no slides are copied
                    // before binding.
                    ppt.Open(Page.MapPath("/templates/part1_template.pptx"));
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
                    // The two values are matched to the tags by position, so Name takes the first
                    // value and Team the second.
                    ppt.BindData(header, tags, "Employee", dataBindingProperties);

                    //Use GetCSVData to return a datatable of the file specified
                    DataTable dt = GetCSVData(Page.MapPath("/data/Team.csv"));
                    ppt.BindData(dt, "Team", dataBindingProperties);

                    //Process and stream out the pptx to the browser
                    ppt.Process();
                    // The deck is produced only after Process has run; Save then streams it to the
                    // browser instead of writing it to disk.
                    ppt.Save(Response, "Part1_Output.pptx", false);
                }
            }
            catch (Exception ex)
            {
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
            // The adapter is disposed when the block ends, which releases the file once the
            // DataTable has been built.
            using (GenericParsing.GenericParserAdapter gp = new GenericParsing.GenericParserAdapter(csvFileName))
            {
                gp.ColumnDelimiter = ',';
                // With a header row, a file that holds only headers gives a table with no rows.
                gp.FirstRowHasHeader = true;
                return gp.GetDataTable();
            }
        }
    }
}
