using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
  internal static class DxUtil
  {
    /// <summary>An id is valid when it names a live object.</summary>
    public static bool IsValidObjectId(ObjectId id)
    {
      return !id.IsNull && id.IsValid && !id.IsErased;
    }

    /// <summary>The drawing file of a database ("" for a drawing never saved).</summary>
    public static string GetDatabaseFilename(Database db)
    {
      return db == null || db.Filename == null ? "" : db.Filename;
    }

    /// <summary>The open document of a database, or null.</summary>
    public static Document GetDatabaseDoc(Database db)
    {
      foreach (Document doc in Application.DocumentManager)
      {
        if (doc.Database == db)
          return doc;
      }
      return null;
    }

    /// <summary>The name a block reference is known by: the dynamic block's own name for an anonymous
    /// dynamic-block instance, else the block's name (with its xref prefix, xref|name).</summary>
    public static string GetHumanReadableBlockName(BlockReference br)
    {
      if (br.IsDynamicBlock && DxUtil.IsValidObjectId(br.DynamicBlockTableRecord))
      {
        using (ReadOnlyTransaction tr = new ReadOnlyTransaction(br.Database))
          return ((BlockTableRecord)tr.GetObject(br.DynamicBlockTableRecord)).Name;
      }
      return br.Name;
    }

    /// <summary>Reports an extraction error on the command line; the extraction goes on.</summary>
    public static void DrawingDataExtractor_OnError(object sender, DxErrorEventArgs ea)
    {
      string msg = String.Format(LocalResources.GetString("ExtractionError"), ea.Filename, ea.Message);
      Document doc = Application.DocumentManager.MdiActiveDocument;
      if (doc != null)
        doc.Editor.WriteMessage(msg + "\n");
      else
        Console.WriteLine(msg);
    }
  }
}
