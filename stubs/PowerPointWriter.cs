// Working replacement of the outside presentation-template library that the report pages call,
// which no registry serves here. It holds only the members the pages call and works on real .pptx
// files (a zip of XML parts) with System.IO.Compression and System.Xml.Linq.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

namespace SoftArtisans.OfficeWriter.PowerPointWriter
{
  public class PowerPointApplication
  {
    /// <summary>
    /// Loads a .pptx into memory.
    /// </summary>
    public Presentation Open(string fileName)
    {
      return new Presentation(File.ReadAllBytes(fileName));
    }
  }

  public class Presentation
  {
    internal static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
    internal static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
    internal static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    internal static readonly XNamespace Types = "http://schemas.openxmlformats.org/package/2006/content-types";
    internal const string Rels = "ppt/_rels/presentation.xml.rels";

    // The package's parts by name, in the order they stand in the zip.
    internal readonly Dictionary<string, byte[]> Parts = new Dictionary<string, byte[]>();

    internal Presentation(byte[] file)
    {
      using (ZipArchive zip = new ZipArchive(new MemoryStream(file)))
      {
        foreach (ZipArchiveEntry entry in zip.Entries)
        {
          using (Stream stream = entry.Open())
          using (MemoryStream part = new MemoryStream())
          {
            stream.CopyTo(part);
            Parts[entry.FullName] = part.ToArray();
          }
        }
      }
      Slides = new SlideCollection(this);
    }

    public SlideCollection Slides { get; private set; }

    internal XDocument Load(string part)
    {
      return XDocument.Load(new MemoryStream(Parts[part]), LoadOptions.PreserveWhitespace);
    }

    internal void Store(string part, XDocument document)
    {
      MemoryStream stream = new MemoryStream();
      document.Save(stream, SaveOptions.DisableFormatting);
      Parts[part] = stream.ToArray();
    }

    // The relationships part of a part, such as ppt/slides/_rels/slide1.xml.rels.
    internal static string RelsOf(string part)
    {
      int slash = part.LastIndexOf('/');
      return part.Substring(0, slash) + "/_rels" + part.Substring(slash) + ".rels";
    }

    internal byte[] ToArray()
    {
      MemoryStream file = new MemoryStream();
      using (ZipArchive zip = new ZipArchive(file, ZipArchiveMode.Create, true))
      {
        foreach (KeyValuePair<string, byte[]> part in Parts)
        {
          using (Stream stream = zip.CreateEntry(part.Key).Open())
          {
            stream.Write(part.Value, 0, part.Value.Length);
          }
        }
      }
      return file.ToArray();
    }
  }

  public class Slide
  {
    internal Slide(string part)
    {
      Part = part;
    }

    // The name of the slide's part, such as ppt/slides/slide1.xml.
    internal string Part { get; private set; }
  }

  public class SlideCollection
  {
    private readonly Presentation presentation;

    internal SlideCollection(Presentation presentation)
    {
      this.presentation = presentation;
    }

    public Slide this[int index]
    {
      get { return new Slide(Parts()[index]); }
    }

    public int Count
    {
      get { return Parts().Count; }
    }

    /// <summary>
    /// Inserts a copy of the slide at the position.
    /// </summary>
    public void CopySlide(Slide slide, int position)
    {
      Insert(slide.Part, position);
    }

    // The slide parts in the order of the presentation's slide list.
    internal List<string> Parts()
    {
      XDocument rels = presentation.Load(Presentation.Rels);
      return presentation.Load("ppt/presentation.xml").Descendants(Presentation.P + "sldId")
        .Select(id => (string)rels.Root.Elements()
          .First(r => (string)r.Attribute("Id") == (string)id.Attribute(Presentation.R + "id")).Attribute("Target"))
        .Select(target => target.StartsWith("/") ? target.Substring(1) : "ppt/" + target)
        .ToList();
    }

