// Stand-in for the CAD program's editor pieces that part 008 (layer tools) calls: switching between paper space
// and the model space of a floating viewport, the current viewport (it follows CVPORT, TILEMODE and the active
// drawing, as in the program), nested picks with keywords and the selection's error message.
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.EditorInput
{
	public partial class PromptNestedEntityOptions
	{
		public PromptNestedEntityOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
	}

	public partial class SelectionTextInputEventArgs
	{
		/// <summary>The message shown for input the prompt did not take (empty: none).</summary>
		public string ErrorMessage { get; private set; }
		public void SetErrorMessage(string errorMessage) => ErrorMessage = errorMessage;
	}

	public partial class Editor
	{
		/// <summary>In a layout, makes the floating viewport last current (else the first that is on) current: model
		/// space through it.</summary>
		public void SwitchToModelSpace()
		{
			var db = Document.Database;
			if (db.TileMode) return;
			if (!CurrentViewportObjectId.IsNull && db.Lookup(CurrentViewportObjectId.OldId) is Viewport cur && cur.Number > 1) return;
			var floating = Hosting.ViewportState.LayoutViewports(db).Where(v => v.Number > 1 && v.On).ToList();
			var vp = floating.FirstOrDefault(v => v.Number == db.lastFloatingViewport) ?? floating.FirstOrDefault()
				?? throw new AcException(ErrorStatus.NotApplicable, "no floating viewport is on");
			Application.SetSystemVariable("CVPORT", (short)vp.Number);
		}

		/// <summary>In a layout, makes the layout's own viewport (number 1) current.</summary>
		public void SwitchToPaperSpace()
		{
			if (!Document.Database.TileMode) Application.SetSystemVariable("CVPORT", (short)1);
		}
	}

}

namespace Hosting
{
	/// <summary>Keeps each editor's current viewport on the viewport CVPORT names in the current layout (Null on
	/// the model tab); started with the host.</summary>
	public class ViewportState : IExtensionApplication
	{
		public void Initialize()
		{
			Application.SystemVariableChanged += (s, e) =>
			{
				if (string.Equals(e.Name, "CVPORT", StringComparison.OrdinalIgnoreCase) || string.Equals(e.Name, "TILEMODE", StringComparison.OrdinalIgnoreCase))
					Sync(Application.DocumentManager.MdiActiveDocument);
			};
			Application.DocumentManager.DocumentActivated += (s, e) => Sync(e.Document);
		}
		public void Terminate() { }

		internal static System.Collections.Generic.List<Viewport> LayoutViewports(Database db)
		{
			var bt = (BlockTable)db.Lookup(db.BlockTableId.OldId);
			if (!bt.Has(BlockTableRecord.PaperSpace)) return new System.Collections.Generic.List<Viewport>();
			return db.ObjectsOwnedBy(bt[BlockTableRecord.PaperSpace]).OfType<Viewport>().Where(v => !v.IsErased).ToList();
		}

		static void Sync(Document doc)
		{
			if (doc == null) return;
			var db = doc.Database;
			if (db.TileMode) { doc.Editor.CurrentViewportObjectId = ObjectId.Null; return; }
			short cv = Convert.ToInt16(Application.SystemVariables["CVPORT"]);
			var vps = LayoutViewports(db);
			var vp = vps.FirstOrDefault(v => v.Number == cv && (cv == 1 || v.On)) ?? vps.FirstOrDefault();
			doc.Editor.CurrentViewportObjectId = vp?.ObjectId ?? ObjectId.Null;
			if (vp != null && vp.Number != cv) Application.SystemVariables["CVPORT"] = (short)vp.Number;
			if (vp != null && vp.Number > 1) db.lastFloatingViewport = (short)vp.Number;
		}
	}
}
