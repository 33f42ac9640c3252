// Stand-in for the CAD program's drawing objects that part 008 (layer tools) calls: viewports (their numbers,
// per-viewport frozen layers, view and scale), layouts and the layout manager, layer states (kept as xrecords in
// the layer table's extension dictionary), groups, draw order, deep cloning with an id map, ownership moves,
// hatches, dimensions and leaders, visual styles, persistent reactors and the layer-name rule.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
	/// <summary>A viewport of a layout: number 1 is the layout's own (paper space) viewport, the others float on
	/// the sheet and show model space at their scale.</summary>
	public partial class Viewport : Entity
	{
		List<ObjectId> frozenLayers = new List<ObjectId>();
		public bool On { get; set; } = true;
		public Point3d CenterPoint { get; set; }
		public double Width { get; set; } = 10;
		public double Height { get; set; } = 10;
		public Point2d ViewCenter { get; set; }
		public Point3d ViewTarget { get; set; }
		public Vector3d ViewDirection { get; set; } = Vector3d.ZAxis;
		public double TwistAngle { get; set; }
		public double CustomScale { get; set; } = 1.0;
		public ObjectId VisualStyleId { get; set; }
		public bool NonRectClipOn => NonRectangularClipOn;
		public ObjectId NonRectClipEntityId => NonRectangularClipEntityId;

		/// <summary>Its place among the viewports of its layout (1 for the first, the layout's own), -1 outside one.</summary>
		public int Number
		{
			get
			{
				if (db == null || IsErased) return -1;
				return db.ObjectsOwnedBy(ownerId).OfType<Viewport>().Where(v => !v.IsErased).ToList().IndexOf(this) + 1;
			}
		}

		public void FreezeLayersInViewport(IEnumerator layerIds)
		{
			while (layerIds.MoveNext())
			{
				var id = (ObjectId)layerIds.Current;
				if (!(id.Database?.Lookup(id.OldId) is LayerTableRecord)) throw new AcException(ErrorStatus.InvalidLayer);
				if (!frozenLayers.Contains(id)) frozenLayers.Add(id);
			}
		}
		public void ThawLayersInViewport(IEnumerator layerIds)
		{
			while (layerIds.MoveNext()) frozenLayers.Remove((ObjectId)layerIds.Current);
		}
		public bool IsLayerFrozenInViewport(ObjectId layerId) => frozenLayers.Contains(layerId);

		protected override IEnumerable<Point3d> ExtentPoints()
			=> new[] { CenterPoint - new Vector3d(Width / 2, Height / 2, 0), CenterPoint + new Vector3d(Width / 2, Height / 2, 0) };
		public override void TransformBy(Matrix3d m)
		{
			double s = m.GetScale();
			CenterPoint = CenterPoint.TransformBy(m); Width *= s; Height *= s;
		}
	}

	public partial class Layout
	{
		/// <summary>The viewports on the layout, its own viewport first.</summary>
		public ObjectIdCollection GetViewports()
			=> new ObjectIdCollection(db.ObjectsOwnedBy(BlockTableRecordId).OfType<Viewport>().Where(v => !v.IsErased).Select(v => v.ObjectId).ToArray());
	}

	/// <summary>The current layout of the active drawing: the model tab (TILEMODE 1) or the layout whose block is
	/// *Paper_Space; making another layout current swaps the block names, as the program does.</summary>
	public partial class LayoutManager
	{
		static Database Db => Application.DocumentManager.MdiActiveDocument?.Database ?? throw new AcException(ErrorStatus.NoDatabase);

		public string CurrentLayout
		{
			get
			{
				var db = Db;
				var space = (BlockTableRecord)db.Lookup(db.CurrentSpaceId.OldId);
				return ((Layout)db.Lookup(space.LayoutId.OldId)).LayoutName;
			}
			set
			{
				var db = Db;
				var id = GetLayoutId(value);
				if (id.IsNull) throw new AcException(ErrorStatus.KeyNotFound);
				var layout = (Layout)db.Lookup(id.OldId);
				if (layout.ModelType) { Application.SetSystemVariable("TILEMODE", (short)1); return; }
				var target = (BlockTableRecord)db.Lookup(layout.BlockTableRecordId.OldId);
				if (target.Name != BlockTableRecord.PaperSpace)
				{
					var bt = (BlockTable)db.Lookup(db.BlockTableId.OldId);
					var current = (BlockTableRecord)db.Lookup(bt[BlockTableRecord.PaperSpace].OldId);
					current.Name = target.Name;
					target.Name = BlockTableRecord.PaperSpace;
					Application.SetSystemVariable("CVPORT", (short)1);
				}
				Application.SetSystemVariable("TILEMODE", (short)0);
			}
		}

		/// <summary>The layout of that name, or Null.</summary>
		public ObjectId GetLayoutId(string name)
		{
			var db = Db;
			var layouts = (DBDictionary)db.Lookup(db.LayoutDictionaryId.OldId);
			return layouts.Contains(name) ? layouts.GetAt(name) : ObjectId.Null;
		}
	}

	public partial class Database
	{
		/// <summary>The number of the floating viewport last current (model space returns to it).</summary>
		[NonSerialized] internal short lastFloatingViewport;
		/// <summary>True: colour-dependent plot styles; false: named plot styles.</summary>
		public bool PlotStyleMode { get; set; } = true;
		public LayerStateManager LayerStateManager => new LayerStateManager(this);
		public ObjectId GroupDictionaryId => NamedDictionary008("ACAD_GROUP");
		public ObjectId VisualStyleDictionaryId => NamedDictionary008("ACAD_VISUALSTYLE");

		ObjectId NamedDictionary008(string key)
		{
			var nod = (DBDictionary)Lookup(NamedObjectsDictionaryId.OldId);
			return nod.Contains(key) ? nod.GetAt(key) : nod.SetAt(key, new DBDictionary());
		}

		/// <summary>The viewports of every layout (paper space viewports, number 1, only when asked).</summary>
		public ObjectIdCollection GetViewports(bool bGetPaperspaceVports)
		{
			var ids = new ObjectIdCollection();
			foreach (var btr in Objects.OfType<BlockTableRecord>().Where(b => b.IsLayout && !b.IsErased && b.Name != BlockTableRecord.ModelSpace))
				foreach (var vp in ObjectsOwnedBy(btr.ObjectId).OfType<Viewport>().Where(v => !v.IsErased))
					if (bGetPaperspaceVports || vp.Number != 1) ids.Add(vp.ObjectId);
			return ids;
		}

		/// <summary>Copies the objects (with the objects they own, such as attributes) into the owner and records
		/// each source and copy in the mapping.</summary>
		public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferXlation)
		{
			if (id.IsNull || !id.IsValid) throw new AcException(ErrorStatus.NullObjectId);
			foreach (ObjectId src in identifiers)
				CloneInto(Lookup(src.OldId) ?? throw new AcException(ErrorStatus.InvalidInput), id, mapping, true);
		}

		void CloneInto(DBObject source, ObjectId owner, IdMapping mapping, bool primary)
		{
			var copy = DrawingFile.CopyObject(source);
			copy.extDict = ObjectId.Null;
			copy.persistentReactors = null;
			var copyId = AddObject(copy, owner);
			mapping.Add(new IdPair(source.ObjectId, copyId, true, primary));
			foreach (var owned in ObjectsOwnedBy(source.ObjectId).OfType<Entity>().Where(e => !e.IsErased))
				CloneInto(owned, copyId, mapping, false);
		}
	}

	public partial struct IdPair
	{
		public IdPair(ObjectId key, ObjectId value, bool isCloned, bool isPrimary) { Key = key; Value = value; IsCloned = isCloned; IsPrimary = isPrimary; }
		public ObjectId Key { get; }
		public ObjectId Value { get; }
		public bool IsCloned { get; }
		public bool IsPrimary { get; }
	}

	/// <summary>Source ids and their copies from a deep clone; a source that was not copied maps to Null.</summary>
	public partial class IdMapping : IDisposable, IEnumerable<IdPair>
	{
		readonly Dictionary<ObjectId, IdPair> pairs = new Dictionary<ObjectId, IdPair>();
		public void Add(IdPair pair) => pairs[pair.Key] = pair;
		public IdPair this[ObjectId key] => pairs.TryGetValue(key, out var p) ? p : new IdPair(key, ObjectId.Null, false, false);
		public IEnumerator<IdPair> GetEnumerator() => pairs.Values.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public void Dispose() { }
	}

	[Flags]
	public enum LayerStateMasks
	{
		None = 0, On = 1, Frozen = 2, Locked = 4, Plot = 8, NewViewport = 16, Color = 32, LineType = 64, LineWeight = 128,
		PlotStyle = 256, CurrentViewport = 512, Transparency = 1024,
	}

	/// <summary>Named layer states of a drawing: each is an xrecord in the ACAD_LAYERSTATES dictionary of the layer
	/// table's extension dictionary, holding the saved mask and one (name, flags) pair a layer.</summary>
	public partial class LayerStateManager
	{
		const int Off = 1, Frozen = 2, Locked = 4, NewVpFrozen = 8, VpFrozen = 16;
		readonly Database db;
		internal LayerStateManager(Database db) { this.db = db; }

		LayerTable Layers => (LayerTable)db.Lookup(db.LayerTableId.OldId);
		DBDictionary States(bool create)
		{
			var id = LayerStatesDictionaryId(create);
			return id.IsNull ? null : (DBDictionary)db.Lookup(id.OldId);
		}

		public ObjectId LayerStatesDictionaryId(bool createIfNotPresent)
		{
			var table = Layers;
			if (table.ExtensionDictionary.IsNull)
			{
				if (!createIfNotPresent) return ObjectId.Null;
				table.CreateExtensionDictionary();
			}
			var ext = (DBDictionary)db.Lookup(table.ExtensionDictionary.OldId);
			if (ext.Contains("ACAD_LAYERSTATES")) return ext.GetAt("ACAD_LAYERSTATES");
			return createIfNotPresent ? ext.SetAt("ACAD_LAYERSTATES", new DBDictionary()) : ObjectId.Null;
		}

		public bool HasLayerState(string name) => States(false)?.Contains(name) ?? false;

		public void SaveLayerState(string name, LayerStateMasks mask, ObjectId viewportId)
		{
			var vp = viewportId.IsNull ? null : db.Lookup(viewportId.OldId) as Viewport;
			var data = new ResultBuffer(new TypedValue((int)DxfCode.Int32, (int)mask));
			foreach (ObjectId id in Layers)
			{
				var l = (LayerTableRecord)db.Lookup(id.OldId);
				int flags = (l.IsOff ? Off : 0) | (l.IsFrozen ? Frozen : 0) | (l.IsLocked ? Locked : 0)
					| (l.ViewportVisibilityDefault ? NewVpFrozen : 0) | (vp != null && vp.IsLayerFrozenInViewport(id) ? VpFrozen : 0);
				data.Add(new TypedValue((int)DxfCode.Text, l.Name));
				data.Add(new TypedValue((int)DxfCode.Int16, (short)flags));
			}
			var states = States(true);
			if (states.Contains(name)) states.GetAt(name).GetObject(OpenMode.ForWrite).Erase();
			states.SetAt(name, new Xrecord { Data = data });
		}

		public void DeleteLayerState(string name)
		{
			var states = States(false);
			if (states == null || !states.Contains(name)) throw new AcException(ErrorStatus.KeyNotFound);
			db.Lookup(states.GetAt(name).OldId).Erase();
			states.Remove(name);
		}

		IEnumerable<(string name, int flags)> Entries(string name)
		{
			var states = States(false);
			if (states == null || !states.Contains(name)) throw new AcException(ErrorStatus.KeyNotFound);
			var v = ((Xrecord)db.Lookup(states.GetAt(name).OldId)).Data.AsArray();
			for (int i = 1; i + 1 < v.Length; i += 2) yield return ((string)v[i].Value, Convert.ToInt32(v[i + 1].Value));
		}

		/// <summary>The names of the layers the state holds (or, inverted, of the drawing's other layers).</summary>
		public ArrayList GetLayerStateLayers(string name, bool invert)
		{
			var inState = Entries(name).Select(e => e.name).ToList();
			if (!invert) return new ArrayList(inState);
			var table = Layers;
			return new ArrayList(table.Cast<ObjectId>().Select(id => ((LayerTableRecord)db.Lookup(id.OldId)).Name)
				.Where(n => !inState.Contains(n, StringComparer.OrdinalIgnoreCase)).ToList());
		}

		/// <summary>Puts back the properties the mask names (and the state saved) on the layers that still exist;
		/// the viewport freezes go to the given viewport.</summary>
		public void RestoreLayerState(string name, ObjectId viewportId, int restoreFlags, LayerStateMasks mask)
		{
			var saved = (LayerStateMasks)Convert.ToInt32(((Xrecord)db.Lookup(States(false).GetAt(name).OldId)).Data.AsArray()[0].Value);
			var m = mask & saved;
			var vp = viewportId.IsNull ? null : db.Lookup(viewportId.OldId) as Viewport;
			var table = Layers;
			foreach (var (layerName, flags) in Entries(name).ToList())
			{
				if (!table.Has(layerName)) continue;
				var id = table[layerName];
				var l = (LayerTableRecord)db.Lookup(id.OldId);
				if ((m & LayerStateMasks.On) != 0) l.IsOff = (flags & Off) != 0;
				if ((m & LayerStateMasks.Frozen) != 0) l.IsFrozen = (flags & Frozen) != 0;
				if ((m & LayerStateMasks.Locked) != 0) l.IsLocked = (flags & Locked) != 0;
				if ((m & LayerStateMasks.NewViewport) != 0) l.ViewportVisibilityDefault = (flags & NewVpFrozen) != 0;
				if ((m & LayerStateMasks.CurrentViewport) != 0 && vp != null)
				{
					var one = new[] { id };
					if ((flags & VpFrozen) != 0) vp.FreezeLayersInViewport(one.GetEnumerator()); else vp.ThawLayersInViewport(one.GetEnumerator());
				}
			}
		}
	}

	/// <summary>A named (or anonymous) set of entities.</summary>
	public partial class Group : DBObject
	{
		List<ObjectId> members = new List<ObjectId>();
		public Group() { }
		public Group(string description, bool selectable) { Description = description; Selectable = selectable; }
		public string Description { get; set; }
		public bool Selectable { get; set; } = true;
		public bool IsAnonymous { get; private set; }
		public bool Has(Entity entity) => entity != null && members.Contains(entity.ObjectId);
		public void Append(ObjectId id)
		{
			if (!(id.Database?.Lookup(id.OldId) is Entity)) throw new AcException(ErrorStatus.WrongObjectType);
			if (!members.Contains(id)) members.Add(id);
		}
		public void Remove(ObjectId id) => members.Remove(id);
		/// <summary>Makes the group anonymous; a group filed under "*" gets a unique *A name in its dictionary.</summary>
		public void SetAnonymous()
		{
			IsAnonymous = true;
			if (db?.Lookup(ownerId.OldId) is DBDictionary d && d.NameAt(ObjectId) == "*")
			{
				int n = 1;
				while (d.Contains("*A" + n)) n++;
				d.SetName("*", "*A" + n);
			}
		}
	}

	/// <summary>The draw order of a block's entities: the ones moved to the top, last on top.</summary>
	public partial class DrawOrderTable : DBObject
	{
		List<ObjectId> top = new List<ObjectId>();
		public void MoveToTop(ObjectIdCollection ids)
		{
			foreach (ObjectId id in ids) { top.Remove(id); top.Add(id); }
		}
	}

	public partial class BlockTableRecord
	{
		/// <summary>A new block has the anonymous name *U until it is named.</summary>
		public BlockTableRecord() { Name = "*U"; }

		/// <summary>The block's draw order table (in its extension dictionary, made on first use).</summary>
		public ObjectId DrawOrderTableId
		{
			get
			{
				if (extDict.IsNull) CreateExtensionDictionary();
				var d = (DBDictionary)db.Lookup(extDict.OldId);
				return d.Contains("ACAD_SORTENTS") ? d.GetAt("ACAD_SORTENTS") : d.SetAt("ACAD_SORTENTS", new DrawOrderTable());
			}
		}

		/// <summary>Erasing a block erases the entities it holds with it.</summary>
		public override void Erase(bool erasing)
		{
			base.Erase(erasing);
			foreach (var o in db.ObjectsOwnedBy(ObjectId).OfType<Entity>()) o.erased = erasing;
		}

		/// <summary>Moves the entities from their block into this one.</summary>
		public void AssumeOwnershipOf(ObjectIdCollection entitiesToMove)
		{
			foreach (ObjectId id in entitiesToMove)
			{
				if (!(id.Database?.Lookup(id.OldId) is Entity e)) throw new AcException(ErrorStatus.WrongObjectType);
				e.ownerId = ObjectId;
			}
		}
	}

	public partial class DBObject
	{
		internal List<ObjectId> persistentReactors;
		public ObjectIdCollection GetPersistentReactorIds() => new ObjectIdCollection((persistentReactors ?? new List<ObjectId>()).ToArray());
		public void AddPersistentReactor(ObjectId id)
		{
			if (persistentReactors == null) persistentReactors = new List<ObjectId>();
			if (!persistentReactors.Contains(id)) persistentReactors.Add(id);
		}
	}

	/// <summary>A hatch: its boundary points and, when associative, the boundary objects it follows.</summary>
	public partial class Hatch : Entity
	{
		List<ObjectId> associated = new List<ObjectId>();
		public List<Point3d> Boundary { get; set; } = new List<Point3d>();
		public bool Associative { get; set; }
		public ObjectIdCollection GetAssociatedObjectIds() => new ObjectIdCollection(associated.ToArray());
		protected override IEnumerable<Point3d> ExtentPoints() => Boundary;
		public override void TransformBy(Matrix3d m) => Boundary = Boundary.Select(p => p.TransformBy(m)).ToList();
	}

	/// <summary>A dimension: the scale of its text and arrows and the factor applied to the measured length.</summary>
	public abstract partial class Dimension : Entity
	{
		public double Dimscale { get; set; } = 1.0;
		public double Dimlfac { get; set; } = 1.0;
	}

	public partial class AlignedDimension : Dimension
	{
		public AlignedDimension() { }
		public AlignedDimension(Point3d xLine1Point, Point3d xLine2Point, Point3d dimLinePoint, string dimensionText, ObjectId dimensionStyle)
		{ XLine1Point = xLine1Point; XLine2Point = xLine2Point; DimLinePoint = dimLinePoint; }
		public Point3d XLine1Point { get; set; }
		public Point3d XLine2Point { get; set; }
		public Point3d DimLinePoint { get; set; }
		/// <summary>The length the dimension reads: the distance between its extension lines times Dimlfac.</summary>
		public double Measurement => XLine1Point.DistanceTo(XLine2Point) * Dimlfac;
		protected override IEnumerable<Point3d> ExtentPoints() => new[] { XLine1Point, XLine2Point, DimLinePoint };
		public override void TransformBy(Matrix3d m) { XLine1Point = XLine1Point.TransformBy(m); XLine2Point = XLine2Point.TransformBy(m); DimLinePoint = DimLinePoint.TransformBy(m); }
	}

	public partial class Leader : Curve
	{
		List<Point3d> vertices = new List<Point3d>();
		public double Dimscale { get; set; } = 1.0;
		public int AppendVertex(Point3d pt) { vertices.Add(pt); return vertices.Count - 1; }
		public override Point3d StartPoint { get => vertices.Count == 0 ? Point3d.Origin : vertices[0]; set { } }
		public override Point3d EndPoint { get => vertices.Count == 0 ? Point3d.Origin : vertices[vertices.Count - 1]; set { } }
		protected override IEnumerable<Point3d> ExtentPoints() => vertices;
		public override void TransformBy(Matrix3d m) => vertices = vertices.Select(p => p.TransformBy(m)).ToList();
	}

	public enum VisualStyleType { Flat = 0, FlatWithEdges, Gouraud, GouraudWithEdges, Wireframe2D, Wireframe3D, Hidden, Basic, Realistic, Conceptual, Custom }

	/// <summary>A visual style of the drawing (in the ACAD_VISUALSTYLE dictionary).</summary>
	public partial class DBVisualStyle : DBObject
	{
		public string Name { get; set; }
		public VisualStyleType Type { get; set; }
	}

	public partial class LayerTableRecord
	{
		const string BadNameCharacters = "<>/\\\":;?*|,=`";
		/// <summary>A layer name may not be blank nor hold any of &lt;&gt;/\":;?*|,=`.</summary>
		public new string Name
		{
			get => base.Name;
			set
			{
				if (string.IsNullOrWhiteSpace(value) || value.IndexOfAny(BadNameCharacters.ToCharArray()) >= 0 || value.Length > 255)
					throw new AcException(ErrorStatus.InvalidInput, "invalid layer name");
				base.Name = value;
			}
		}
	}

	public partial class TransactionManager
	{
		/// <summary>Nothing is drawn here, so there is no graphics queue to flush.</summary>
		public void QueueForGraphicsFlush() { }
	}
}
