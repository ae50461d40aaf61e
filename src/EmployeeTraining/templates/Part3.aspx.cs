using System;
using System.Data;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using SoftArtisans.OfficeWriter.PowerPointWriter;

namespace EmployeeTraining.templates
{
  public partial class Part3 : System.Web.UI.Page
  {
    protected void Page_Load(object sender, EventArgs e) { }

    protected void RunReport_Click(object sender, EventArgs e)
    {
      //Step 1 - Open an OfficeWriter PowerPointTemplate file
      //Since we'll be using multiple templates, we'll create an instance of PowerPointApplication and use it to open a PowerPointTemplate
      try
      {
        //Create a PowerPointApplication object
        PowerPointApplication oPowerPointApplication = new PowerPointApplication();

        //Load our PowerPoint template
        Presentation oPresentation = oPowerPointApplication.Open(Page.MapPath("/templates/part3_template.pptx"));
        // Slide index 7 is the slide used as the pattern for the per-department slides; the three
        // copies are appended after it, giving four slides bound below as Slide 7 to 10.
        Slide oSlide = oPresentation.Slides[7];
        // Passing Slides.Count as the position appends each copy at the end, so the count grows by
        // one after every call and each copy lands after the previous one.
        oPresentation.Slides.CopySlide(oSlide, oPresentation.Slides.Count);
        oPresentation.Slides.CopySlide(oSlide, oPresentation.Slides.Count);
        oPresentation.Slides.CopySlide(oSlide, oPresentation.Slides.Count);

        //Open the template
        using (PowerPointTemplate ppt = new PowerPointTemplate())
        {
          // The template is opened on the presentation already changed in memory, so the copied
          // slides are part of what gets bound and saved; opening the file path instead would lose
          // them.
          ppt.Open(oPowerPointApplication, oPresentation);

          //Step 2 - Bind the data to the template's tags
          //Create the PowerPointDataBindingProperties object
          DataBindingProperties dataBindingProperties = ppt.CreateDataBindingProperties();

          //A list of values for each tag
          string[] tags = new string[] { "Logo" };
          byte[] itemImage = File.ReadAllBytes(Page.MapPath("/data/logo.png"));
          object[] values = new object[] { itemImage };

          //Once you created the arrays, you send them into BindData
          ppt.BindData(values, tags, "Company", dataBindingProperties);

          //If you only want to bind one set of data as opposed to creating an array, 
          //you can create a DataTable or a datatable
          tags = new string[] { "Name", "Team" };
          object[] header = new object[] { "Dana Fielding", "Development" };
          ppt.BindData(header, tags, "Employee", dataBindingProperties);

          //Use GetCSVData to return a datatable of the file specified
          DataTable dt = GetCSVData(Page.MapPath("/data/Team.csv"));
          ppt.BindData(dt, "Team", dataBindingProperties);

          //Bind more data to the same slide, specifically the companyhistory and products bullets
          //Set the starting slide and number of rows 
          DataTable dtBullet = GetCSVData(Page.MapPath("/data/CompanyHistory.csv"));
          // This setting stays on the shared properties object, so the later Department and
          // TrainingItems binds that reuse it also get at most 8 rows per slide.
          dataBindingProperties.MaxRowsPerSlide = 8;
          ppt.BindData(dtBullet, "CompanyHistory", dataBindingProperties);

          //Products
          DataTable dtProducts = GetCSVData(Page.MapPath("/data/Products.csv"));
          // Products gets its own properties object so its limit of 2 rows per slide does not
          // overwrite the limit of 8 still held by the shared object.
          DataBindingProperties newDataBindingProps = ppt.CreateDataBindingProperties();
          newDataBindingProps.MaxRowsPerSlide = 2;
          ppt.BindData(dtProducts, "Products", newDataBindingProps);

          //The slides we are pulling in have to be individually tagged for each Department but all have the 
          //same <TrainingItem> tag. We need to give the new slide to pull the data from first. There is 
          //<Department> tag that need to be populated also
          tags = new string[] { "TrainingItem" };
          header = new object[] { "Team Members" };

          DataTable teamMembers = GetCSVData(Page.MapPath("/data/TeamMembers.csv"));
          // Setting Slide limits the following Department and TrainingItems binds to that one
          // slide, since every copied slide carries the same tag names.
          dataBindingProperties.Slide = 7;
          ppt.BindData(header, tags, "Department", dataBindingProperties);
          // The header and the table are bound to the same slide number, so these two calls must
          // follow the Slide assignment and come before it changes again.
          ppt.BindData(teamMembers, "TrainingItems", dataBindingProperties);

          //Since slides 8-10 require the same tags but will have unique Departments and data from Agile.csv, we'll do it here
          header = new object[] { "Agile Development / Scrum" };
          DataTable agile = GetCSVData(Page.MapPath("/data/Agile.csv"));
          dataBindingProperties.Slide = 8;
          ppt.BindData(header, tags, "Department", dataBindingProperties);
          ppt.BindData(agile, "TrainingItems", dataBindingProperties);

          //Now that the resources slide is next, we'll update the data attached to each tag and push out the report
          header = new object[] { "Resources and Utilities" };
          DataTable resources = GetCSVData(Page.MapPath("/data/Resources.csv"));
          dataBindingProperties.Slide = 9;
          ppt.BindData(header, tags, "Department", dataBindingProperties);
          ppt.BindData(resources, "TrainingItems", dataBindingProperties);

          //This should be the last report
          header = new object[] { "Expectations" };
          DataTable expectations = GetCSVData(Page.MapPath("/data/Expectations.csv"));
          dataBindingProperties.Slide = 10;
          ppt.BindData(header, tags, "Department", dataBindingProperties);
          ppt.BindData(expectations, "TrainingItems", dataBindingProperties);

          //Process and stream out the pptx to the browser
          ppt.Process();
          // Save writes the deck into the HTTP response as a download named here; any page output
          // after this point would mix with the file.
          ppt.Save(Response, "part3_OutPut.pptx", false);
        }
      }
      catch (Exception ex)
      {
        // The label stays hidden unless an exception is caught, so a successful run shows nothing
        // and sends only the file.
        ErrorLabel.Visible = true;
        //This error message is returned when you have not installed OfficeWriter
        if (ex.Message.Contains("General license key exception"))
        {
          // The license failure is recognised only by this text inside the exception message; any
          // other wording falls through to showing the raw message.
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

    /// <summary>
    /// Reads a comma-separated file whose first row holds the column names; those names become the
    /// DataTable columns that the template fields are matched against.
    /// </summary>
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
