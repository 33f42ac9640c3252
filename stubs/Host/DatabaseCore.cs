// Stand-in for the CAD program's drawing database object: the object table, its well-known tables and
// dictionaries, reading and saving through DrawingFile, and xref resolution.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum FileOpenMode { OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenForReadAndAllShare = 3, OpenTryForReadShare = 4 }
	public partial class SecurityParameters { }

	public partial class Database : IDisposable
	{
		[NonSerialized] internal readonly SortedDictionary<long, DBObject> objects = new SortedDictionary<long, DBObject>();
		[NonSerialized] TransactionManager transactionManager;
		[NonSerialized] string filename = "";
		internal long handSeed = 1;
		public ObjectId BlockTableId { get; internal set; }
		public ObjectId LayerTableId { get; internal set; }
		public ObjectId LinetypeTableId { get; internal set; }
		public ObjectId TextStyleTableId { get; internal set; }
		public ObjectId RegAppTableId { get; internal set; }
		public ObjectId NamedObjectsDictionaryId { get; internal set; }
		public ObjectId LayoutDictionaryId { get; internal set; }
		public ObjectId MaterialDictionaryId { get; internal set; }
		public ObjectId Clayer { get; set; }
		public bool TileMode { get; set; } = true;

		public Database() : this(true, true) { }
		/// <summary>
		/// noDocument is ignored in this stub, and with buildDefaultDrawing false the database
		/// starts with no tables at all.
		/// </summary>
		public Database(bool buildDefaultDrawing, bool noDocument)
		{
			if (buildDefaultDrawing) BuildDefault();
		}

		void BuildDefault()
		{
			BlockTableId = AddObject(new BlockTable(), ObjectId.Null);
			LayerTableId = AddObject(new LayerTable(), ObjectId.Null);
			LinetypeTableId = AddObject(new LinetypeTable(), ObjectId.Null);
			TextStyleTableId = AddObject(new TextStyleTable(), ObjectId.Null);
			RegAppTableId = AddObject(new RegAppTable(), ObjectId.Null);
			NamedObjectsDictionaryId = AddObject(new DBDictionary(), ObjectId.Null);
			var nod = (DBDictionary)Lookup(NamedObjectsDictionaryId.OldId);
			LayoutDictionaryId = nod.SetAt("ACAD_LAYOUT", new DBDictionary());
			MaterialDictionaryId = nod.SetAt("ACAD_MATERIAL", new DBDictionary());
			var lt = (LinetypeTable)Lookup(LinetypeTableId.OldId);
			foreach (var n in new[] { "ByBlock", "ByLayer", "Continuous" }) lt.Add(new LinetypeTableRecord { Name = n });
			var mats = (DBDictionary)Lookup(MaterialDictionaryId.OldId);
			foreach (var n in new[] { "ByBlock", "ByLayer", "Global" }) mats.SetAt(n, new Material { Name = n });
			((TextStyleTable)Lookup(TextStyleTableId.OldId)).Add(new TextStyleTableRecord { Name = "Standard" });
			((RegAppTable)Lookup(RegAppTableId.OldId)).Add(new RegAppTableRecord { Name = "ACAD" });
			Clayer = ((LayerTable)Lookup(LayerTableId.OldId)).Add(new LayerTableRecord { Name = "0", LinetypeObjectId = ContinuousLinetype });
			var bt = (BlockTable)Lookup(BlockTableId.OldId);
			var layouts = (DBDictionary)Lookup(LayoutDictionaryId.OldId);
			int tab = 0;
			foreach (var (space, layout) in new[] { (BlockTableRecord.ModelSpace, "Model"), (BlockTableRecord.PaperSpace, "Layout1") })
			{
				var btrId = bt.Add(new BlockTableRecord { Name = space });
				var lay = new Layout { LayoutName = layout, TabOrder = tab++, BlockTableRecordId = btrId };
				((BlockTableRecord)Lookup(btrId.OldId)).LayoutId = layouts.SetAt(layout, lay);
			}
		}

		public TransactionManager TransactionManager => transactionManager ?? (transactionManager = new ApplicationServices.TransactionManager(this));
		public string Filename { get => filename; internal set => filename = value; }
		public string OriginalFileName => filename;
		public ObjectId ByLayerLinetype => ((LinetypeTable)Lookup(LinetypeTableId.OldId))["ByLayer"];
		public ObjectId ByBlockLinetype => ((LinetypeTable)Lookup(LinetypeTableId.OldId))["ByBlock"];
		public ObjectId ContinuousLinetype => ((LinetypeTable)Lookup(LinetypeTableId.OldId))["Continuous"];
		public ObjectId CurrentSpaceId => !blockEditorSpace.IsNull ? blockEditorSpace : ((BlockTable)Lookup(BlockTableId.OldId))[TileMode ? BlockTableRecord.ModelSpace : BlockTableRecord.PaperSpace];
		public long ApproxNumObjects => objects.Count;

		internal bool Contains(long handle) => objects.ContainsKey(handle);
		internal DBObject Lookup(long handle) => objects.TryGetValue(handle, out var o) ? o : null;
		internal IEnumerable<DBObject> Objects => objects.Values.ToList();
		internal IEnumerable<DBObject> ObjectsOwnedBy(ObjectId owner) => objects.Values.Where(o => o.ownerId == owner).ToList();

		/// <summary>Adds a new object with the next handle under the given owner.</summary>
		public ObjectId AddDBObject(DBObject obj) => AddObject(obj, ObjectId.Null);
		internal ObjectId AddObject(DBObject obj, ObjectId owner)
		{
			if (obj.db != null) throw new AcException(ErrorStatus.InvalidInput, "object is already in a database");
			obj.db = this; obj.handle = handSeed++; obj.ownerId = owner; obj.writeEnabled = true;
			objects[obj.handle] = obj;
			ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
			return obj.ObjectId;
		}
		internal void Insert(DBObject obj, long handle)
		{
			obj.db = this; obj.handle = handle; obj.isNew = false; objects[handle] = obj;
			if (handle >= handSeed) handSeed = handle + 1;
		}
		public event ObjectEventHandler ObjectAppended;

		/// <summary>
		/// createIfNotFound and identifier are ignored in this stub, so a handle missing from the
		/// table always throws KeyNotFound, whereas AutoCAD can create an id for it when
		/// createIfNotFound is true.
		/// </summary>
		public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
			=> objects.ContainsKey(objHandle.Value) ? new ObjectId(this, objHandle.Value) : throw new AcException(ErrorStatus.KeyNotFound);
		public bool TryGetObjectId(Handle h, out ObjectId id)
		{
			id = objects.ContainsKey(h.Value) ? new ObjectId(this, h.Value) : ObjectId.Null;
			return !id.IsNull;
		}

		internal Dictionary<long, string> TakeSnapshot() => DrawingFile.Snapshot(this);
		internal void RestoreSnapshot(Dictionary<long, string> s) => DrawingFile.Restore(this, s);

		/// <summary>
		/// The share mode, code-page flag and password are ignored in this stub. The file is read
		/// as text lines through DrawingFile, not as DWG, and any failure other than an AutoCAD
		/// exception becomes DwgNotRecoverable.
		/// </summary>
		public void ReadDwgFile(string fileName, FileShare share, bool allowCPConversion, string password) => Read(fileName);
		public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) => Read(fileName);
		void Read(string fileName)
		{
			if (!File.Exists(fileName)) throw new AcException(ErrorStatus.FileNotFound);
			objects.Clear();
			try { DrawingFile.Read(this, File.ReadAllLines(fileName)); }
			catch (System.Exception e) when (!(e is AcException)) { throw new AcException(ErrorStatus.DwgNotRecoverable, e.Message); }
			filename = Path.GetFullPath(fileName);
			ResolveXrefs(new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase) { [filename] = this });
		}

		/// <summary>Loads each xref block's drawing (relative to this file) and sets its status.</summary>
		void ResolveXrefs(Dictionary<string, Database> seen)
		{
			foreach (var btr in objects.Values.OfType<BlockTableRecord>().Where(b => b.IsFromExternalReference && !b.IsErased))
			{
				string path = Path.IsPathRooted(btr.PathName) ? btr.PathName : Path.Combine(Path.GetDirectoryName(filename) ?? "", btr.PathName);
				btr.xrefDb = null;
				if (btr.IsUnloaded) btr.xrefStatus = XrefStatus.Unloaded;
				else if (!File.Exists(path)) btr.xrefStatus = XrefStatus.FileNotFound;
				else if (!objects.Values.OfType<BlockReference>().Any(r => !r.IsErased && r.BlockTableRecord == btr.ObjectId)) btr.xrefStatus = XrefStatus.Unreferenced;
				else
				{
					var full = Path.GetFullPath(path);
					if (!seen.TryGetValue(full, out var x))
					{
						try { x = new Database(false, true); x.objects.Clear(); DrawingFile.Read(x, File.ReadAllLines(full)); x.filename = full; }
						catch (System.Exception) { x = null; }
						seen[full] = x; x?.ResolveXrefs(seen);
					}
					btr.xrefDb = x; btr.xrefStatus = x == null ? XrefStatus.Unresolved : XrefStatus.Resolved;
				}
			}
		}

		public XrefGraph GetHostDwgXrefGraph(bool includeGhosts)
		{
			var g = new XrefGraph();
			g.nodes.Add(new XrefGraphNode { Name = Path.GetFileNameWithoutExtension(filename), Database = this, XrefStatus = XrefStatus.Resolved });
			var walked = new HashSet<Database> { this };
			void Walk(Database d)
			{
				foreach (var btr in d.objects.Values.OfType<BlockTableRecord>().Where(b => b.IsFromExternalReference && !b.IsErased))
				{
					g.nodes.Add(new XrefGraphNode { BlockTableRecordId = btr.ObjectId, Name = btr.Name, Database = btr.xrefDb, XrefStatus = btr.XrefStatus });
					if (btr.xrefDb != null && walked.Add(btr.xrefDb)) Walk(btr.xrefDb);
				}
			}
			Walk(this);
			return g;
		}

		public void SaveAs(string fileName, DwgVersion version) => SaveAs(fileName, false, version, null);
		/// <summary>
		/// The DWG version and security parameters are ignored in this stub: DrawingFile always
		/// writes its own text format, unlike AutoCAD, which saves in the requested version.
		/// </summary>
		public void SaveAs(string fileName, bool bakAndRename, DwgVersion version, SecurityParameters security)
		{
			var full = Path.GetFullPath(fileName);
			if (File.Exists(full) && new FileInfo(full).IsReadOnly) throw new AcException(ErrorStatus.FileAccessErr);
			if (bakAndRename && File.Exists(full) && ApplicationServices.Application.GetSystemVariable("ISAVEBAK") is short b && b != 0)
				File.Copy(full, Path.ChangeExtension(full, ".bak"), true);
			File.WriteAllLines(full, DrawingFile.Write(this));
			filename = full;
		}

		/// <summary>
		/// Dispose does nothing in this stub, while AutoCAD's releases the database's native
		/// resources.
		/// </summary>
		public void Dispose() { }
	}

	public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
	public partial class ObjectEventArgs : EventArgs
	{
		public ObjectEventArgs(DBObject o) { DBObject = o; }
		public DBObject DBObject { get; }
	}
}
