/*
 * Holds where an extraction's data is written as plain settable properties. The constructor starts
 * with table output, no file output type, empty strings for every name and style so readers meet
 * no nulls, and column headers taken from property names; TableStyleId and the other flags keep
 * their default values until set.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>Where the extracted data goes: a linked table (with or without the header row) and/or a file.</summary>
  public class DxOutputSettings : IDxOutputSettings
  {
    public DxOutputSettings()
    {
      OuputFlags = DxOuputFlags.Table;
      FileName = "";
      FileOutputType = AdoOutput.OutputType.none;
      TableStyleName = "";
      TableTitle = "";
      TitleCellStyle = "";
      HeaderCellStyle = "";
      DataCellStyle = "";
      UsePropertyNameAsColumnHeader = true;
    }

    public DxOuputFlags OuputFlags { get; set; }
    public string FileName { get; set; }
    public AdoOutput.OutputType FileOutputType { get; set; }
    public string TableStyleName { get; set; }
    public ObjectId TableStyleId { get; set; }
    public bool ManuallySetupTable { get; set; }
    public string TableTitle { get; set; }
    public string TitleCellStyle { get; set; }
    public string HeaderCellStyle { get; set; }
    public string DataCellStyle { get; set; }
    public bool UsePropertyNameAsColumnHeader { get; set; }
  }
}
