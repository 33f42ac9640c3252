// Stand-in for the CAD program's drawing objects and geometry that part 002 uses: the native pointer of
// objects, databases and id collections, custom-object detection, the database values part 002 reads and
// writes natively, multiline text with columns, block arrays (MInsertBlock), box growth (Extents3d.ExpandBy),
// a matrix's coordinate system, and the dimension-association object behind part 002's DimensionAssociation.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.Geometry
{
	public partial struct CoordinateSystem3d
	{
		public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis) { Origin = origin; Xaxis = xAxis; Yaxis = yAxis; }
		public Point3d Origin { get; }
		public Vector3d Xaxis { get; }
		public Vector3d Yaxis { get; }
	}

	public partial struct Matrix3d
	{
		/// <summary>The images of the origin and of the X and Y axes.</summary>
		public CoordinateSystem3d CoordinateSystem3d
			=> new CoordinateSystem3d(new Point3d(this[0, 3], this[1, 3], this[2, 3]), new Vector3d(this[0, 0], this[1, 0], this[2, 0]), new Vector3d(this[0, 1], this[1, 1], this[2, 1]));
	}
}

namespace Autodesk.AutoCAD.DatabaseServices
{
	public partial struct Extents3d
	{
		/// <summary>Grows the box along the vector: the maximum for positive components, the minimum for negative ones.</summary>
		public void ExpandBy(Vector3d v)
		{
			MinPoint = new Point3d(MinPoint.X + Math.Min(v.X, 0), MinPoint.Y + Math.Min(v.Y, 0), MinPoint.Z + Math.Min(v.Z, 0));
			MaxPoint = new Point3d(MaxPoint.X + Math.Max(v.X, 0), MaxPoint.Y + Math.Max(v.Y, 0), MaxPoint.Z + Math.Max(v.Z, 0));
		}
	}

	public partial class DBObject
	{
		public DBObject() { }

		/// <summary>A managed wrapper of the native object behind the pointer (see RXObject.Create).</summary>
		protected internal DBObject(IntPtr unmanagedObjPtr, bool autoDelete)
		{
			Hosting.NativeObjects.Attach(this, unmanagedObjPtr);
			AutoDelete = autoDelete;
		}

		public new IntPtr UnmanagedObject => Hosting.NativeObjects.Of(this);

		/// <summary>True for an object whose class an application defined (not one of the host's own classes).</summary>
		public static bool IsCustomObject(ObjectId id) => id.IsValid && id.ObjectClass.Type.Assembly != typeof(DBObject).Assembly;
	}

	public partial class ObjectIdCollection
	{
		public IntPtr UnmanagedObject => Hosting.NativeObjects.Of(this);
	}

	public partial class Database
	{
		public IntPtr UnmanagedObject => Hosting.NativeObjects.Of(this);
		/// <summary>Database values that part 002 reads and writes through the native database (persisted).</summary>
		public short CDynDisplayMode { get; set; }
		public bool GeoMarkerVisibility { get; set; } = true;
		public double MLeaderScale { get; set; } = 1.0;
		public short PreviewType { get; set; }
		// PlotStyleMode (set by acdbSetPlotStyleMode) is declared in Part008.
	}

	public enum ColumnType { NoColumns = 0, StaticColumns = 1, DynamicColumns = 2 }

