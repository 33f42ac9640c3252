using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>
  /// A drawing to read: the open document's database when the drawing is open, else a side
  /// database read from the file (disposed with the wrapper). A failed read sets ErrorStatus.
  /// </summary>
  public class DatabaseWrapper : IDisposable
  {
    public Database db;
    private bool m_own;
    private ErrorStatus m_status = ErrorStatus.OK;

    public DatabaseWrapper(Database database)
    {
      db = database;
    }

    public DatabaseWrapper(string dwg)
    {
      db = GetInMemoryDatabase(dwg);
      if (db != null)
        return;
      Database side = new Database(false, true);
      try
      {
        side.ReadDwgFile(dwg, FileOpenMode.OpenForReadAndAllShare, true, "");
        db = side;
        m_own = true;
      }
      catch (Runtime.Exception ex)
      {
        side.Dispose();
        m_status = ex.ErrorStatus;
      }
    }

    public ErrorStatus ErrorStatus { get { return m_status; } }

    /// <summary>Only the model space is read by VisitEntities.</summary>
    internal bool ModelSpaceOnly { get; set; }

    /// <summary>The database of the open document whose drawing file is filename, or null.</summary>
    public static Database GetInMemoryDatabase(string filename)
    {
      if (String.IsNullOrEmpty(filename))
        return null;
      string full = Path.GetFullPath(filename);
      foreach (Document doc in Application.DocumentManager)
      {
        string name = DxUtil.GetDatabaseFilename(doc.Database);
        if (!String.IsNullOrEmpty(name) && String.Compare(Path.GetFullPath(name), full, StringComparison.OrdinalIgnoreCase) == 0)
          return doc.Database;
      }
      return null;
    }

    /// <summary>The data-extraction tables of the drawing (the first one only unless getAll).</summary>
    public ObjectIdCollection GetDxTableIds(bool getAll)
    {
      ObjectIdCollection ids = new ObjectIdCollection();
      if (!DxUtil.IsValidObjectId(db.BlockTableId))
        return ids;
      using (ReadOnlyTransaction tr = new ReadOnlyTransaction(db))
      {
        BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId);
        foreach (ObjectId btrId in bt)
        {
          BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId);
          foreach (ObjectId id in btr)
          {
            if (tr.GetObject(id) is Table && DxTableWrapper2.IsDxTable(id))
            {
              ids.Add(id);
              if (!getAll)
                return ids;
            }
          }
        }
      }
      return ids;
    }

    /// <summary>Calls action on every entity of the layouts (model space and paper spaces).</summary>
    internal void VisitEntities(Action<Entity> action)
    {
      if (!DxUtil.IsValidObjectId(db.BlockTableId))
        return;
      using (ReadOnlyTransaction tr = new ReadOnlyTransaction(db))
      {
        BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId);
        foreach (ObjectId btrId in bt)
        {
          BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId);
          if (!btr.IsLayout || (ModelSpaceOnly && btr.Name != BlockTableRecord.ModelSpace))
            continue;
          foreach (ObjectId id in btr)
          {
            Entity ent = tr.GetObject(id) as Entity;
            if (ent != null)
              action(ent);
          }
        }
      }
    }

    public void Dispose()
    {
      if (m_own && db != null)
        db.Dispose();
      db = null;
    }
  }
}
