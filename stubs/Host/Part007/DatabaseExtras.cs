// Stand-in for the CAD program's drawing properties that part 007 reads: the data-extraction check flags
// (DXEVAL), the drawing's summary information, its total editing time, and whether it changed since it was
// opened or saved (DBMOD, for the working database; PushDbmod/PopDbmod keep changes made in between out of it).
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DatabaseServices
{
	/// <summary>The drawing's properties (title, author, ...) and its custom properties.</summary>
	public partial class DatabaseSummaryInfo
	{
		Dictionary<string, string> custom = new Dictionary<string, string>();
		public string Title { get; set; } = "";
		public string Subject { get; set; } = "";
		public string Author { get; set; } = "";
		public string Keywords { get; set; } = "";
		public string Comments { get; set; } = "";
		public string HyperlinkBase { get; set; } = "";
		public string LastSavedBy { get; set; } = "";
		public string RevisionNumber { get; set; } = "";
		/// <summary>A new enumerator of the custom properties (name → value) on each read.</summary>
		public IDictionaryEnumerator CustomProperties => new Dictionary<string, string>(custom).GetEnumerator();
		public void AddCustomProperty(string key, string value) => custom[key] = value;
	}

	public partial class Database
	{
		double tdindwgMinutes;
		[NonSerialized] internal string dbmodBaseline;
		/// <summary>When the data-extraction tables of the drawing are checked (DXEVAL bits).</summary>
		public int DxEval { get; set; }
		public DatabaseSummaryInfo SummaryInfo { get; set; } = new DatabaseSummaryInfo();
		/// <summary>The total editing time kept in the drawing.</summary>
		public TimeSpan Tdindwg => TimeSpan.FromMinutes(tdindwgMinutes);

		string StateText() => string.Join("\n", DrawingFile.Write(this));
		/// <summary>1 when the drawing differs from its state when opened or last saved, else 0.</summary>
		internal short Dbmod => dbmodBaseline == null || dbmodBaseline == StateText() ? (short)0 : (short)1;
		internal void ClearDbmod() => dbmodBaseline = StateText();
	}
}

namespace Autodesk.AutoCAD.ApplicationServices
{
	public static partial class Application
	{
		static bool part007Hooked;
		/// <summary>DBMOD and DXEVAL read and set on the drawing; a drawing's DBMOD starts at 0 when it is opened.</summary>
		static void Part007SystemVariables()
		{
			dbGet["DBMOD"] = d => (HostApplicationServices.WorkingDatabase ?? d).Dbmod;
			dbSet["DBMOD"] = (d, v) => { if (Convert.ToInt32(v) == 0) (HostApplicationServices.WorkingDatabase ?? d).ClearDbmod(); };
			dbGet["DXEVAL"] = d => (short)d.DxEval;
			dbSet["DXEVAL"] = (d, v) => d.DxEval = Convert.ToInt32(v, System.Globalization.CultureInfo.InvariantCulture);
			if (part007Hooked) return;
			part007Hooked = true;
			DocumentManager.DocumentCreated += (s, e) => e.Document.Database.ClearDbmod();
		}
	}

	public partial class Document
	{
		readonly Stack<string> dbmodStack = new Stack<string>();
		/// <summary>Remembers DBMOD; PopDbmod puts it back, so changes made in between do not count.</summary>
		public void PushDbmod() => dbmodStack.Push(Database.Dbmod == 0 ? "clean" : "modified");
		public void PopDbmod()
		{
			if (dbmodStack.Count > 0 && dbmodStack.Pop() == "clean") Database.ClearDbmod();
		}
	}
}
