// Stand-in for the native half of part 002 (the CAD program's native functions it calls through its global-function
// class Module1): the dimension association's flags and point references, the database values, the class
// iterator, the current viewport, the regen stack of block references, and the application's start and end.
// Pointers are NativeObjects handles of the stand-in's objects. Each status is the host's ErrorStatus.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Hosting;

public static unsafe partial class Module1
{
	// ---- the application (ExportLayoutManagedCppApplication)
	/// <summary>True between InitializeApplication and UninitializeApplication.</summary>
	public static bool ExportLayoutInitialized { get; private set; }
	public static void InitializeApplication() => ExportLayoutInitialized = true;
	public static void UninitializeApplication() => ExportLayoutInitialized = false;

	// ---- the dimension association (AcDbDimAssoc)
	static DimAssoc Assoc(AcDbDimAssoc* p) => NativeObjects.Resolve<DimAssoc>((System.IntPtr)p) ?? throw new Exception(ErrorStatus.NullPtr);
	static bool IsPointFlag(int flag) => flag > 0 && flag < (1 << DimAssoc.MaxPointRefs) && (flag & (flag - 1)) == 0;

	/// <summary>Is the flag (one point reference's bit) set.</summary>
	public static bool DimAssocIsFlagSet(AcDbDimAssoc* p, int flag) => (Assoc(p).AssocFlags & flag) != 0;
	/// <summary>All flags.</summary>
	public static int DimAssocGetFlags(AcDbDimAssoc* p) => Assoc(p).AssocFlags;
	/// <summary>Sets or clears one point reference's flag.</summary>
	public static ErrorStatus DimAssocSetFlag(AcDbDimAssoc* p, int flag, bool value)
	{
		if (!IsPointFlag(flag)) return ErrorStatus.InvalidInput;
		var a = Assoc(p);
		a.AssocFlags = value ? a.AssocFlags | flag : a.AssocFlags & ~flag;
		return ErrorStatus.OK;
	}
	/// <summary>Sets all flags.</summary>
	public static ErrorStatus DimAssocSetFlags(AcDbDimAssoc* p, int flags)
	{
		if ((flags & ~((1 << DimAssoc.MaxPointRefs) - 1)) != 0) return ErrorStatus.InvalidInput;
		Assoc(p).AssocFlags = flags;
		return ErrorStatus.OK;
	}
	public static int DimAssocGetRotatedDimType(AcDbDimAssoc* p) => Assoc(p).RotatedDimType;
	public static ErrorStatus DimAssocSetRotatedDimType(AcDbDimAssoc* p, AcDbDimAssoc.RotatedDimType type)
	{
		if (!System.Enum.IsDefined(typeof(AcDbDimAssoc.RotatedDimType), type)) return ErrorStatus.InvalidInput;
		Assoc(p).RotatedDimType = (int)type;
		return ErrorStatus.OK;
	}
	/// <summary>AddToPointRefReactor.</summary>
	public static ErrorStatus DimAssocAddToPointRefReactor(AcDbDimAssoc* p) { Assoc(p).PointRefReactor = true; return ErrorStatus.OK; }
	/// <summary>AddToDimensionReactor.</summary>
	public static ErrorStatus DimAssocAddToDimensionReactor(AcDbDimAssoc* p, bool isAdd) { Assoc(p).DimensionReactor = isAdd; return ErrorStatus.OK; }
	/// <summary>RemovePointRef: drops point reference ptType (0 to MaxPointRefs-1) and its flag.</summary>
	public static ErrorStatus DimAssocRemovePointRef(AcDbDimAssoc* p, int ptType)
	{
		if (ptType < 0 || ptType >= DimAssoc.MaxPointRefs) return ErrorStatus.InvalidIndex;
		var a = Assoc(p);
		a.PointRefs[ptType] = null;
		a.AssocFlags &= ~(1 << ptType);
		return ErrorStatus.OK;
	}
	/// <summary>UpdateDimension: with update, reads every referenced point again from its curve.</summary>
	public static ErrorStatus DimAssocUpdateDimension(AcDbDimAssoc* p, bool update, bool skipReactors)
	{
		var a = Assoc(p);
		if (update) a.RefreshAll(r => true);
		return ErrorStatus.OK;
	}
	/// <summary>RemoveAssociativity: drops every point reference; without force only when all their geometry is gone.</summary>
	public static ErrorStatus DimAssocRemoveAssociativity(AcDbDimAssoc* p, bool force)
	{
		var a = Assoc(p);
		if (!force && a.PointRefs.Any(DimAssoc.Live)) return ErrorStatus.NotApplicable;
		a.PointRefs = new DimAssocPointRef[DimAssoc.MaxPointRefs];
		a.AssocFlags = 0;
		return ErrorStatus.OK;
	}
	public static bool DimAssocIsTransSpatial(AcDbDimAssoc* p) => Assoc(p).TransSpatial;
	public static ErrorStatus DimAssocSetTransSpatial(AcDbDimAssoc* p, bool value) { Assoc(p).TransSpatial = value; return ErrorStatus.OK; }
	/// <summary>StartCmdWatcher.</summary>
	public static ErrorStatus DimAssocStartCmdWatcher(AcDbDimAssoc* p) { Assoc(p).CmdWatcher = true; return ErrorStatus.OK; }
	/// <summary>StartOopsWatcher: keeps the point references (all, or only those whose geometry is erased).</summary>
	public static ErrorStatus DimAssocStartOopsWatcher(AcDbDimAssoc* p, bool addAll)
	{
		var a = Assoc(p);
		a.OopsRefs = a.PointRefs.Select(r => r != null && (addAll || !DimAssoc.Live(r)) ? new DimAssocPointRef { Geometry = r.Geometry, AtEnd = r.AtEnd, Point = r.Point } : null).ToArray();
		return ErrorStatus.OK;
	}
	/// <summary>RemoveOopsWatcher.</summary>
	public static ErrorStatus DimAssocRemoveOopsWatcher(AcDbDimAssoc* p) { Assoc(p).OopsRefs = null; return ErrorStatus.OK; }
	/// <summary>RestoreAssocFromOopsWatcher: puts the kept point references back.</summary>
	public static ErrorStatus DimAssocRestoreAssocFromOopsWatcher(AcDbDimAssoc* p)
	{
		var a = Assoc(p);
		if (a.OopsRefs == null) return ErrorStatus.NotApplicable;
		for (int i = 0; i < DimAssoc.MaxPointRefs; i++)
			if (a.OopsRefs[i] != null) { a.PointRefs[i] = a.OopsRefs[i]; a.AssocFlags |= 1 << i; }
		a.OopsRefs = null;
		return ErrorStatus.OK;
	}
	public static bool DimAssocHasOopsWatcher(AcDbDimAssoc* p) => Assoc(p).OopsRefs != null;
	/// <summary>IsAllGeomErased: no point reference has its geometry left.</summary>
	public static bool DimAssocIsAllGeomErased(AcDbDimAssoc* p) => !Assoc(p).PointRefs.Any(DimAssoc.Live);
	static ErrorStatus UpdateFor(AcDbDimAssoc* p, NativeObjectIdCollection* ids)
	{
		var list = NativeObjects.Resolve<ObjectIdCollection>((System.IntPtr)ids);
		if (list == null) return ErrorStatus.NullPtr;
		Assoc(p).RefreshAll(r => list.Contains(r.Geometry));
		return ErrorStatus.OK;
	}
	/// <summary>UpdateFillet: reads the points again from the given (filleted) curves.</summary>
	public static ErrorStatus DimAssocUpdateFillet(AcDbDimAssoc* p, NativeObjectIdCollection* ids) => UpdateFor(p, ids);
	/// <summary>UpdateAssociativity: reads the points again from the given curves.</summary>
	public static ErrorStatus DimAssocUpdateAssociativity(AcDbDimAssoc* p, NativeObjectIdCollection* ids) => UpdateFor(p, ids);
	/// <summary>UpdateXrefSubentPath: the stand-in's references are plain ids, with no xref paths to update.</summary>
	public static ErrorStatus DimAssocUpdateXrefSubentPath(AcDbDimAssoc* p) { Assoc(p); return ErrorStatus.OK; }
	/// <summary>UpdateDueToMirror: after a mirror the points are read again.</summary>
	public static ErrorStatus DimAssocUpdateDueToMirror(AcDbDimAssoc* p, bool wasInMirror)
	{
		if (wasInMirror) Assoc(p).RefreshAll(r => true);
		return ErrorStatus.OK;
	}
	/// <summary>Updates every dimension association of the database.</summary>
	public static ErrorStatus acdbUpdateAllDimensions(AcDbDatabase* db)
	{
		var d = NativeObjects.Resolve<Database>((System.IntPtr)db);
		if (d == null) return ErrorStatus.NullPtr;
		foreach (var a in d.Objects.OfType<DimAssoc>().Where(a => !a.IsErased)) a.RefreshAll(r => true);
		return ErrorStatus.OK;
	}