    // Copies the slide's part, its relationships and its content type, enters the copy in the
    // slide list at the position and returns the copy's part name.
    internal string Insert(string source, int position)
    {
      int number = 1;
      while (presentation.Parts.ContainsKey("ppt/slides/slide" + number + ".xml"))
      {
        number++;
      }
      string part = "ppt/slides/slide" + number + ".xml";
      presentation.Parts[part] = presentation.Parts[source];
      if (presentation.Parts.ContainsKey(Presentation.RelsOf(source)))
      {
        // A notes slide belongs to one slide only, so the copy goes without it.
        XDocument slideRels = presentation.Load(Presentation.RelsOf(source));
        slideRels.Root.Elements().Where(r => ((string)r.Attribute("Type")).EndsWith("/notesSlide")).Remove();
        presentation.Store(Presentation.RelsOf(part), slideRels);
      }

      XDocument types = presentation.Load("[Content_Types].xml");
      XElement type = types.Root.Elements(Presentation.Types + "Override")
        .First(o => (string)o.Attribute("PartName") == "/" + source);
      types.Root.Add(new XElement(type.Name, new XAttribute("PartName", "/" + part), type.Attribute("ContentType")));
      presentation.Store("[Content_Types].xml", types);

      string id = "rIdSlide" + number;
      XDocument rels = presentation.Load(Presentation.Rels);
      rels.Root.Add(new XElement(rels.Root.Name.Namespace + "Relationship", new XAttribute("Id", id),
        new XAttribute("Type", Presentation.R.NamespaceName + "/slide"),
        new XAttribute("Target", "slides/slide" + number + ".xml")));
      presentation.Store(Presentation.Rels, rels);

      XDocument document = presentation.Load("ppt/presentation.xml");
      List<XElement> entries = document.Descendants(Presentation.P + "sldId").ToList();
      XElement entry = new XElement(Presentation.P + "sldId",
        new XAttribute("id", entries.Max(e => (int)e.Attribute("id")) + 1), new XAttribute(Presentation.R + "id", id));
      if (position < entries.Count)
      {
        entries[position].AddBeforeSelf(entry);
      }
      else
      {
        entries.Last().AddAfterSelf(entry);
      }
      presentation.Store("ppt/presentation.xml", document);
      return part;
    }
  }

  public class DataBindingProperties
  {
    // -1 stands for no limit.
    public int MaxRowsPerSlide { get; set; } = -1;

    // -1 stands for every slide.
    public int Slide { get; set; } = -1;
  }

  public class PowerPointTemplate : IDisposable
  {
    private static readonly Regex Field = new Regex(@"%%=(\w+)\.(\w+)");

    // One BindData call, with the properties as they stood at that moment.
    private class Binding
    {
      public string Source;
      public string[] Names;
      public List<object[]> Rows;
      public bool Table;
      public int MaxRows;
      public int Slide;

      // How many slides the rows need; values bound from an object[] fit on any slide.
      public int Pages
      {
        get { return Table && MaxRows > 0 ? (Rows.Count + MaxRows - 1) / MaxRows : 1; }
      }

      // The rows shown on the page'th slide of those that a slide is continued onto.
      public List<object[]> Page(int page)
      {
        if (!Table)
        {
          return Rows;
        }
        int max = MaxRows > 0 ? MaxRows : Math.Max(Rows.Count, 1);
        return Rows.Skip(page * max).Take(max).ToList();
      }

      // Fills this binding's fields in the text with the row's values.
      public string Fill(string text, object[] row)
      {
        return Field.Replace(text, m => m.Groups[1].Value == Source
          ? Convert.ToString(row[Array.IndexOf(Names, m.Groups[2].Value)]) : m.Value);
      }

      public Match FirstField(string text)
      {
        return Field.Matches(text).Cast<Match>().FirstOrDefault(m => m.Groups[1].Value == Source);
      }
    }

    private readonly List<Binding> bindings = new List<Binding>();
    private Presentation presentation;
    // The slide parts as they stood when the template was opened.
    private List<string> slides;

    public void Open(string fileName)
    {
      PowerPointApplication application = new PowerPointApplication();
      Open(application, application.Open(fileName));
    }

    public void Open(PowerPointApplication application, Presentation presentation)
    {
      this.presentation = presentation;
      slides = presentation.Slides.Parts();
    }

    public DataBindingProperties CreateDataBindingProperties()
    {
      return new DataBindingProperties();
    }

    public void BindData(object[] values, string[] names, string dataSourceName, DataBindingProperties properties)
    {
      Bind(dataSourceName, names, new List<object[]> { values }, false, properties);
    }

    public void BindData(DataTable table, string dataSourceName, DataBindingProperties properties)
    {
      Bind(dataSourceName, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray(),
        table.Rows.Cast<DataRow>().Select(r => r.ItemArray).ToList(), true, properties);
    }

    private void Bind(string source, string[] names, List<object[]> rows, bool table, DataBindingProperties properties)
    {
      bindings.Add(new Binding
      {
        Source = source, Names = names, Rows = rows, Table = table,
        MaxRows = properties.MaxRowsPerSlide, Slide = properties.Slide
      });
    }

