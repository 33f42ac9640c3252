// Stand-in for the CAD program's underlay model: the hosts that open DWF, DGN and PDF files into items
// (sheets, pages, models), definitions kept in the named-objects dictionary, and references with position,
// scale, rotation, fade, contrast, monochrome, clip boundary and layers.
// What the hosts read from a file (a plain stand-in, no rendering; every thumbnail is a blank 60x60 image):
//   PDF  the pages in the order of the page tree (else of the file), named "1", "2", ...; each page's
//        MediaBox (inherited from its parent when absent) as extents in inches from (0,0); the file's
//        optional-content groups (/Type /OCG, /Name (...)) as the layers of every page. Content inside
//        compressed object streams is not seen. An encrypted file (/Encrypt) fails with status 1203.
//   DWF  a DWF package (zip): the sections of manifest.xml (their title, else name) as sheets; from a
//        section's descriptor resource, a Paper element (width, height, units "mm" or "in") gives the
//        extents and units, and Layer elements (name) the layers. Not a zip: InvalidInput.
//   DGN  a V8 file (compound document) gives one model "Default" with undefined units and unit extents;
//        a V7 file fails with InvalidDwgVersion. A plain text file of lines
//          model NAME MASTERUNITS SUBUNITS MINX MINY MAXX MAXY [partial]   and   level MODEL NAME
//        (units by UnitsValue name) describes models and levels, for hand-made test files.
// A missing file fails with FileNotFound, an unreadable one with FileAccessErr.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum UnderlayLayerState { Off = 0, On = 1 }

	/// <summary>One layer of a reference: its name and state (a copy; storing it back in the collection applies it).</summary>
	public partial class UnderlayLayer
	{
		public UnderlayLayer(string name, UnderlayLayerState state) { Name = name; State = state; }
		public string Name { get; }
		public UnderlayLayerState State { get; set; }
	}

	/// <summary>The layers of one reference; setting an entry applies its state to the reference.</summary>
	public partial class UnderlayLayerCollection : IEnumerable<UnderlayLayer>
	{
		readonly UnderlayReference owner;
		readonly UnderlayLayer[] layers;
		internal UnderlayLayerCollection(UnderlayReference owner, IEnumerable<string> names)
		{
			this.owner = owner;
			layers = names.Select(n => new UnderlayLayer(n, owner.OffLayers.Contains(n) ? UnderlayLayerState.Off : UnderlayLayerState.On)).ToArray();
		}
		public int Count => layers.Length;
		public UnderlayLayer this[int index]
		{
			get => layers[index];
			set
			{
				layers[index] = new UnderlayLayer(layers[index].Name, value.State);
				owner.SetLayerState(layers[index].Name, value.State);
			}
		}
		// an array enumerator: storing an entry back while enumerating is allowed
		public IEnumerator<UnderlayLayer> GetEnumerator() => ((IEnumerable<UnderlayLayer>)layers).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => layers.GetEnumerator();
	}

	/// <summary>One sheet, page or model of an underlay file.</summary>
	public partial class UnderlayItem : IDisposable
	{
		readonly UnitsValue masterUnits, subUnits;
		Bitmap thumbnail;
		internal UnderlayItem(string name, Extents2d extents, UnitsValue masterUnits, UnitsValue subUnits, bool partial, IEnumerable<string> layers)
		{
			Name = name; Extents = extents; this.masterUnits = masterUnits; this.subUnits = subUnits;
			UsingPartialContent = partial; LayerNames = layers.ToList();
		}
		public string Name { get; }
		public Extents2d Extents { get; }
		/// <summary>The item's units: for a DGN model the master or the sub units, as its definition chose.</summary>
		public UnitsValue Units => UseMasterUnits || subUnits == UnitsValue.Undefined ? masterUnits : subUnits;
		internal bool UseMasterUnits { get; set; } = true;
		public bool UsingPartialContent { get; }
		internal List<string> LayerNames { get; }
		/// <summary>A blank image: the stand-in renders nothing.</summary>
		public Bitmap Thumbnail
		{
			get
			{
				if (thumbnail == null) { thumbnail = new Bitmap(60, 60); using (var g = Graphics.FromImage(thumbnail)) g.Clear(System.Drawing.Color.White); }
				return thumbnail;
			}
		}
		/// <summary>Frees the thumbnail; the item stays usable (a definition may still hold it).</summary>
		public void Dispose() { thumbnail?.Dispose(); thumbnail = null; }
	}

	public partial class UnderlayItemCollection : IEnumerable
	{
		readonly List<UnderlayItem> items;
		internal UnderlayItemCollection(List<UnderlayItem> items) { this.items = items; }
		public int Count => items.Count;
		public UnderlayItem this[int index] => items[index];
		public void CopyTo(UnderlayItem[] array, int index) => items.CopyTo(array, index);
		public IEnumerator GetEnumerator() => items.GetEnumerator();
	}

	/// <summary>An opened underlay file and its items.</summary>
	public partial class UnderlayFile : IDisposable
	{
		internal UnderlayFile(string path, List<UnderlayItem> items) { Path = path; Items = new UnderlayItemCollection(items); }
		internal string Path { get; }
		public UnderlayItemCollection Items { get; }
		public void Dispose() { }
	}

	/// <summary>Opens files of one underlay kind.</summary>
	public abstract partial class UnderlayHost
	{
		public static UnderlayHost DwfHost { get; } = new DwfUnderlayHost();
		public static UnderlayHost DgnDocHost { get; } = new DgnUnderlayHost();
		public static UnderlayHost PdfHost { get; } = new PdfUnderlayHost();

		public UnderlayFile GetFile(string path, string password)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) throw new AcException(ErrorStatus.FileNotFound);
			byte[] data;
			try { data = File.ReadAllBytes(path); }
			catch (IOException) { throw new AcException(ErrorStatus.FileAccessErr); }
			catch (UnauthorizedAccessException) { throw new AcException(ErrorStatus.FileAccessErr); }
			try { return new UnderlayFile(path, Read(data)); }
			catch (AcException) { throw; }
			catch (System.Exception e) { throw new AcException(ErrorStatus.InvalidInput, e.Message); }
		}

		internal abstract List<UnderlayItem> Read(byte[] data);

		protected static double Num(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	sealed class PdfUnderlayHost : UnderlayHost
	{
		internal override List<UnderlayItem> Read(byte[] data)
		{
			string text = Encoding.GetEncoding(28591).GetString(data);
			if (!text.StartsWith("%PDF")) throw new AcException(ErrorStatus.InvalidInput);
			if (Regex.IsMatch(text, @"/Encrypt\b")) throw new AcException((ErrorStatus)1203);
			var objects = new Dictionary<int, string>();
			var order = new List<int>();
			foreach (Match m in Regex.Matches(text, @"(\d+)\s+\d+\s+obj\b(.*?)endobj", RegexOptions.Singleline))
			{
				int n = int.Parse(m.Groups[1].Value);
				if (!objects.ContainsKey(n)) order.Add(n);
				objects[n] = m.Groups[2].Value;
			}
			var pages = new List<int>();
			var root = Regex.Match(text, @"/Root\s+(\d+)\s+\d+\s+R");
			if (root.Success && objects.TryGetValue(int.Parse(root.Groups[1].Value), out var catalog))
			{
				var tree = Regex.Match(catalog, @"/Pages\s+(\d+)\s+\d+\s+R");
				if (tree.Success) Collect(objects, int.Parse(tree.Groups[1].Value), pages, 0);
			}
			if (pages.Count == 0) pages = order.Where(n => IsPage(objects[n])).ToList();
			var layers = order.Select(n => objects[n]).Where(b => Regex.IsMatch(b, @"/Type\s*/OCG\b"))
				.Select(b => Regex.Match(b, @"/Name\s*\(((?:[^()\\]|\\.)*)\)")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToList();
			var items = new List<UnderlayItem>();
			for (int i = 0; i < pages.Count; i++)
			{
				double[] box = MediaBox(objects, pages[i]) ?? new double[] { 0, 0, 612, 792 };
				var ext = new Extents2d(0, 0, (box[2] - box[0]) / 72.0, (box[3] - box[1]) / 72.0);
				items.Add(new UnderlayItem((i + 1).ToString(CultureInfo.InvariantCulture), ext, UnitsValue.Inches, UnitsValue.Undefined, false, layers));
			}
			return items;
		}

		static bool IsPage(string body) => Regex.IsMatch(body, @"/Type\s*/Page(?![A-Za-z])");

		static void Collect(Dictionary<int, string> objects, int n, List<int> pages, int depth)
		{
			if (depth > 50 || !objects.TryGetValue(n, out var body)) return;
			if (IsPage(body)) { pages.Add(n); return; }
			var kids = Regex.Match(body, @"/Kids\s*\[([^\]]*)\]");
			if (!kids.Success) return;
			foreach (Match k in Regex.Matches(kids.Groups[1].Value, @"(\d+)\s+\d+\s+R"))
				Collect(objects, int.Parse(k.Groups[1].Value), pages, depth + 1);
		}

		static double[] MediaBox(Dictionary<int, string> objects, int n)
		{
			for (int depth = 0; depth < 50 && objects.TryGetValue(n, out var body); depth++)
			{
				var m = Regex.Match(body, @"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
				if (m.Success) return Enumerable.Range(1, 4).Select(i => Num(m.Groups[i].Value)).ToArray();
				var parent = Regex.Match(body, @"/Parent\s+(\d+)\s+\d+\s+R");
				if (!parent.Success) break;
				n = int.Parse(parent.Groups[1].Value);
			}
			return null;
		}
	}

	sealed class DwfUnderlayHost : UnderlayHost
	{
		internal override List<UnderlayItem> Read(byte[] data)
		{
			ZipArchive zip;
			try { zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read); }
			catch (InvalidDataException) { throw new AcException(ErrorStatus.InvalidInput); }
			using (zip)
			{
				var manifest = Xml(zip, "manifest.xml") ?? throw new AcException(ErrorStatus.InvalidInput);
				var items = new List<UnderlayItem>();
				foreach (XmlElement section in manifest.GetElementsByTagName("*").Cast<XmlElement>().Where(e => e.LocalName == "Section"))
				{
					string name = section.GetAttribute("title");
					if (name.Length == 0) name = section.GetAttribute("name");
					var ext = new Extents2d(0, 0, 1, 1);
					var units = UnitsValue.Undefined;
					var layers = new List<string>();
					var descriptor = section.GetElementsByTagName("*").Cast<XmlElement>()
						.FirstOrDefault(e => e.LocalName == "Resource" && e.GetAttribute("role") == "descriptor");
					var doc = descriptor == null ? null : Xml(zip, descriptor.GetAttribute("href"));
					if (doc != null)
					{
						var all = doc.GetElementsByTagName("*").Cast<XmlElement>().ToList();
						var paper = all.FirstOrDefault(e => e.LocalName == "Paper");
						if (paper != null)
						{
							ext = new Extents2d(0, 0, Num(paper.GetAttribute("width")), Num(paper.GetAttribute("height")));
							units = paper.GetAttribute("units") == "mm" ? UnitsValue.Millimeters : UnitsValue.Inches;
						}
						layers.AddRange(all.Where(e => e.LocalName == "Layer" && e.HasAttribute("name")).Select(e => e.GetAttribute("name")));
					}
					items.Add(new UnderlayItem(name, ext, units, UnitsValue.Undefined, false, layers));
				}
				return items;
			}
		}

		static XmlDocument Xml(ZipArchive zip, string entryName)
		{
			var entry = zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, entryName, StringComparison.OrdinalIgnoreCase));
			if (entry == null) return null;
			var doc = new XmlDocument();
			using (var s = entry.Open()) doc.Load(s);
			return doc;
		}
	}

	sealed class DgnUnderlayHost : UnderlayHost
	{
		internal override List<UnderlayItem> Read(byte[] data)
		{
			if (data.Length >= 4 && data[0] == 0xD0 && data[1] == 0xCF && data[2] == 0x11 && data[3] == 0xE0)
				return new List<UnderlayItem> { new UnderlayItem("Default", new Extents2d(0, 0, 1, 1), UnitsValue.Undefined, UnitsValue.Undefined, false, new string[0]) };
			if (data.Length >= 4 && (data[0] == 0x08 || data[0] == 0xC8) && data[1] == 0x09 && data[2] == 0xFE && data[3] == 0x02)
				throw new AcException(ErrorStatus.InvalidDwgVersion);
			var models = new List<string[]>();
			var levels = new List<string[]>();
			foreach (var raw in Encoding.UTF8.GetString(data).Split('\n'))
			{
				var w = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (w.Length >= 8 && w[0] == "model") models.Add(w);
				else if (w.Length >= 3 && w[0] == "level") levels.Add(w);
			}
			if (models.Count == 0) throw new AcException(ErrorStatus.InvalidInput);
			return models.Select(w => new UnderlayItem(w[1], new Extents2d(Num(w[4]), Num(w[5]), Num(w[6]), Num(w[7])),
				Units(w[2]), Units(w[3]), w.Length > 8 && w[8] == "partial", levels.Where(l => l[1] == w[1]).Select(l => l[2]))).ToList();
		}

		static UnitsValue Units(string s) => (UnitsValue)Enum.Parse(typeof(UnitsValue), s, true);
	}

	/// <summary>A definition: which file (and which item of it) an underlay shows. Kept in the named-objects dictionary.</summary>
	public abstract partial class UnderlayDefinition : DBObject
	{
		[NonSerialized] UnderlayItem item;
		public string SourceFileName { get; set; }
		public string ActiveFileName { get; private set; }
		/// <summary>The name of the item shown (persisted; the item is read again from the file when needed).</summary>
		public string ItemName { get; private set; }
		public bool Loaded { get; private set; }
		internal abstract UnderlayHost Host { get; }

		/// <summary>The sub-dictionary of the named-objects dictionary that holds definitions of this type.</summary>
		public static string GetDictionaryKey(Type definitionType) => "UNDERLAY_" + definitionType.Name.Replace("Definition", "").ToUpperInvariant() + "_DEFINITIONS";

		public UnderlayItem UnderlayItem
		{
			get
			{
				if (item == null && Loaded)
				{
					try { item = PickItem(ActiveFileName ?? Resolve()); ApplyUnits(item); }
					catch (AcException) { }
				}
				return item;
			}
		}

		/// <summary>Finds the file (as given, beside the drawing, or by name in the drawing's folder) and reads its item.</summary>
		public void Load(string password)
		{
			string path = Resolve() ?? throw new AcException(ErrorStatus.FileNotFound);
			item = PickItem(path);
			ApplyUnits(item);
			ActiveFileName = path;
			ItemName = item.Name;
			Loaded = true;
		}

		public void Unload() { Loaded = false; item = null; }

		public void SetUnderlayItem(string sourceFileName, string activeFileName, UnderlayItem underlayItem)
		{
			SourceFileName = sourceFileName;
			ActiveFileName = activeFileName;
			item = underlayItem;
			if (underlayItem != null) { ItemName = underlayItem.Name; Loaded = true; ApplyUnits(underlayItem); }
		}

		internal virtual void ApplyUnits(UnderlayItem i) { }

		UnderlayItem PickItem(string path)
		{
			using (var file = Host.GetFile(path, null))
			{
				var items = file.Items.Cast<UnderlayItem>().ToList();
				if (items.Count == 0) throw new AcException(ErrorStatus.InvalidInput);
				return items.FirstOrDefault(i => i.Name == ItemName) ?? items[0];
			}
		}

		string Resolve()
		{
			if (string.IsNullOrEmpty(SourceFileName)) return null;
			if (File.Exists(SourceFileName)) return Path.GetFullPath(SourceFileName);
			string dir = string.IsNullOrEmpty(db?.Filename) ? null : Path.GetDirectoryName(Path.GetFullPath(db.Filename));
			if (dir == null) return null;
			foreach (var candidate in new[] { Path.Combine(dir, SourceFileName), Path.Combine(dir, Path.GetFileName(SourceFileName)) })
				if (File.Exists(candidate)) return Path.GetFullPath(candidate);
			return null;
		}
	}

	public partial class DwfDefinition : UnderlayDefinition { internal override UnderlayHost Host => UnderlayHost.DwfHost; }
	public partial class PdfDefinition : UnderlayDefinition { internal override UnderlayHost Host => UnderlayHost.PdfHost; }
	public partial class DgnDefinition : UnderlayDefinition
	{
		internal override UnderlayHost Host => UnderlayHost.DgnDocHost;
		/// <summary>Whether the model's master units (else its sub units) count as its units.</summary>
		public bool UseMasterUnits { get; set; } = true;
		internal override void ApplyUnits(UnderlayItem i) { if (i != null) i.UseMasterUnits = UseMasterUnits; }
	}

	/// <summary>An underlay placed in a drawing: a definition shown at a position, scale and rotation.</summary>
	public abstract partial class UnderlayReference : Entity
	{
		public static int DefaultFade => 25;
		public static int DefaultContrast => 20;
		public static int FadeLowerLimit => 0;
		public static int FadeUpperLimit => 80;
		public static int ContrastLowerLimit => 0;
		public static int ContrastUpperLimit => 100;

		int fade = DefaultFade, contrast = DefaultContrast;
		List<Point2d> clipBoundary = new List<Point2d>();
		internal List<string> OffLayers { get; set; } = new List<string>();

		public ObjectId DefinitionId { get; set; }
		public Point3d Position { get; set; }
		public Scale3d ScaleFactors { get; set; } = new Scale3d(1.0);
		public double Rotation { get; set; }
		public Vector3d Normal { get; set; } = Vector3d.ZAxis;
		public bool Monochrome { get; set; }
		public bool IsClipped { get; set; }
		public bool IsClipInverted { get; set; }
		public int Fade
		{
			get => fade;
			set { if (value < FadeLowerLimit || value > FadeUpperLimit) throw new AcException(ErrorStatus.OutOfRange); fade = value; }
		}
		public int Contrast
		{
			get => contrast;
			set { if (value < ContrastLowerLimit || value > ContrastUpperLimit) throw new AcException(ErrorStatus.OutOfRange); contrast = value; }
		}

		/// <summary>Underlay space to world: scale, rotate about the normal, move to the position.</summary>
		public Matrix3d Transform => Matrix3d.Displacement(Position.GetAsVector()) * Matrix3d.PlaneToWorld(Normal)
			* Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin) * Matrix3d.Scaling(ScaleFactors.X, Point3d.Origin);

		UnderlayDefinition Definition => DefinitionId.IsValid ? db?.Lookup(DefinitionId.OldId) as UnderlayDefinition : null;

		/// <summary>The definition's key in its dictionary.</summary>
		public string Name
		{
			get
			{
				var def = Definition;
				return def == null ? "" : (db.Lookup(def.OwnerId.OldId) as DBDictionary)?.NameAt(DefinitionId) ?? "";
			}
		}

		public UnderlayLayerCollection UnderlayLayerCollection
			=> new UnderlayLayerCollection(this, Definition?.UnderlayItem?.LayerNames ?? new List<string>());

		internal void SetLayerState(string name, UnderlayLayerState state)
		{
			OffLayers.Remove(name);
			if (state == UnderlayLayerState.Off) OffLayers.Add(name);
		}

		public Point2d[] GetClipBoundary() => clipBoundary.ToArray();

		/// <summary>Stores the boundary (underlay coordinates): two points are a rectangle's corners, more a polygon; null removes it.</summary>
		public void SetClipBoundary(Point2d[] points)
		{
			if (points == null || points.Length == 0) { clipBoundary = new List<Point2d>(); return; }
			if (points.Length < 2) throw new AcException(ErrorStatus.InvalidInput);
			if (Area(points.Length == 2 ? Corners(points[0], points[1]) : points) < 1e-12) throw new AcException(ErrorStatus.InvalidExtents);
			clipBoundary = points.ToList();
		}

		/// <summary>The polyline's vertices, taken into underlay space and clamped to the item's extents, become the boundary and clipping is on.</summary>
		public void GenerateClipBoundaryFromPline(ObjectId polylineId)
		{
			var pline = db.Lookup(polylineId.OldId) as Polyline ?? throw new AcException(ErrorStatus.WrongObjectType);
			var toUnderlay = Transform.Inverse();
			var ext = Definition?.UnderlayItem?.Extents ?? new Extents2d(0, 0, 1, 1);
			var pts = Enumerable.Range(0, pline.NumberOfVertices).Select(i => pline.GetPoint3dAt(i).TransformBy(toUnderlay))
				.Select(p => new Point2d(Math.Min(Math.Max(p.X, ext.MinPoint.X), ext.MaxPoint.X), Math.Min(Math.Max(p.Y, ext.MinPoint.Y), ext.MaxPoint.Y))).ToList();
			if (pts.Count > 1 && pts[0] == pts[pts.Count - 1]) pts.RemoveAt(pts.Count - 1);
			if (SelfIntersecting(pts)) throw new AcException(ErrorStatus.InvalidInput);
			if (pts.Count < 3 || Area(pts.ToArray()) < 1e-12) throw new AcException(ErrorStatus.InvalidExtents);
			clipBoundary = pts;
			IsClipped = true;
		}

		static Point2d[] Corners(Point2d a, Point2d b) => new[] { a, new Point2d(b.X, a.Y), b, new Point2d(a.X, b.Y) };

		static double Area(Point2d[] p)
		{
			double s = 0;
			for (int i = 0; i < p.Length; i++) { var q = p[(i + 1) % p.Length]; s += p[i].X * q.Y - q.X * p[i].Y; }
			return Math.Abs(s / 2);
		}

		static bool SelfIntersecting(List<Point2d> p)
		{
			int n = p.Count;
			for (int i = 0; i < n; i++)
				for (int j = i + 1; j < n; j++)
				{
					if (j == i + 1 || (i == 0 && j == n - 1)) continue;
					if (Cross(p[i], p[(i + 1) % n], p[j], p[(j + 1) % n])) return true;
				}
			return false;
		}

		static bool Cross(Point2d a, Point2d b, Point2d c, Point2d d)
		{
			double Side(Point2d o, Point2d x, Point2d y) => (x.X - o.X) * (y.Y - o.Y) - (x.Y - o.Y) * (y.X - o.X);
			return Side(a, b, c) * Side(a, b, d) < 0 && Side(c, d, a) * Side(c, d, b) < 0;
		}

		protected override IEnumerable<Point3d> ExtentPoints()
		{
			var ext = Definition?.UnderlayItem?.Extents ?? new Extents2d(0, 0, 1, 1);
			var m = Transform;
			foreach (var p in Corners(ext.MinPoint, ext.MaxPoint)) yield return new Point3d(p.X, p.Y, 0).TransformBy(m);
		}
	}

	public partial class DwfReference : UnderlayReference { }
	public partial class DgnReference : UnderlayReference { }
	public partial class PdfReference : UnderlayReference { }
}