	// ---- database values
	static Database Db(AcDbDatabase* p) => NativeObjects.Resolve<Database>((System.IntPtr)p) ?? throw new Exception(ErrorStatus.NullPtr);
	public static int DbGetCDynDisplayMode(AcDbDatabase* db) => Db(db).CDynDisplayMode;
	public static ErrorStatus DbSetCDynDisplayMode(AcDbDatabase* db, short value) { Db(db).CDynDisplayMode = value; return ErrorStatus.OK; }
	public static bool DbGetGeoMarkerVisibility(AcDbDatabase* db) => Db(db).GeoMarkerVisibility;
	public static ErrorStatus DbSetGeoMarkerVisibility(AcDbDatabase* db, bool value) { Db(db).GeoMarkerVisibility = value; return ErrorStatus.OK; }
	public static double DbGetMLeaderScale(AcDbDatabase* db) => Db(db).MLeaderScale;
	public static ErrorStatus DbSetMLeaderScale(AcDbDatabase* db, double value)
	{
		if (value < 0) return ErrorStatus.OutOfRange;
		Db(db).MLeaderScale = value;
		return ErrorStatus.OK;
	}
	public static int DbGetPreviewType(AcDbDatabase* db) => Db(db).PreviewType;
	/// <summary>Preview type 0 (from the last view) or 1 (from the home view).</summary>
	public static ErrorStatus DbSetPreviewType(AcDbDatabase* db, short value)
	{
		if (value != 0 && value != 1) return ErrorStatus.OutOfRange;
		Db(db).PreviewType = value;
		return ErrorStatus.OK;
	}
	public static ErrorStatus acdbSetPlotStyleMode(AcDbDatabase* db, bool value) { Db(db).PlotStyleMode = value; return ErrorStatus.OK; }

