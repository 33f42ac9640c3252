// Stand-in for the CAD program's own commands that the scripts need: open, save, new, close, system
// variables and the pick-first set. They run as commands, so the command events are raised for them.
using System;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Hosting
{
	public static class HostCommands
	{
		static Editor Ed => Application.DocumentManager.MdiActiveDocument?.Editor;
		static string Arg(string prompt) => Script.Ask(prompt);

		[CommandMethod("HOST", "OPEN", CommandFlags.Session)]
		public static void Open()
		{
			// The path is a typed script answer, where the CAD program's OPEN shows a file dialog
			// while FILEDIA is 1.
			var path = Arg("File to open: ");
			if (string.IsNullOrEmpty(path)) return;
			Application.DocumentManager.Open(path, false);
		}

		[CommandMethod("HOST", "NEW", CommandFlags.Session)]
		public static void New() => Application.DocumentManager.Add(null);

		[CommandMethod("HOST", "CLOSE", CommandFlags.Session)]
		public static void Close() => Application.DocumentManager.MdiActiveDocument?.CloseAndDiscard();

		[CommandMethod("HOST", "SAVEAS", CommandFlags.Modal)]
		public static void SaveAs()
		{
			var path = Arg("File name: ");
			if (string.IsNullOrEmpty(path)) return;
			Application.DocumentManager.MdiActiveDocument.Database.SaveAs(path, DwgVersion.Current);
			Application.DocumentManager.MdiActiveDocument.IsUntitled = false;
			Application.SetSystemVariable("DBMOD", (short)0);
		}

		[CommandMethod("HOST", "QSAVE", CommandFlags.Modal)]
		public static void QSave()
		{
			var db = Application.DocumentManager.MdiActiveDocument.Database;
			db.SaveAs(db.Filename, true, DwgVersion.Current, null);
			Application.SetSystemVariable("DBMOD", (short)0);
		}

		[CommandMethod("HOST", "SETVAR", CommandFlags.Transparent)]
		public static void SetVar()
		{
			var name = Arg("Variable name: ");
			if (string.IsNullOrEmpty(name)) return;
			var value = Arg("New value for " + name.ToUpperInvariant() + ": ");
			if (value == null) return;
			Application.SetSystemVariable(name, value);
		}

		[CommandMethod("HOST", "GETVAR", CommandFlags.Transparent)]
		public static void GetVar()
		{
			var name = Arg("Variable name: ");
			if (!string.IsNullOrEmpty(name)) Script.WriteLine(name.ToUpperInvariant() + " = " + Convert.ToString(Application.GetSystemVariable(name), CultureInfo.InvariantCulture));
		}

		/// <summary>Sets the pick-first selection from hex handles, as if the objects were picked before a command.</summary>
		[CommandMethod("HOST", "PICKFIRST", CommandFlags.Transparent)]
		public static void PickFirst()
		{
			var r = Ed.GetSelection(new PromptSelectionOptions { SingleOnly = true });
			Ed.SetImpliedSelection(r.Status == PromptStatus.OK ? r.Value.GetObjectIds() : null);
		}
	}
}
