/*
 * Output destination settings. DxOuputFlags chooses a file, a drawing table, or both (0x1 | 0x2 =
 * 0x3). IDxOutputSettings holds the file name and type, the table style by name and id, the title,
 * and the cell style names.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
    [Flags]
    public enum DxOuputFlags
    {
        None = 0,
        File = 0x00000001,
        Table = 0x00000002
    };

    /// <summary>
    /// Internal event kinds, numbered from 1 rather than 0.
    /// </summary>
    internal enum ExportProgressEventType
    {
        BeginReadFile = 1,
        BeginExport = 2
    };

    public interface IDxOutputSettings
    {
        DxOuputFlags OuputFlags { get; set; }
        string FileName { get;set;}
        AdoOutput.OutputType FileOutputType { get;set;}
        string TableStyleName { get;set;}
        ObjectId TableStyleId { get;set;}
        bool ManuallySetupTable { get;set;}
        string TableTitle { get;set;}
        string TitleCellStyle { get;set;}
        string HeaderCellStyle { get;set;}
        string DataCellStyle { get;set;}
        bool UsePropertyNameAsColumnHeader { get; set;}
    };
}
