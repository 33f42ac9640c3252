using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
  /// <summary>A transaction that only reads: objects open for read, nothing to commit or roll back.</summary>
  internal class ReadOnlyTransaction : IDisposable
  {
    private Transaction m_tr;

    public ReadOnlyTransaction(Database db)
    {
      m_tr = db.TransactionManager.StartOpenCloseTransaction();
    }

    public DBObject GetObject(ObjectId id)
    {
      return m_tr.GetObject(id, OpenMode.ForRead, false);
    }

    public void Dispose()
    {
      m_tr.Dispose();
    }
  }
}
