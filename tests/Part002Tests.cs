// Part 002: the layout-export helper library (no commands): its classes called as the host's native callers
// would, on a drawing of the host stand-in, and its extension application loaded by the host.
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ExportLayout;
using Autodesk.AutoCAD.ExportLayout.Wrappers;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Xunit;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Tests
{
	/// <summary>
	/// Every test starts the host with the layout-export assembly through Start and adds entities
	/// through Add or Block. It then calls the library's classes directly and checks their results
	/// or the ErrorStatus of the exceptions they throw.
	/// </summary>
	public class Part002Tests
	{
		/// <summary>An object class of an application (a custom object) and one named like an excluded class.</summary>
		public class Part002Custom : DBObject { }
		public class MPolygon : DBObject { }

		/// <summary>
		/// Starts the host with no drawing file but with the layout-export assembly, whose
		/// application the host initializes, and returns the database of what HostFixture.Start
		/// gives back.
		/// </summary>
		static Database Start() => HostFixture.Start(null, typeof(ExportLayoutManagedCppApplication).Assembly).Database;

		/// <summary>
		/// Appends the entity to the current space in its own committed transaction and returns it,
		/// so a call can wrap the constructor inline.
		/// </summary>
		static T Add<T>(Database db, T e) where T : Entity
		{
			using (var t = db.TransactionManager.StartTransaction())
			{
				((BlockTableRecord)t.GetObject(db.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(e);
				t.Commit();
			}
			return e;
		}

		/// <summary>
		/// Creates a block of the given name holding the entities and returns the block's record
		/// id, which BlockReference and MInsertBlock take.
		/// </summary>
		static ObjectId Block(Database db, string name, params Entity[] entities)
		{
			using (var t = db.TransactionManager.StartTransaction())
			{
				var btr = new BlockTableRecord { Name = name };
				var id = ((BlockTable)t.GetObject(db.BlockTableId, OpenMode.ForWrite)).Add(btr);
				foreach (var e in entities) btr.AppendEntity(e);
				t.Commit();
				return id;
			}
		}

		/// <summary>
		/// The extents here are flat, so both corners are checked with z 0.
		/// </summary>
		static void AssertBox(Extents3d e, double x0, double y0, double x1, double y1)
		{
			Assert.Equal(new Point3d(x0, y0, 0), e.MinPoint);
			Assert.Equal(new Point3d(x1, y1, 0), e.MaxPoint);
		}

		/// <summary>
		/// The flag is kept on Module1, so a fresh application object's Terminate clears what the
		/// host's own Initialize set, and its Initialize sets the flag again.
		/// </summary>
		[Fact]
		public void HostInitializesAndTerminatesTheApplication()
		{
			Start();
			Assert.True(Module1.ExportLayoutInitialized);
			var app = new ExportLayoutManagedCppApplication();
			app.Terminate();
			Assert.False(Module1.ExportLayoutInitialized);
			app.Initialize();
			Assert.True(Module1.ExportLayoutInitialized);
		}

		[Fact]
		public void GeometricExtentsOfLineColumnTextAndBlockArray()
		{
			var db = Start();
			AssertBox(GeometricExtentsCalculator.GetGeometricExtents(Add(db, new Line(new Point3d(0, 0, 0), new Point3d(10, 5, 0)))), 0, 0, 10, 5);
			// two columns 5 wide, 1 apart: the pieces span 0..11
			var text = new MText { Location = new Point3d(0, 10, 0), Width = 5, Height = 4, ColumnType = ColumnType.StaticColumns, ColumnCount = 2, ColumnGutter = 1 };
			// The text hangs below its location by its height 4, so y runs from 10 - 4 = 6 to 10.
			AssertBox(GeometricExtentsCalculator.GetGeometricExtents(Add(db, text)), 0, 6, 11, 10);
			// the block's box (0,0)-(2,2) grown by the 1 further column * 5 and the 2 further rows * 10
			var array = new MInsertBlock(Point3d.Origin, Block(db, "B", new Line(Point3d.Origin, new Point3d(2, 2, 0))), 2, 3, 5, 10);
			// With 2 columns and 3 rows, x ends at 2 + 1 * 5 = 7 and y at 2 + 2 * 10 = 22.
			AssertBox(GeometricExtentsCalculator.GetGeometricExtents(Add(db, array)), 0, 0, 7, 22);
		}

		/// <summary>
		/// Unrotated, the text box spans x 0 to 5 and y 6 to 10. A quarter turn counterclockwise
		/// about (0, 10) sends each offset (dx, dy) to (-dy, dx), so the corner offsets (5, 0) and
		/// (0, -4) become (0, 5) and (4, 0), giving the box (0, 10) to (4, 15). A tolerance is
		/// needed because the cosine of pi/2 is not exactly zero in floating point.
		/// </summary>
		[Fact]
		public void RotatedTextTurnsItsBoxAboutItsLocation()
		{
			var db = Start();
			var text = Add(db, new MText { Location = new Point3d(0, 10, 0), Width = 5, Height = 4, Rotation = Math.PI / 2 });
			var e = GeometricExtentsCalculator.GetGeometricExtents(text);
			Assert.True(new Point3d(0, 10, 0).IsEqualTo(e.MinPoint, new Tolerance(1e-9, 1e-9)), e.ToString());
			Assert.True(new Point3d(4, 15, 0).IsEqualTo(e.MaxPoint, new Tolerance(1e-9, 1e-9)), e.ToString());
		}

		/// <summary>
		/// The three results agree with comparing boxes against the boundary's box, 0..10 by 0..10.
		/// The circle's box, 4..6, lies inside, and the far line lies wholly beyond it. The line
		/// from x 5 to 15 crosses the edge, which leaves it on the boundary with no accurate result
		/// and no trimmed objects.
		/// </summary>
		[Fact]
		public void TrimmerSettlesInsideAndOutsideAndLeavesOverlapOnTheBoundary()
		{
			var db = Start();
			var boundary = Add(db, new Line(new Point3d(0, 0, 0), new Point3d(10, 10, 0)));
			using (var trimmer = new Trimmer())
			{
				trimmer.CheckContainment(Add(db, new Circle(new Point3d(5, 5, 0), Vector3d.ZAxis, 1)), boundary);
				Assert.True(trimmer.HasAccurateResults && trimmer.EntityCompletelyInside);
				trimmer.CheckContainment(Add(db, new Line(new Point3d(20, 20, 0), new Point3d(30, 25, 0))), boundary);
				Assert.True(trimmer.HasAccurateResults && trimmer.EntityCompletelyOutside);
				trimmer.CheckContainment(Add(db, new Line(new Point3d(5, 5, 0), new Point3d(15, 5, 0))), boundary);
				Assert.True(!trimmer.HasAccurateResults && trimmer.EntityOnBoundary);
				Assert.Empty(trimmer.TrimResultObjects);
				trimmer.Dispose();
			}
		}

		/// <summary>
		/// A reference to an empty block has no extents, so the calculator throws InvalidExtents,
		/// while the trimmer does not fail and reports the entity as on the boundary.
		/// </summary>
		[Fact]
		public void EntityWithoutExtentsIsLeftOnTheBoundary()
		{
			var db = Start();
			var boundary = Add(db, new Line(new Point3d(0, 0, 0), new Point3d(10, 10, 0)));
			var empty = Add(db, new BlockReference(new Point3d(1, 1, 0), Block(db, "EMPTY")));
			Assert.Equal(ErrorStatus.InvalidExtents, Assert.Throws<AcException>(() => GeometricExtentsCalculator.GetGeometricExtents(empty)).ErrorStatus);
			using (var trimmer = new Trimmer())
			{
				trimmer.CheckContainment(empty, boundary);
				Assert.True(!trimmer.HasAccurateResults && trimmer.EntityOnBoundary);
			}
		}

		/// <summary>
		/// 70000 does not fit in 16 bits and reads back as 70000 - 65536 = 4464. PreviewType 5 is
		/// refused with OutOfRange and the stored 1 stays, and a null database is refused both by
		/// the constructor and by SetPlotStyleMode.
		/// </summary>
		[Fact]
		public void DatabaseHelperReadsAndWritesTheDatabaseValues()
		{
			var db = Start();
			var helper = new DatabaseHelper(db);
			helper.PreviewType = 1;
			helper.CDynDisplayMode = 70000;
			helper.Mleaderscale = 2.5;
			helper.GeoMarkerVisibility = false;
			DatabaseHelper.SetPlotStyleMode(db, false);
			Assert.Equal(1, helper.PreviewType);
			Assert.Equal(4464, helper.CDynDisplayMode);
			Assert.Equal(2.5, helper.Mleaderscale);
			Assert.False(helper.GeoMarkerVisibility);
			Assert.False(db.PlotStyleMode);
			Assert.Equal(ErrorStatus.OutOfRange, Assert.Throws<AcException>(() => helper.PreviewType = 5).ErrorStatus);
			Assert.Equal(1, helper.PreviewType);
			Assert.Throws<ArgumentNullException>(() => new DatabaseHelper(null));
			Assert.Throws<ArgumentNullException>(() => DatabaseHelper.SetPlotStyleMode(null, true));
		}

		/// <summary>
		/// Only the test's own class counts as custom: MPolygon is rejected by its name and Line as
		/// a host class.
		/// </summary>
		[Fact]
		public void IsCustomObjectSkipsHostClassesAndTheExclusionList()
		{
			var db = Start();
			ObjectId custom, polygon, line;
			using (var t = db.TransactionManager.StartTransaction())
			{
				custom = db.AddDBObject(new Part002Custom());
				polygon = db.AddDBObject(new MPolygon());
				line = ((BlockTableRecord)t.GetObject(db.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(new Line());
				t.Commit();
			}
			Assert.True(DatabaseHelper.IsCustomObject(custom));
			Assert.False(DatabaseHelper.IsCustomObject(polygon));
			Assert.False(DatabaseHelper.IsCustomObject(line));
		}

		[Fact]
		public void DimensionAssociationFlagsTypeAndPointReferences()
		{
			var db = Start();
			var first = Add(db, new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
			var second = Add(db, new Line(new Point3d(0, 5, 0), new Point3d(10, 5, 0)));
			var native = new DimAssoc();
			using (var t = db.TransactionManager.StartTransaction())
			{
				db.AddDBObject(native);
				native.SetPointRef(0, first.ObjectId, false);
				native.SetPointRef(1, second.ObjectId, true);
				t.Commit();
			}
			// The wrapper shares the native object, so the point references set on native show in
			// its flags, and RemovePointRef below clears native.PointRefs.
			var assoc = (DimensionAssociation)RXObject.Create(native.UnmanagedObject, false);

			Assert.True(assoc.IsAssocFlagSet(DimensionAssociationFlags.SecondPointReference));
			assoc.SetAssocFlag(DimensionAssociationFlags.ThirdPointReference, true);
			// Setting references 0 and 1 set the first and second flags; the third flag is added
			// on top of them and none is cleared. None names no flag at all and is refused.
			Assert.Equal(DimensionAssociationFlags.FirstPointReference | DimensionAssociationFlags.SecondPointReference | DimensionAssociationFlags.ThirdPointReference, assoc.AssocFlags);
			Assert.Equal(ErrorStatus.InvalidInput, Assert.Throws<AcException>(() => assoc.SetAssocFlag(DimensionAssociationFlags.None, true)).ErrorStatus);
			assoc.RotatedDimType = DimensionAssociationRotatedDimType.Perpendicular;
			Assert.Equal(DimensionAssociationRotatedDimType.Perpendicular, assoc.RotatedDimType);
			Assert.Equal(ErrorStatus.InvalidInput, Assert.Throws<AcException>(() => assoc.RotatedDimType = (DimensionAssociationRotatedDimType)9).ErrorStatus);

			// the referenced end point follows its line
			using (var t = db.TransactionManager.StartTransaction())
			{
				((Line)t.GetObject(second.ObjectId, OpenMode.ForWrite)).EndPoint = new Point3d(20, 5, 0);
				t.Commit();
			}
			DimensionAssociation.UpdateAllDimensions(db);
			Assert.Equal(new Point3d(20, 5, 0), native.PointRefs[1].Point);

			assoc.RemovePointRef(1);
			Assert.False(assoc.IsAssocFlagSet(DimensionAssociationFlags.SecondPointReference));
			Assert.Null(native.PointRefs[1]);
			// An index equal to MaxPointRefs is refused as out of range.
			Assert.Equal(ErrorStatus.InvalidIndex, Assert.Throws<AcException>(() => assoc.RemovePointRef(DimensionAssociation.MaxPointRefs)).ErrorStatus);
			Assert.False(assoc.IsAllGeomErased);
			using (var t = db.TransactionManager.StartTransaction())
			{
				t.GetObject(first.ObjectId, OpenMode.ForWrite).Erase();
				t.Commit();
			}
			// Reference 1 was removed above, so erasing the first line leaves no referenced
			// geometry and the check turns true.
			Assert.True(assoc.IsAllGeomErased);
		}

		[Fact]
		public void OopsWatcherRestoresRemovedPointReferences()
		{
			var db = Start();
			var line = Add(db, new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)));
			var native = new DimAssoc();
			db.AddDBObject(native);
			native.SetPointRef(0, line.ObjectId, false);
			var assoc = (DimensionAssociation)RXObject.Create(native.UnmanagedObject, false);
			// The watcher started here is what lets RestoreAssocFromOopsWatcher bring back the
			// references that RemoveAssociativity clears.
			assoc.StartOopsWatcher(true);
			Assert.True(assoc.HasOopsWatcher);
			assoc.RemoveAssociativity(true);
			Assert.Equal((DimensionAssociationFlags)0, assoc.AssocFlags);
			assoc.RestoreAssocFromOopsWatcher();
			Assert.True(assoc.IsAssocFlagSet(DimensionAssociationFlags.FirstPointReference));
			Assert.False(assoc.HasOopsWatcher);
			// Restoring ends the watcher, so a second restore has nothing to work from and throws
			// NotApplicable.
			Assert.Equal(ErrorStatus.NotApplicable, Assert.Throws<AcException>(() => assoc.RestoreAssocFromOopsWatcher()).ErrorStatus);
		}

		[Fact]
		public void InternalServicesSetTheViewportAndSwitchToModelSpace()
		{
			var db = Start();
			AcInternalSvc.SetCurrentViewport(3);
			// CVPORT reads back as a short, hence the cast in the expected value.
			Assert.Equal((short)3, Application.GetSystemVariable("CVPORT"));
			Application.SetSystemVariable("TILEMODE", 0);
			AcInternalSvc.SetCurrentViewport(1);
			AcInternalSvc.SwitchToModelSpace();
			// With TILEMODE 0 and viewport 1 current, switching to model space makes viewport 2
			// current.
			Assert.Equal((short)2, Application.GetSystemVariable("CVPORT"));
			Application.DocumentManager.MdiActiveDocument.CloseAndDiscard();
			// With the active document closed there is no database to switch, and the call throws
			// NoDatabase.
			Assert.Equal(ErrorStatus.NoDatabase, Assert.Throws<AcException>(() => AcInternalSvc.SwitchToModelSpace()).ErrorStatus);
		}

		[Fact]
		public void RegenStackPopsTheTopBlockReference()
		{
			var db = Start();
			var a = Add(db, new Line()).ObjectId;
			var b = Add(db, new Line()).ObjectId;
			Module1.RegenBlockRefIds.Clear();
			Module1.RegenBlockRefIds.Push(a);
			Module1.RegenBlockRefIds.Push(b);
			// Pop takes the id pushed last, b, and leaves a.
			RegenBlockRefIdStack.Pop();
			Assert.Equal(new[] { a }, Module1.RegenBlockRefIds.ToArray());
			RegenBlockRefIdStack.Pop();
			// The third Pop finds the stack empty and must return without throwing.
			RegenBlockRefIdStack.Pop();
			Assert.Empty(Module1.RegenBlockRefIds);
		}

		[Fact]
		public void ClassIteratorIsCreatedAndFreed()
		{
			Start();
			var iterator = ClassIterator.NewIterator();
			ClassIterator.DeleteIterator(iterator);
			// the wrapper keeps the freed pointer: a second delete is refused by the native side
			Assert.Equal(ErrorStatus.InvalidInput, Assert.Throws<AcException>(() => ClassIterator.DeleteIterator(iterator)).ErrorStatus);
			// A null iterator is accepted without an exception.
			ClassIterator.DeleteIterator(null);
		}
	}
}