	// ---- class iterator: the runtime classes of the working drawing's objects
	sealed class ClassIteration
	{
		public readonly List<RXClass> Classes;
		public ClassIteration(Database db) { Classes = db == null ? new List<RXClass>() : db.Objects.Select(o => RXClass.Of(o.GetType())).Distinct().ToList(); }
	}
	public static AcDbClassIterator* NewClassIterator() => (AcDbClassIterator*)NativeObjects.Keep(new ClassIteration(HostApplicationServices.WorkingDatabase));
	public static void DeleteClassIterator(AcDbClassIterator* iter) => NativeObjects.Free((System.IntPtr)iter);

	// ---- current viewport
	/// <summary>Makes viewport number vpNumber current (CVPORT; 1 is the paper-space viewport of a layout).</summary>
	public static ErrorStatus acedSetCurrentVPort(int vpNumber)
	{
		if (Application.DocumentManager.MdiActiveDocument == null) return ErrorStatus.NoDatabase;
		if (vpNumber < 1 || vpNumber > short.MaxValue) return ErrorStatus.InvalidInput;
		Application.SetSystemVariable("CVPORT", (short)vpNumber);
		return ErrorStatus.OK;
	}
	/// <summary>Switches the current document to model space: on a layout, into its first floating viewport (CVPORT 2).</summary>
	public static ErrorStatus acedMspaceModelDoc()
	{
		var doc = Application.DocumentManager.MdiActiveDocument;
		if (doc == null) return ErrorStatus.NoDatabase;
		if (!doc.Database.TileMode && (short)Application.GetSystemVariable("CVPORT") == 1) Application.SetSystemVariable("CVPORT", (short)2);
		return ErrorStatus.OK;
	}

	// ---- the stack of block references being regenerated
	public static readonly Stack<ObjectId> RegenBlockRefIds = new Stack<ObjectId>();
	public static AcDbRegenBlockRefIdStack* regenBlockRefIdStack() => (AcDbRegenBlockRefIdStack*)NativeObjects.Of(RegenBlockRefIds);
	/// <summary>Pops the top block reference (nothing when the stack is empty).</summary>
	public static void PopRegenBlockRefId(AcDbRegenBlockRefIdStack* stack)
	{
		var s = NativeObjects.Resolve<Stack<ObjectId>>((System.IntPtr)stack);
		if (s != null && s.Count > 0) s.Pop();
	}
}
