// Stand-in for the CAD program's drawing audit, run when a drawing is opened in recover mode: it checks each
// object's owner, layer and linetype, fixes what it can, and writes the audit log <drawing>.adt when AUDITCTL is 1.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Hosting
{
	public static class Audit
	{
		public static int Run(Database db, bool fix)
		{
			var log = new List<string> { "Auditing " + db.Filename, "Auditing Header", "Auditing Tables", "Auditing Entities" };
			int found = 0, fixedCount = 0, n = 0;
			foreach (var o in db.Objects.Where(o => !o.IsErased))
			{
				n++;
				if (!o.OwnerId.IsNull && !o.OwnerId.IsValid)
				{
					found++; log.Add(o.GetType().Name + " " + o.Handle + ": owner " + o.OwnerId.Handle + " not found" + (fix ? ", erased" : ""));
					if (fix) { o.erased = true; fixedCount++; }
					continue;
				}
				if (o is Entity e && !(e.layerId.IsValid && db.Lookup(e.layerId.OldId) is LayerTableRecord))
				{
					found++; log.Add(e.GetType().Name + " " + e.Handle + ": invalid layer" + (fix ? ", set to 0" : ""));
					if (fix) { e.layerId = ((LayerTable)db.Lookup(db.LayerTableId.OldId))["0"]; fixedCount++; }
				}
				if (o is Entity e2 && !e2.LinetypeId.IsNull && !e2.LinetypeId.IsValid)
				{
					found++; log.Add(e2.GetType().Name + " " + e2.Handle + ": invalid linetype" + (fix ? ", set to ByLayer" : ""));
					if (fix) { e2.LinetypeId = ObjectId.Null; fixedCount++; }
				}
			}
			log.Add(n + " objects audited");
			log.Add("Total errors found " + found + " fixed " + fixedCount);
			if (Application.GetSystemVariable("AUDITCTL") is short a && a == 1 && !string.IsNullOrEmpty(db.Filename))
				File.WriteAllLines(Path.ChangeExtension(db.Filename, ".adt"), log);
			return found;
		}
	}
}
