/*
 * Registers the -DATAEXTRACTION command. It asks for a .dxe path, loads the settings from it with
 * DxExtractionSettings.FromFile and brings them up to date. It then extracts data from the listed
 * drawings, resolved against the .dxe folder, builds the report table and saves it with AdoOutput.
 * Failures while loading, extracting or saving are written to the command line instead of being
 * thrown to the host.
 */
using System;
using System.Data;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>
  /// The command-line form of the extraction wizard: runs the extraction a .dxe describes and writes
  /// the report to the output file its output settings name (csv, tab, xml; mdb/xls through OLE DB).
  /// </summary>
  public static class DxCommands
  {
    [CommandMethod("-DATAEXTRACTION", CommandFlags.Modal)]
    public static void DataExtraction()
    {
      Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
      PromptStringOptions opts = new PromptStringOptions("\nData extraction file (.dxe)");
      opts.AllowSpaces = true;
      PromptResult res = ed.GetString(opts);
      // A cancelled prompt or an empty answer ends the command without a message.
      if (res.Status != PromptStatus.OK || res.StringResult.Length == 0)
        return;
      string dxe = Path.GetFullPath(res.StringResult);
      try
      {
        IDxExtractionSettings es = DxExtractionSettings.FromFile(dxe);
        ((DxExtractionSettings)es).UpdateDxeContent();
        IDxOutputSettings output = es.OutputSettings;
        // Only settings whose output flags include File and that name an output type can run here.
        // Any other extraction gets a message and stops.
        if ((output.OuputFlags & DxOuputFlags.File) != DxOuputFlags.File || output.FileOutputType == AdoOutput.OutputType.none)
        {
          ed.WriteMessage("\n{0} names no output file.", dxe);
          return;
        }
        string dir = Path.GetDirectoryName(dxe);
        es.DrawingDataExtractor.OnError += new DxErrorHandler(DxUtil.DrawingDataExtractor_OnError);
        // ExtractData returns false when an error handler cancelled the run, and nothing is
        // written then.
        if (!es.DrawingDataExtractor.ExtractData(dir))
          return;
        DataTable report = es.Report.CreateReport(es.DrawingDataExtractor.ExtractedData,
          es.DrawingDataExtractor.Settings.SelectedTypesAndProperties);
        // The file's column names are the columns' display names.
        foreach (DataColumn col in report.Columns)
        {
          // A caption becomes the column name only when no other column already has that name,
          // because renaming onto a name that is taken would throw.
          if (!String.IsNullOrEmpty(col.Caption) && !report.Columns.Contains(col.Caption))
            col.ColumnName = col.Caption;
        }
        // FileName is combined with the .dxe folder, so a relative name lands beside the .dxe and
        // Path.Combine keeps an absolute name as it is.
        string file = Path.Combine(dir, output.FileName);
        AdoOutput.SaveDataTableToFile(file, report, output.FileOutputType);
        ed.WriteMessage("\n{0} rows written to {1}.\n", report.Rows.Count, file);
      }
      catch (System.Exception ex)
      {
        ed.WriteMessage("\nData extraction failed: {0}: {1}\n", ex.GetType().Name, ex.Message);
      }
    }
  }
}