	/// <summary>Multiline text: a box of Width (of one column when there are columns) by Height whose top-left corner
	/// is Location, turned by Rotation about Normal; columns stand side by side, ColumnGutter apart.</summary>
	public partial class MText : Entity
	{
		public Point3d Location { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public double Rotation { get; set; }
		public Vector3d Normal { get; set; } = Vector3d.ZAxis;
		public ColumnType ColumnType { get; set; }
		public int ColumnCount { get; set; } = 1;
		public double ColumnGutter { get; set; }

		bool HasColumns => ColumnType != ColumnType.NoColumns && ColumnCount > 1;
		public double ActualWidth => HasColumns ? ColumnCount * Width + (ColumnCount - 1) * ColumnGutter : Width;
		public double ActualHeight => Height;
		Matrix3d Turn => Matrix3d.Rotation(Rotation, Normal, Location);

		protected override IEnumerable<Point3d> ExtentPoints()
			=> new[] { Location, Location + new Vector3d(ActualWidth, 0, 0), Location - new Vector3d(0, ActualHeight, 0), Location + new Vector3d(ActualWidth, -ActualHeight, 0) }
				.Select(p => p.TransformBy(Turn));

		public override void TransformBy(Matrix3d m)
		{
			var x = (Location + new Vector3d(1, 0, 0).TransformBy(Turn)).TransformBy(m);
			Location = Location.TransformBy(m);
			var v = x - Location;
			Rotation = Math.Atan2(v.Y, v.X);
		}

		/// <summary>A text with columns explodes into one text per column; other text cannot be exploded here.</summary>
		public override void Explode(DBObjectCollection entitySet)
		{
			if (!HasColumns) throw new AcException(ErrorStatus.NotApplicable);
			for (int i = 0; i < ColumnCount; i++)
			{
				var piece = new MText { Contents = Contents, Width = Width, Height = Height, Rotation = Rotation, Normal = Normal };
				piece.SetPropertiesFrom(this);
				piece.Location = (Location + new Vector3d(i * (Width + ColumnGutter), 0, 0)).TransformBy(Turn);
				entitySet.Add(piece);
			}
		}
	}

	/// <summary>A block reference repeated in Rows and Columns, RowSpacing and ColumnSpacing apart along the block's axes.
	/// Its GeometricExtents are those of the first copy only, as the host reports them.</summary>
	public partial class MInsertBlock : BlockReference
	{
		public MInsertBlock() { }
		public MInsertBlock(Point3d position, ObjectId blockTableRecord, int columns, int rows, double columnSpacing, double rowSpacing)
			: base(position, blockTableRecord)
		{ Columns = columns; Rows = rows; ColumnSpacing = columnSpacing; RowSpacing = rowSpacing; }
		public int Rows { get; set; } = 1;
		public int Columns { get; set; } = 1;
		public double RowSpacing { get; set; }
		public double ColumnSpacing { get; set; }
	}

	/// <summary>One point of a dimension that follows a curve: its start or end point (last known in Point).</summary>
	public partial class DimAssocPointRef
	{
		public ObjectId Geometry { get; set; }
		public bool AtEnd { get; set; }
		public Point3d Point { get; set; }
	}

	/// <summary>The dimension-association object of the drawing (RXClass name AcDbDimAssoc; part 002's DimensionAssociation
	/// wraps it): which points of a dimension follow which geometry. Bit i of AssocFlags marks point reference i.</summary>
	public partial class DimAssoc : DBObject
	{
		public const int MaxPointRefs = 4;
		public ObjectId DimensionId { get; set; }
		public int AssocFlags { get; set; }
		public int RotatedDimType { get; set; }
		public bool TransSpatial { get; set; }
		public DimAssocPointRef[] PointRefs { get; set; } = new DimAssocPointRef[MaxPointRefs];
		public bool PointRefReactor { get; set; }
		public bool DimensionReactor { get; set; }
		public bool CmdWatcher { get; set; }
		/// <summary>The point references kept by the oops watcher, to restore after erased geometry comes back.</summary>
		public DimAssocPointRef[] OopsRefs { get; set; }

		/// <summary>Sets the point reference: the flag bit and the reference (the point read from the curve).</summary>
		public void SetPointRef(int index, ObjectId curve, bool atEnd)
		{
			if (index < 0 || index >= MaxPointRefs) throw new AcException(ErrorStatus.InvalidIndex);
			PointRefs[index] = new DimAssocPointRef { Geometry = curve, AtEnd = atEnd };
			AssocFlags |= 1 << index;
			Refresh(index);
		}

		internal static bool Live(DimAssocPointRef r) => r != null && r.Geometry.IsValid && !r.Geometry.IsErased;

		/// <summary>Reads the referenced point again from its curve (when the curve is still there).</summary>
		internal void Refresh(int index)
		{
			var r = PointRefs[index];
			if (Live(r) && r.Geometry.Database.Lookup(r.Geometry.OldId) is Curve c) r.Point = r.AtEnd ? c.EndPoint : c.StartPoint;
		}

		internal void RefreshAll(Func<DimAssocPointRef, bool> which)
		{
			for (int i = 0; i < MaxPointRefs; i++)
				if ((AssocFlags & (1 << i)) != 0 && PointRefs[i] != null && which(PointRefs[i])) Refresh(i);
		}
	}
}
