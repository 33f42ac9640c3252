// Stand-in for the CAD program's module loader and for its DGN bind module. The bind module is a small
// native library built from AcXrefEsw.cpp (beside this file) by part 004's project with g++ into the output
// folder as "AcXrefEsw.arx", the name the part imports from. Loading the module hands it the stand-in's bind
// handler; its DgnBindOperator entry calls that handler, which reports the DGN underlays of the current drawing
// (definitions with their files and the number of references) and records the call in Binds.
// Also here: the dialog driver's extra actions used by part 004's dialogs:
//   NAME[ITEM]=true|false   ticks or unticks the item ITEM (by name or text) of a check-box list view
//   NAME[click]=X,Y         clicks the control at X,Y (its client coordinates), e.g. a thumbnail cell
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Hosting;

namespace Autodesk.AutoCAD.Runtime
{
	public partial class DynamicLinker
	{
		readonly HashSet<string> loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		public bool IsModuleLoaded(string moduleName) => loaded.Contains(moduleName);
		/// <summary>Loads a module of the host: the stand-in knows the bind module (AcXrefEsw.arx) only.</summary>
		public bool LoadModule(string fileName, bool printit, bool asCmd)
		{
			if (!string.Equals(fileName, "AcXrefEsw.arx", StringComparison.OrdinalIgnoreCase)) throw new Exception(ErrorStatus.FileNotFound);
			BindModule.Attach();
			loaded.Add(fileName);
			if (printit) Script.WriteLine("[module] " + fileName + " loaded");
			return true;
		}
	}

	public static partial class SystemObjects
	{
		public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
	}

	/// <summary>The managed side of the bind module: what its DgnBindOperator runs.</summary>
	public static partial class BindModule
	{
		public delegate void BindHandler();
		[DllImport("AcXrefEsw.arx", EntryPoint = "AcXrefEswSetBindHandler")]
		static extern void SetBindHandler(BindHandler handler);
		static readonly BindHandler handler = Bind;   // kept alive while the native side holds it
		public static readonly List<string> Binds = new List<string>();

		internal static void Attach() => SetBindHandler(handler);

		static void Bind()
		{
			var doc = ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			var db = doc.Database;
			var defs = db.Objects.OfType<DgnDefinition>().Where(d => !d.IsErased).ToList();
			var refs = db.Objects.OfType<DgnReference>().Where(r => !r.IsErased).ToList();
			string report = "DGN bind: " + defs.Count + " definition(s), " + refs.Count + " reference(s)";
			foreach (var d in defs)
				report += "\n  " + d.SourceFileName + " (" + refs.Count(r => r.DefinitionId == d.ObjectId) + ")";
			Binds.Add(report);
			doc.Editor.WriteMessage("\n" + report + "\n");
		}
	}
}

namespace Hosting
{
	/// <summary>Registers the dialog driver's extra actions (see the top of this file).</summary>
	public class Part004DialogActions : Autodesk.AutoCAD.Runtime.IExtensionApplication
	{
		public void Initialize()
		{
			DialogDriver.Setters.Add((control, index, value) =>
			{
				if (!(control is ListView lv) || !lv.CheckBoxes || index == null || value == null) return false;
				var item = lv.Items.Cast<ListViewItem>().FirstOrDefault(i => string.Equals(i.Name, index, StringComparison.OrdinalIgnoreCase)
					|| i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s => string.Equals(s.Text, index, StringComparison.OrdinalIgnoreCase)));
				if (item == null) throw new ArgumentException("no item " + index);
				item.Checked = bool.Parse(value);
				return true;
			});
			DialogDriver.Setters.Add((control, index, value) =>
			{
				if (!string.Equals(index, "click", StringComparison.OrdinalIgnoreCase) || value == null) return false;
				var xy = value.Split(',').Select(v => int.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray();
				typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, xy[0], xy[1], 0) });
				return true;
			});
		}
		public void Terminate() { }
	}
}
