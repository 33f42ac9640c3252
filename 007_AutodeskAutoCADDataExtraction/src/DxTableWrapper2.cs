/*
 * Recognizes tables produced by data extraction and reads the extraction file name stored on them.
 * A table counts as one when any of its data links has the adapter id
 * "Autodesk.AutoCAD.DataExtraction.DxDataLinkAdapter". The wrapper keeps only the table's ObjectId
 * and opens the table and its links in a fresh ReadOnlyTransaction on each call.
 */
using System;
using System.Data.SqlTypes;

using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
  public class DxTableWrapper2
  {
    protected ObjectId m_idTable;

    internal DxTableWrapper2(ObjectId idTable)
    {
      m_idTable = idTable;
    }

    /// <summary>
    /// Throws WrongDatabase for a table outside a database and returns false if GetDataLink yields
    /// null. Otherwise it returns true at the first link whose adapter id matches, without checking
    /// whether that link is valid.
    /// </summary>
    static public bool IsDxTable(Table table)
    {
      Database acDbDb = table.Database;
      if (acDbDb == null)
      {
        throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.WrongDatabase);
      }

      // It has to have a datalink - get the object id(s) of those datalinks
      ObjectIdCollection ids = table.GetDataLink();
      if (!Internal.DebugUtil.Verify(ids != null))
        return false;

      // Check each one to see if it's our adapter
      using (ReadOnlyTransaction tr = new ReadOnlyTransaction(acDbDb))
      {
        foreach (ObjectId id in ids)
        {
          DBObject obj = tr.GetObject(id);
          if (obj is DataLink)
          {
            DataLink link = obj as DataLink;
            if (link.DataAdapterId == "Autodesk.AutoCAD.DataExtraction.DxDataLinkAdapter")
              return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Returns false for erased ids and turns every exception into false, including the
    /// WrongDatabase thrown just below or a failed cast to Table, so callers cannot tell an error
    /// from a table that is not an extraction table.
    /// </summary>
    static public bool IsDxTable(ObjectId id)
    {
      try
      {
        if (id.IsErased || id.IsEffectivelyErased)
        {
          return false;
        }

        Database acDbDb = id.Database;
        if (acDbDb == null)
        {
          throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.WrongDatabase);
        }

        using (ReadOnlyTransaction tr = new ReadOnlyTransaction(acDbDb))
        using (Table table = (Table)tr.GetObject(id))
        {
          return DxTableWrapper2.IsDxTable(table);
        }
      }
      catch (System.Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Returns the ConnectionString of the first valid link with the extraction adapter id, or ""
    /// when the table is not an extraction table or none of its links qualify.
    /// </summary>
    internal string GetExtractionFilename()
    {
      try
      {
        if (!DxTableWrapper2.IsDxTable(m_idTable))
        {
          Internal.DebugUtil.Assert(false, "No extension dictionary found");
          return "";
        }
      }
      catch (Runtime.Exception ex)
      {
        Internal.DebugUtil.Assert(false, ex.Message);
        return "";
      }

      Database acDbDb = this.m_idTable.Database;
      if (acDbDb == null)
      {
        throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.WrongDatabase);
      }

      using (ReadOnlyTransaction tr = new ReadOnlyTransaction(acDbDb))
      using (Table pTable = (Table)tr.GetObject(m_idTable))
      {
        ObjectIdCollection ids = pTable.GetDataLink();
        foreach (ObjectId id in ids)
        {
          DataLink link = tr.GetObject(id) as DataLink;
          // Adds an IsValid check that IsDxTable does not make, so a table whose only matching
          // link is invalid passes the check above yet still yields "".
          if (link != null && link.IsValid && link.DataAdapterId == "Autodesk.AutoCAD.DataExtraction.DxDataLinkAdapter")
          {
            return link.ConnectionString;
          }
        }
      }

      //We should not end up here
      return "";
    }
  }
}
