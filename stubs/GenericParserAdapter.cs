// Working replacement of the outside CSV parser GenericParsing.GenericParserAdapter, which no
// registry serves here. It holds only the members the report pages call and hands the parsing on
// to CsvHelper.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;

namespace GenericParsing
{
  public class GenericParserAdapter : IDisposable
  {
    private readonly string fileName;

    public GenericParserAdapter(string fileName)
    {
      this.fileName = fileName;
    }

    public char ColumnDelimiter { get; set; }

    public bool FirstRowHasHeader { get; set; }

    /// <summary>
    /// Reads the whole file; with FirstRowHasHeader the first row gives the column names.
    /// </summary>
    public DataTable GetDataTable()
    {
      CsvConfiguration config = new CsvConfiguration(CultureInfo.InvariantCulture)
      {
        Delimiter = ColumnDelimiter.ToString(),
        HasHeaderRecord = FirstRowHasHeader
      };
      using (StreamReader reader = new StreamReader(fileName))
      using (CsvReader csv = new CsvReader(reader, config))
      using (CsvDataReader data = new CsvDataReader(csv))
      {
        DataTable table = new DataTable();
        table.Load(data);
        return table;
      }
    }

    public void Dispose()
    {
    }
  }
}
