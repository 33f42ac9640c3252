// Stand-in for the CAD program's commands that act on data links and drawings as part 007 needs them:
// DATALINKUPDATE (updates the data-linked tables from their sources, or asks to write back), ETRANSMIT (copies
// the drawing and the files it depends on, data-link sources included, to a folder), DATALINKREPATH (the
// reference manager's repath of data-link sources), PLOT (writes the current drawing's entities to a plot file)
// and ERASE. They run as commands, so the command events are raised for them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Hosting
{
	public static class Commands007
	{
		static Document Doc => Application.DocumentManager.MdiActiveDocument;

		static string Describe(System.Exception e) => e is AcException ae ? ae.ErrorStatus.ToString() : e.Message;

		/// <summary>Updates the chosen tables (ALL, or handles) from their data links, or writes them back.</summary>
		[CommandMethod("HOST", "DATALINKUPDATE", CommandFlags.Modal)]
		public static void DataLinkUpdate()
		{
			var ed = Doc.Editor;
			var k = ed.GetKeywords(new PromptKeywordOptions("Select an option [Update data link/Write data link]", "Update Write") { Keywords = { Default = "Update" } });
			if (k.Status != PromptStatus.OK) return;
			var direction = k.StringResult == "Write" ? UpdateDirection.DataToSource : UpdateDirection.SourceToData;
			var sel = ed.GetSelection(new PromptSelectionOptions { MessageForAdding = "Select tables" }, new SelectionFilter(new[] { new TypedValue(0, "TABLE") }));
			if (sel.Status != PromptStatus.OK) return;
			foreach (var id in sel.Value.GetObjectIds())
			{
				using (var tr = Doc.Database.TransactionManager.StartTransaction())
				{
					var table = (Table)tr.GetObject(id, OpenMode.ForWrite);
					if (!table.Cells[0, 0].IsLinked.Value) continue;
					try
					{
						table.Cells[0, 0].UpdateDataLink(direction, UpdateOption.None);
						tr.Commit();
						Script.WriteLine("Table " + table.Handle + " updated: " + table.Rows.Count + " rows, " + table.Columns.Count + " columns.");
					}
					catch (AcException e) { Script.WriteLine("Table " + table.Handle + " not updated: " + Describe(e)); }
				}
			}
		}

		/// <summary>The current drawing and its data-link sources copied to a folder.</summary>
		[CommandMethod("HOST", "ETRANSMIT", CommandFlags.Modal)]
		public static void ETransmit()
		{
			var folder = Script.Ask("Folder to transmit to: ");
			if (string.IsNullOrEmpty(folder)) return;
			Directory.CreateDirectory(folder);
			var db = Doc.Database;
			var files = new List<string> { db.Filename };
			foreach (ObjectId id in db.DataLinkManager.GetDataLinks())
			{
				var link = (DataLink)id.GetObject(OpenMode.ForRead);
				try { files.AddRange(link.GetSourceFiles(DataLinkGetSourceContext.Etransmit).Cast<string>()); }
				catch (DataAdapterSourceFilesException e) { Script.WriteLine("Data link " + link.Name + ": " + e.ErrorStatus + " " + string.Join(", ", e.SourceFiles.Cast<string>())); }
				catch (System.Exception e) { Script.WriteLine("Data link " + link.Name + ": " + Describe(e)); }
			}
			foreach (var f in files.Distinct(StringComparer.OrdinalIgnoreCase))
			{
				if (!File.Exists(f)) { Script.WriteLine("Missing: " + f); continue; }
				File.Copy(f, Path.Combine(folder, Path.GetFileName(f)), true);
				Script.WriteLine("Transmitted: " + f);
			}
		}

		/// <summary>Points every data link of the drawing at its source under a new base path.</summary>
		[CommandMethod("HOST", "DATALINKREPATH", CommandFlags.Modal)]
		public static void DataLinkRepath()
		{
			var ed = Doc.Editor;
			var k = ed.GetKeywords(new PromptKeywordOptions("Path type [Absolute/Relative/PathAndFile/None]", "Absolute Relative PathAndFile None") { Keywords = { Default = "Relative" } });
			if (k.Status != PromptStatus.OK) return;
			var option = k.StringResult == "Absolute" ? PathOption.AbsolutePath : k.StringResult == "PathAndFile" ? PathOption.PathAndFile
				: k.StringResult == "None" ? PathOption.NoPath : PathOption.RelativePath;
			var basePath = Script.Ask("New path: ");
			if (basePath == null) return;
			foreach (ObjectId id in Doc.Database.DataLinkManager.GetDataLinks())
			{
				using (var tr = Doc.Database.TransactionManager.StartTransaction())
				{
					var link = (DataLink)tr.GetObject(id, OpenMode.ForWrite);
					try
					{
						link.RepathSourceFiles(basePath, option);
						tr.Commit();
						Script.WriteLine("Data link " + link.Name + ": " + link.ConnectionString);
					}
					catch (AcException e) { Script.WriteLine("Data link " + link.Name + " not repathed: " + Describe(e)); }
				}
			}
		}

		/// <summary>Plots the current space to a text file: one line an entity (tables with their cells).</summary>
		[CommandMethod("HOST", "PLOT", CommandFlags.Modal)]
		public static void Plot()
		{
			var file = Script.Ask("Plot file: ");
			if (string.IsNullOrEmpty(file)) return;
			var db = Doc.Database;
			var lines = new List<string>();
			using (var tr = db.TransactionManager.StartOpenCloseTransaction())
			{
				foreach (ObjectId id in (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead))
				{
					var ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
					var line = ent.GetType().Name + " " + ent.Handle;
					if (ent is Table t)
						for (int r = 0; r < t.Rows.Count; r++)
							line += "\n  " + string.Join(" | ", Enumerable.Range(0, t.Columns.Count).Select(c => t.Cells[r, c].TextString));
					lines.Add(line);
				}
			}
			File.WriteAllLines(file, lines);
			Script.WriteLine("Plotted " + lines.Count + " objects to " + file);
		}

		[CommandMethod("HOST", "ERASE", CommandFlags.Modal | CommandFlags.UsePickSet)]
		public static void Erase()
		{
			var sel = Doc.Editor.GetSelection();
			if (sel.Status != PromptStatus.OK) return;
			using (var tr = Doc.Database.TransactionManager.StartTransaction())
			{
				foreach (var id in sel.Value.GetObjectIds()) tr.GetObject(id, OpenMode.ForWrite).Erase();
				tr.Commit();
			}
			Script.WriteLine(sel.Value.GetObjectIds().Length + " erased.");
		}
	}
}