    /// <summary>
    /// Fills every field of every slide, continuing a slide onto copies right after it where its
    /// rows need more than one slide.
    /// </summary>
    public void Process()
    {
      for (int index = 0; index < slides.Count; index++)
      {
        string part = slides[index];
        XDocument template = presentation.Load(part);
        IEnumerable<string> texts = template.Descendants(Presentation.A + "t").Select(t => t.Value)
          .Concat(Pictures(template).Select(d => d.Value));
        // Each source on the slide takes the last binding that reaches this slide.
        Dictionary<string, Binding> used = new Dictionary<string, Binding>();
        foreach (Match field in texts.SelectMany(t => Field.Matches(t).Cast<Match>()))
        {
          Binding binding = bindings.LastOrDefault(b => b.Source == field.Groups[1].Value && (b.Slide < 0 || b.Slide == index));
          if (binding == null || !binding.Names.Contains(field.Groups[2].Value))
          {
            throw new InvalidOperationException("No data is bound to the field " + field.Value + " on slide " + index + ".");
          }
          used[binding.Source] = binding;
        }
        if (used.Count == 0)
        {
          continue;
        }

        int pages = Math.Max(1, used.Values.Max(b => b.Pages));
        int position = presentation.Slides.Parts().IndexOf(part);
        List<string> parts = new List<string> { part };
        for (int page = 1; page < pages; page++)
        {
          parts.Add(presentation.Slides.Insert(part, position + page));
        }
        for (int page = 0; page < pages; page++)
        {
          XDocument document = new XDocument(template);
          foreach (Binding binding in used.Values)
          {
            Fill(document, parts[page], binding, binding.Page(page));
          }
          presentation.Store(parts[page], document);
        }
      }
    }

    // The alternative texts of the slide's pictures.
    private static IEnumerable<XAttribute> Pictures(XDocument slide)
    {
      return slide.Descendants(Presentation.P + "pic")
        .Select(p => p.Element(Presentation.P + "nvPicPr").Element(Presentation.P + "cNvPr").Attribute("descr"))
        .Where(d => d != null);
    }

    // Repeats each paragraph holding a field of the binding once for each row, and gives each
    // picture marked with one of its fields the image of the first row.
    private void Fill(XDocument slide, string part, Binding binding, List<object[]> rows)
    {
      foreach (XElement paragraph in slide.Descendants(Presentation.A + "p")
        .Where(p => p.Descendants(Presentation.A + "t").Any(t => binding.FirstField(t.Value) != null)).ToList())
      {
        paragraph.ReplaceWith(rows.Select(row =>
        {
          XElement copy = new XElement(paragraph);
          foreach (XElement text in copy.Descendants(Presentation.A + "t"))
          {
            text.Value = binding.Fill(text.Value, row);
          }
          return copy;
        }).ToList());
      }

      foreach (XAttribute descr in Pictures(slide).ToList())
      {
        Match field = binding.FirstField(descr.Value);
        if (field == null || rows.Count == 0)
        {
          continue;
        }
        // The picture gets a media part of its own, so no other picture sharing the old one changes.
        string id = (string)descr.Parent.Parent.Parent.Descendants(Presentation.A + "blip").First().Attribute(Presentation.R + "embed");
        XDocument rels = presentation.Load(Presentation.RelsOf(part));
        XElement relationship = rels.Root.Elements().First(r => (string)r.Attribute("Id") == id);
        string media = Path.GetFileNameWithoutExtension(part) + "_" + id + Path.GetExtension((string)relationship.Attribute("Target"));
        presentation.Parts["ppt/media/" + media] = (byte[])rows[0][Array.IndexOf(binding.Names, field.Groups[2].Value)];
        relationship.SetAttributeValue("Target", "../media/" + media);
        presentation.Store(Presentation.RelsOf(part), rels);
        descr.Remove();
      }
    }

    /// <summary>
    /// Sends the deck as the whole HTTP response.
    /// </summary>
    public void Save(HttpResponse response, string fileName, bool openInBrowser)
    {
      byte[] file = presentation.ToArray();
      response.Clear();
      response.ContentType = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
      response.AddHeader("Content-Disposition", (openInBrowser ? "inline" : "attachment") + "; filename=" + fileName);
      response.OutputStream.Write(file, 0, file.Length);
      response.End();
    }

    public void Dispose()
    {
      bindings.Clear();
      presentation = null;
    }
  }
}
