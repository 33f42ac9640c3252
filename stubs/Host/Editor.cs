// Stand-in for the CAD program's editor: prompts answered from the script (Hosting.Script), selection sets
// and filters, and jigs (one scripted sample per drag).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Hosting;

namespace Autodesk.AutoCAD.GraphicsInterface
{
	/// <summary>What a jig draws into: the stand-in draws nothing.</summary>
	public partial class WorldDraw { public WorldGeometry Geometry { get; } = new WorldGeometry(); }
	public partial class WorldGeometry
	{
		public bool Draw(Drawable d) => true;
		public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarker) => true;
		public bool Polygon(Point3dCollection points) => true;
	}
}

namespace Autodesk.AutoCAD.EditorInput
{
	public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

	public partial class Keyword
	{
		public Keyword(string globalName, string localName, string displayName) { GlobalName = globalName; LocalName = localName ?? globalName; DisplayName = displayName ?? LocalName; }
		public string GlobalName { get; set; }
		public string LocalName { get; set; }
		public string DisplayName { get; set; }
		public bool Visible { get; set; } = true;
		public bool Enabled { get; set; } = true;
		public bool IsReadOnly => false;
	}

	public partial class KeywordCollection : IEnumerable
	{
		readonly List<Keyword> list = new List<Keyword>();
		public void Add(string globalName) => Add(globalName, globalName, globalName);
		public void Add(string globalName, string localName) => Add(globalName, localName, localName);
		public void Add(string globalName, string localName, string displayName) => list.Add(new Keyword(globalName, localName, displayName));
		public void Add(string globalName, string localName, string displayName, bool visible, bool enabled)
			=> list.Add(new Keyword(globalName, localName, displayName) { Visible = visible, Enabled = enabled });
		public void Clear() => list.Clear();
		public int Count => list.Count;
		public Keyword this[int i] => list[i];
		public string Default { get; set; }
		public string GetDisplayString(bool showNoDefault) => "[" + string.Join("/", list.Where(k => k.Visible).Select(k => k.DisplayName)) + "]";
		public IEnumerator GetEnumerator() => list.GetEnumerator();

		/// <summary>The global name of the keyword the input names: its global or local name, its capitals
		/// (the abbreviation) or a unique start of its local name, in any case.</summary>
		public string Match(string input)
		{
			input = input.Trim();
			if (input.Length == 0) return null;
			var live = list.Where(k => k.Enabled).ToList();
			var k1 = live.FirstOrDefault(k => string.Equals(k.GlobalName, input, StringComparison.OrdinalIgnoreCase) || string.Equals(k.LocalName, input, StringComparison.OrdinalIgnoreCase))
				?? live.FirstOrDefault(k => string.Equals(new string(k.LocalName.Where(char.IsUpper).ToArray()), input, StringComparison.OrdinalIgnoreCase));
			if (k1 != null) return k1.GlobalName;
			var starts = live.Where(k => k.LocalName.StartsWith(input, StringComparison.OrdinalIgnoreCase)).ToList();
			return starts.Count == 1 ? starts[0].GlobalName : null;
		}
	}

	public abstract partial class PromptOptions
	{
		protected PromptOptions(string message) { Message = message; }
		public string Message { get; set; }
		public KeywordCollection Keywords { get; } = new KeywordCollection();
		public bool AppendKeywordsToMessage { get; set; } = true;
		public bool IsReadOnly => false;
		/// <summary>
		/// Display names are paired with the global keywords by position. A missing display name
		/// takes the global name, and extra display names are dropped. AutoCAD instead throws when
		/// the bracketed list and the global keywords differ in count.
		/// </summary>
		public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
		{
			Message = messageAndKeywords;
			Keywords.Clear();
			var m = Regex.Match(messageAndKeywords, @"\[([^\]]*)\]");
			var locals = m.Success ? m.Groups[1].Value.Split('/') : new string[0];
			var globals = globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < globals.Length; i++) Keywords.Add(globals[i], i < locals.Length ? locals[i] : globals[i]);
		}
		internal string Text => Message + (AppendKeywordsToMessage && Keywords.Count > 0 && !Message.Contains("[") ? " " + Keywords.GetDisplayString(true) : "")
			+ (Keywords.Default != null ? " <" + Keywords.Default + ">" : "") + ": ";
	}

	public partial class PromptPointOptions : PromptOptions
	{
		public PromptPointOptions(string message) : base(message) { }
		public PromptPointOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
		public bool AllowNone { get; set; }
		public bool AllowArbitraryInput { get; set; }
		public bool UseBasePoint { get; set; }
		public Point3d BasePoint { get; set; }
		public bool UseDashedLine { get; set; }
		public bool LimitsChecked { get; set; }
	}
	public partial class PromptCornerOptions : PromptPointOptions
	{
		public PromptCornerOptions(string message, Point3d basePoint) : base(message) { BasePoint = basePoint; UseBasePoint = true; }
	}

	public abstract partial class PromptNumericalOptions : PromptOptions
	{
		protected PromptNumericalOptions(string message) : base(message) { }
		public bool AllowNone { get; set; }
		public bool AllowZero { get; set; } = true;
		public bool AllowNegative { get; set; } = true;
		public bool AllowArbitraryInput { get; set; }
		public bool UseDefaultValue { get; set; }
	}
	public partial class PromptIntegerOptions : PromptNumericalOptions
	{
		public PromptIntegerOptions(string message) : base(message) { }
		public PromptIntegerOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
		public int DefaultValue { get; set; }
		public int LowerLimit { get; set; } = int.MinValue;
		public int UpperLimit { get; set; } = int.MaxValue;
	}
	public partial class PromptDoubleOptions : PromptNumericalOptions
	{
		public PromptDoubleOptions(string message) : base(message) { }
		public PromptDoubleOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
		public double DefaultValue { get; set; }
	}
	public partial class PromptDistanceOptions : PromptDoubleOptions
	{
		public PromptDistanceOptions(string message) : base(message) { }
		public PromptDistanceOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
		public bool UseBasePoint { get; set; }
		public Point3d BasePoint { get; set; }
		public bool Only2d { get; set; }
		public bool UseDashedLine { get; set; }
	}
	/// <summary>Angles are typed in degrees and returned in radians.</summary>
	public partial class PromptAngleOptions : PromptDoubleOptions
	{
		public PromptAngleOptions(string message) : base(message) { }
		public PromptAngleOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
		public bool UseBasePoint { get; set; }
		public Point3d BasePoint { get; set; }
		public bool UseDashedLine { get; set; }
	}
	public partial class PromptStringOptions : PromptOptions
	{
		public PromptStringOptions(string message) : base(message) { }
		public bool AllowSpaces { get; set; }
		public string DefaultValue { get; set; }
		public bool UseDefaultValue { get; set; }
	}
	public partial class PromptKeywordOptions : PromptOptions
	{
		public PromptKeywordOptions(string message) : base(message) { }
		public PromptKeywordOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
		public bool AllowNone { get; set; }
		public bool AllowArbitraryInput { get; set; }
	}
	public partial class PromptEntityOptions : PromptOptions
	{
		internal readonly List<Tuple<Type, bool>> allowed = new List<Tuple<Type, bool>>();
		internal string reject = "Object of wrong type.";
		public PromptEntityOptions(string message) : base(message) { }
		public PromptEntityOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
		public bool AllowNone { get; set; }
		public bool AllowObjectOnLockedLayer { get; set; }
		public void SetRejectMessage(string message) => reject = message;
		/// <summary>
		/// This stub does not check whether SetRejectMessage was called first, and a class added
		/// before it is rejected with the preset text. AutoCAD throws when AddAllowedClass comes
		/// before SetRejectMessage.
		/// </summary>
		public void AddAllowedClass(Type type, bool exactMatch) => allowed.Add(Tuple.Create(type, exactMatch));
		public void RemoveAllowedClass(Type type) => allowed.RemoveAll(t => t.Item1 == type);
	}
	public partial class PromptNestedEntityOptions : PromptOptions
	{
		public PromptNestedEntityOptions(string message) : base(message) { }
		public bool AllowNone { get; set; }
		public Point3d NonInteractivePickPoint { get; set; }
		public bool UseNonInteractivePickPoint { get; set; }
	}
	public partial class PromptOpenFileOptions : PromptOptions
	{
		public PromptOpenFileOptions(string message) : base(message) { }
		public string DialogCaption { get; set; }
		public string DialogName { get; set; }
		public string Filter { get; set; }
		public int FilterIndex { get; set; }
		public string InitialDirectory { get; set; }
		public string InitialFileName { get; set; }
		public bool PreferCommandLine { get; set; }
		public bool AllowUrls { get; set; }
		public bool SearchPath { get; set; }
		public bool TransferRemoteFiles { get; set; }
	}
	public partial class PromptSaveFileOptions : PromptOpenFileOptions
	{
		public PromptSaveFileOptions(string message) : base(message) { }
		public bool DeriveInitialFilenameFromDrawingName { get; set; }
		public bool DisplaySaveOptionsMenuItem { get; set; }
		public bool ForceOverwriteWarningForScriptsAndLisp { get; set; }
	}

	public delegate void SelectionTextInputEventHandler(object sender, SelectionTextInputEventArgs e);
	public partial class SelectionTextInputEventArgs : EventArgs
	{
		internal readonly List<ObjectId> added = new List<ObjectId>();
		public SelectionTextInputEventArgs(string input) { Input = input; }
		public string Input { get; }
		public void AddObjects(ObjectId[] ids) => added.AddRange(ids);
	}

	public partial class PromptSelectionOptions
	{
		public string MessageForAdding { get; set; }
		public string MessageForRemoval { get; set; }
		public bool SingleOnly { get; set; }
		public bool SinglePickInSpace { get; set; }
		public bool AllowDuplicates { get; set; }
		public bool RejectObjectsOnLockedLayers { get; set; }
		public bool RejectObjectsFromNonCurrentSpace { get; set; }
		public bool RejectPaperspaceViewport { get; set; }
		public bool AllowSubSelections { get; set; }
		public bool SelectEverythingInAperture { get; set; }
		public bool ForceSubSelections { get; set; }
		public KeywordCollection Keywords { get; } = new KeywordCollection();
		public void SetKeywords(string keywordsDisplay, string globalKeywords)
		{
			Keywords.Clear();
			var locals = keywordsDisplay.Trim('[', ']', ' ').Split('/');
			var globals = globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < globals.Length; i++) Keywords.Add(globals[i], i < locals.Length ? locals[i] : globals[i]);
		}
		public event SelectionTextInputEventHandler KeywordInput;
		/// <summary>
		/// This stub never raises UnknownInput. An answer that is neither a keyword nor a list of
		/// handles prints an invalid-selection line and the prompt repeats. AutoCAD passes such
		/// input to UnknownInput handlers.
		/// </summary>
		public event SelectionTextInputEventHandler UnknownInput;
		internal bool RaiseKeyword(SelectionTextInputEventArgs e) { if (KeywordInput == null) return false; KeywordInput(this, e); return true; }
	}

	public partial class SelectionFilter
	{
		readonly TypedValue[] values;
		public SelectionFilter(TypedValue[] value) { values = value ?? new TypedValue[0]; }
		public TypedValue[] GetFilter() => values;

		/// <summary>Tests an entity against the filter: type (0), layer (8), layout (410), colour (62) with
		/// wildcards and comma lists, grouped by -4 "&lt;OR", "&lt;AND", "&lt;NOT" ... "OR&gt;".</summary>
		internal bool Matches(Entity e)
		{
			int i = 0;
			return Group(e, ref i, "AND", null);
		}
		bool Group(Entity e, ref int i, string op, string close)
		{
			var results = new List<bool>();
			while (i < values.Length)
			{
				var tv = values[i++];
				if (tv.TypeCode == (short)DxfCode.Operator)
				{
					var s = ((string)tv.Value).Trim().ToUpperInvariant();
					if (s.StartsWith("<")) { var inner = s.Substring(1); results.Add(Group(e, ref i, inner, inner + ">")); continue; }
					if (s == close) break;
					// Any -4 string that neither opens a group nor is the awaited closer is
					// skipped. So AutoCAD's relational tests such as ">" or "!=" have no effect,
					// and the value after them is tested as a plain match.
					continue;
				}
				results.Add(Single(e, tv));
			}
			switch (op)
			{
				case "OR": return results.Any(r => r);
				case "XOR": return results.Count(r => r) == 1;
				case "NOT": return !results.All(r => r);
				default: return results.All(r => r);
			}
		}
		static bool Single(Entity e, TypedValue tv)
		{
			switch (tv.TypeCode)
			{
				case 0: return Wild(e.GetType().Name == "Entity" ? "" : Runtime.RXClass.Of(e.GetType()).DxfName, (string)tv.Value);
				case 8: return Wild(e.Layer, (string)tv.Value);
				case 62: return e.Color.ColorIndex == Convert.ToInt32(tv.Value);
				case 410:
					{
						var btr = e.Database.TransactionManager.GetObject(e.BlockId, OpenMode.ForRead, false, true) as BlockTableRecord;
						var layout = btr != null && !btr.LayoutId.IsNull ? (Layout)btr.LayoutId.GetObject(OpenMode.ForRead) : null;
						return layout != null && Wild(layout.LayoutName, (string)tv.Value);
					}
				// Any group code other than 0, 8, 62 and 410 matches every entity, so it narrows
				// nothing. AutoCAD filters on those codes too.
				default: return true;
			}
		}
		internal static bool Wild(string text, string pattern)
		{
			foreach (var p in pattern.Split(','))
			{
				bool not = p.StartsWith("~");
				// Only *, ?, # and @ act as wildcards here. The wcmatch forms . (any
				// non-alphanumeric), [...] sets and the ` escape are taken literally, because
				// Regex.Escape escapes them. The comma items are alternatives, so Wild("Walls",
				// "W*,Doors") is true on its first item.
				var rx = "^" + Regex.Escape(not ? p.Substring(1) : p).Replace("\\*", ".*").Replace("\\?", ".").Replace("\\#", "[0-9]").Replace("@", "[A-Za-z]") + "$";
				if (Regex.IsMatch(text ?? "", rx, RegexOptions.IgnoreCase) != not) return true;
			}
			return false;
		}
	}

	public partial class SelectedObject
	{
		public SelectedObject(ObjectId id) { ObjectId = id; }
		public ObjectId ObjectId { get; }
	}

	public partial class SelectionSet : IEnumerable
	{
		readonly List<ObjectId> ids;
		SelectionSet(IEnumerable<ObjectId> ids) { this.ids = ids.ToList(); }
		public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids);
		public int Count => ids.Count;
		public ObjectId[] GetObjectIds() => ids.ToArray();
		public SelectedObject this[int index] => new SelectedObject(ids[index]);
		public IEnumerator GetEnumerator() => ids.Select(i => new SelectedObject(i)).ToList().GetEnumerator();
	}

	public partial class PromptResult
	{
		internal PromptResult(PromptStatus status, string s) { Status = status; StringResult = s; }
		public PromptStatus Status { get; }
		public string StringResult { get; }
		public override string ToString() => "(" + Status + "," + StringResult + ")";
	}
	public partial class PromptPointResult : PromptResult
	{
		internal PromptPointResult(PromptStatus status, string s, Point3d value) : base(status, s) { Value = value; }
		public Point3d Value { get; }
	}
	public partial class PromptDoubleResult : PromptResult
	{
		internal PromptDoubleResult(PromptStatus status, string s, double value) : base(status, s) { Value = value; }
		public double Value { get; }
	}
	public partial class PromptIntegerResult : PromptResult
	{
		internal PromptIntegerResult(PromptStatus status, string s, int value) : base(status, s) { Value = value; }
		public int Value { get; }
	}
	public partial class PromptEntityResult : PromptResult
	{
		internal PromptEntityResult(PromptStatus status, string s, ObjectId id, Point3d picked) : base(status, s) { ObjectId = id; PickedPoint = picked; }
		public ObjectId ObjectId { get; }
		public Point3d PickedPoint { get; }
	}
	public partial class PromptNestedEntityResult : PromptEntityResult
	{
		readonly ObjectId[] containers;
		internal PromptNestedEntityResult(PromptStatus status, string s, ObjectId id, Point3d picked, ObjectId[] containers, Matrix3d xform)
			: base(status, s, id, picked) { this.containers = containers; Transform = xform; }
		public Matrix3d Transform { get; }
		public ObjectId[] GetContainers() => containers;
	}
	public partial class PromptSelectionResult
	{
		internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
		public PromptStatus Status { get; }
		public SelectionSet Value { get; }
	}
	public partial class PromptFileNameResult : PromptResult
	{
		internal PromptFileNameResult(PromptStatus status, string s) : base(status, s) { }
		public bool ReadOnly => false;
	}

	public partial class Editor
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		SelectionSet implied;
		internal Editor(Document doc) { Document = doc; }
		public Document Document { get; }
		/// <summary>False: dialogs (task dialogs) are shown and answered from the script.</summary>
		public bool UseCommandLineInterface { get; set; }
		/// <summary>
		/// This is always true here. AutoCAD reports false while a command or prompt is active.
		/// </summary>
		public bool IsQuiescent => true;
		public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
		public ObjectId CurrentViewportObjectId { get; set; }
		/// <summary>
		/// This stays false even inside Drag. AutoCAD reports true while a jig is being dragged.
		/// </summary>
		public bool IsDragging => false;

		public void WriteMessage(string message) => Script.Write(message);
		public void WriteMessage(string message, params object[] parameter) => Script.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
		/// <summary>
		/// Regen, UpdateScreen and TurnForcedPickOn do nothing in this stub, which keeps no view or
		/// cursor. AutoCAD regenerates or refreshes the drawing display.
		/// </summary>
		public void Regen() { }
		public void UpdateScreen() { }
		public void TurnForcedPickOn() { }

		/// <summary>Reads one answer; null is Cancel (*cancel* or the end of the script).</summary>
		static string Ask(string prompt) => Script.Ask(prompt);

		static bool ParsePoint(string s, out Point3d p)
		{
			p = Point3d.Origin;
			var parts = s.Split(',');
			if (parts.Length < 2 || parts.Length > 3) return false;
			var n = new double[3];
			for (int i = 0; i < parts.Length; i++) if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, Inv, out n[i])) return false;
			p = new Point3d(n); return true;
		}

		public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));
		public PromptPointResult GetPoint(PromptPointOptions o)
		{
			while (true)
			{
				var s = Ask(o.Text);
				if (s == null) return new PromptPointResult(PromptStatus.Cancel, null, Point3d.Origin);
				if (s.Length == 0)
					return o.Keywords.Default != null ? new PromptPointResult(PromptStatus.Keyword, o.Keywords.Default, Point3d.Origin) : new PromptPointResult(PromptStatus.None, "", Point3d.Origin);
				if (ParsePoint(s, out var p)) return new PromptPointResult(PromptStatus.OK, s, p);
				var k = o.Keywords.Match(s);
				if (k != null) return new PromptPointResult(PromptStatus.Keyword, k, Point3d.Origin);
				if (o.AllowArbitraryInput) return new PromptPointResult(PromptStatus.Keyword, s, Point3d.Origin);
				Script.WriteLine("Invalid point.");
			}
		}
		public PromptPointResult GetCorner(PromptCornerOptions o) => GetPoint(o);
		public PromptPointResult GetCorner(string message, Point3d basePoint) => GetPoint(new PromptCornerOptions(message, basePoint));

		/// <summary>
		/// Answers are read only as plain invariant decimals. AutoCAD's GetDistance also accepts
		/// two picked points and unit formats such as feet and inches, and its GetAngle reads the
		/// current angle units. For angles this stub always converts degrees to radians, so "90"
		/// gives about 1.5708.
		/// </summary>
		PromptDoubleResult Number(PromptNumericalOptions o, double def, bool integer, Func<double, double> convert)
		{
			while (true)
			{
				var s = Ask(o.Text + (o.UseDefaultValue ? "<" + def.ToString(Inv) + "> " : ""));
				if (s == null) return new PromptDoubleResult(PromptStatus.Cancel, null, 0);
				if (s.Length == 0)
				{
					if (o.UseDefaultValue) return new PromptDoubleResult(PromptStatus.OK, "", def);
					if (o.Keywords.Default != null) return new PromptDoubleResult(PromptStatus.Keyword, o.Keywords.Default, 0);
					return new PromptDoubleResult(PromptStatus.None, "", 0);
				}
				if (double.TryParse(s, NumberStyles.Float, Inv, out var d) && (!integer || d == Math.Floor(d)))
				{
					if (d == 0 && !o.AllowZero) { Script.WriteLine("Requires a nonzero value."); continue; }
					if (d < 0 && !o.AllowNegative) { Script.WriteLine("Value must be positive."); continue; }
					if (o is PromptIntegerOptions io && (d < io.LowerLimit || d > io.UpperLimit)) { Script.WriteLine("Value out of range."); continue; }
					return new PromptDoubleResult(PromptStatus.OK, s, convert(d));
				}
				var k = o.Keywords.Match(s);
				if (k != null) return new PromptDoubleResult(PromptStatus.Keyword, k, 0);
				if (o.AllowArbitraryInput) return new PromptDoubleResult(PromptStatus.Keyword, s, 0);
				Script.WriteLine(integer ? "Requires an integer value." : "Requires numeric value.");
			}
		}
		public PromptIntegerResult GetInteger(string message) => GetInteger(new PromptIntegerOptions(message));
		public PromptIntegerResult GetInteger(PromptIntegerOptions o)
		{
			var r = Number(o, o.DefaultValue, true, d => d);
			return new PromptIntegerResult(r.Status, r.StringResult, (int)r.Value);
		}
		public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));
		public PromptDoubleResult GetDouble(PromptDoubleOptions o) => Number(o, o.DefaultValue, false, d => d);
		public PromptDoubleResult GetDistance(string message) => GetDistance(new PromptDistanceOptions(message));
		public PromptDoubleResult GetDistance(PromptDistanceOptions o) => Number(o, o.DefaultValue, false, d => d);
		public PromptDoubleResult GetAngle(string message) => GetAngle(new PromptAngleOptions(message));
		public PromptDoubleResult GetAngle(PromptAngleOptions o) => Number(o, o.DefaultValue * 180 / Math.PI, false, d => d * Math.PI / 180);

		public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));
		public PromptResult GetString(PromptStringOptions o)
		{
			var s = Ask(o.Text);
			if (s == null) return new PromptResult(PromptStatus.Cancel, null);
			if (s.Length == 0 && o.UseDefaultValue) s = o.DefaultValue;
			if (!o.AllowSpaces && s.Contains(" ")) s = s.Substring(0, s.IndexOf(' '));
			return new PromptResult(PromptStatus.OK, s);
		}

		public PromptResult GetKeywords(string messageAndKeywords, params string[] globalKeywords)
		{
			var o = new PromptKeywordOptions(messageAndKeywords);
			foreach (var k in globalKeywords) o.Keywords.Add(k);
			return GetKeywords(o);
		}
		public PromptResult GetKeywords(PromptKeywordOptions o)
		{
			while (true)
			{
				var s = Ask(o.Text);
				if (s == null) return new PromptResult(PromptStatus.Cancel, null);
				if (s.Length == 0)
				{
					if (o.Keywords.Default != null) return new PromptResult(PromptStatus.OK, o.Keywords.Default);
					if (o.AllowNone) return new PromptResult(PromptStatus.None, "");
					continue;
				}
				var k = o.Keywords.Match(s);
				if (k != null) return new PromptResult(PromptStatus.OK, k);
				if (o.AllowArbitraryInput) return new PromptResult(PromptStatus.OK, s);
				Script.WriteLine("Invalid option keyword.");
			}
		}

		/// <summary>An entity answer: its hex handle, optionally with the picked point as HANDLE@x,y[,z].</summary>
		bool ParseEntity(string s, out ObjectId id, out Point3d picked)
		{
			id = ObjectId.Null; picked = Point3d.Origin;
			var at = s.Split('@');
			if (at.Length == 2 && !ParsePoint(at[1], out picked)) return false;
			if (!long.TryParse(at[0].Trim(), NumberStyles.HexNumber, Inv, out var h)) return false;
			var db = Document.Database;
			if (!db.TryGetObjectId(new Handle(h), out id) || !(db.Lookup(h) is Entity e) || e.IsErased) return false;
			// A handle without "@point" gives the entity's bounding-box minimum as the picked
			// point, or the origin when it has no bounds. AutoCAD returns the cursor position of
			// the pick.
			if (at.Length == 1) picked = e.Bounds?.MinPoint ?? Point3d.Origin;
			return true;
		}

		public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));
		public PromptEntityResult GetEntity(PromptEntityOptions o)
		{
			while (true)
			{
				var s = Ask(o.Text);
				if (s == null) return new PromptEntityResult(PromptStatus.Cancel, null, ObjectId.Null, Point3d.Origin);
				if (s.Length == 0)
				{
					if (o.Keywords.Default != null) return new PromptEntityResult(PromptStatus.Keyword, o.Keywords.Default, ObjectId.Null, Point3d.Origin);
					if (o.AllowNone) return new PromptEntityResult(PromptStatus.None, "", ObjectId.Null, Point3d.Origin);
					continue;
				}
				if (ParseEntity(s, out var id, out var picked))
				{
					var t = Document.Database.Lookup(id.OldId).GetType();
					if (o.allowed.Count > 0 && !o.allowed.Any(a => a.Item2 ? a.Item1 == t : a.Item1.IsAssignableFrom(t))) { Script.WriteLine(o.reject); continue; }
					if (!o.AllowObjectOnLockedLayer && ((Entity)Document.Database.Lookup(id.OldId)).layerId.Database?.Lookup(((Entity)Document.Database.Lookup(id.OldId)).layerId.OldId) is LayerTableRecord l && l.IsLocked)
					{ Script.WriteLine("Object is on a locked layer."); continue; }
					return new PromptEntityResult(PromptStatus.OK, s, id, picked);
				}
				var k = o.Keywords.Match(s);
				if (k != null) return new PromptEntityResult(PromptStatus.Keyword, k, ObjectId.Null, Point3d.Origin);
				Script.WriteLine("Nothing selected.");
			}
		}

		/// <summary>A nested pick: the handles from the outermost block reference to the picked entity, joined by '/';
		/// a plain handle picks a top-level entity.</summary>
		public PromptNestedEntityResult GetNestedEntity(string message) => GetNestedEntity(new PromptNestedEntityOptions(message));
		public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions o)
		{
			while (true)
			{
				var s = Ask(o.Text);
				var none = Matrix3d.Identity;
				if (s == null) return new PromptNestedEntityResult(PromptStatus.Cancel, null, ObjectId.Null, Point3d.Origin, new ObjectId[0], none);
				if (s.Length == 0)
				{
					if (o.Keywords.Default != null) return new PromptNestedEntityResult(PromptStatus.Keyword, o.Keywords.Default, ObjectId.Null, Point3d.Origin, new ObjectId[0], none);
					if (o.AllowNone) return new PromptNestedEntityResult(PromptStatus.None, "", ObjectId.Null, Point3d.Origin, new ObjectId[0], none);
					continue;
				}
				var path = s.Split('/');
				var ids = new List<ObjectId>(); Point3d picked = Point3d.Origin; bool ok = true;
				foreach (var part in path) { if (ParseEntity(part, out var id, out picked)) ids.Add(id); else { ok = false; break; } }
				if (ok)
				{
					var xf = Matrix3d.Identity;
					foreach (var c in ids.Take(ids.Count - 1)) xf = xf * ((BlockReference)Document.Database.Lookup(c.OldId)).BlockTransform;
					var containers = ids.Take(ids.Count - 1).Reverse().ToArray();
					return new PromptNestedEntityResult(PromptStatus.OK, s, ids.Last(), picked, containers, xf);
				}
				var k = o.Keywords.Match(s);
				if (k != null) return new PromptNestedEntityResult(PromptStatus.Keyword, k, ObjectId.Null, Point3d.Origin, new ObjectId[0], none);
				Script.WriteLine("Nothing selected.");
			}
		}

		IEnumerable<Entity> AllEntities()
		{
			var db = Document.Database;
			return db.Objects.OfType<BlockTableRecord>().Where(b => b.IsLayout).SelectMany(b => db.ObjectsOwnedBy(b.ObjectId)).OfType<Entity>().Where(e => !e.IsErased);
		}

		/// <summary>A selection answer: hex handles separated by spaces (or "ALL"); a keyword line raises KeywordInput
		/// and the prompt goes on; an empty line ends with what was selected (Error when nothing).</summary>
		public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);
		public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);
		public PromptSelectionResult GetSelection(PromptSelectionOptions o) => GetSelection(o, null);
		public PromptSelectionResult GetSelection(PromptSelectionOptions o, SelectionFilter filter)
		{
			// A command that uses the pick-first set takes it (once) without prompting.
			if (Host.InProgressHas(Document, Autodesk.AutoCAD.Runtime.CommandFlags.UsePickSet))
			{
				var pickFirst = SelectImplied().Value?.GetObjectIds().Where(id => filter == null || filter.Matches((Entity)Document.Database.Lookup(id.OldId))).ToArray();
				implied = null;
				if (pickFirst?.Length > 0) return new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(pickFirst));
			}
			var chosen = new List<ObjectId>();
			while (true)
			{
				// Only space-separated hex handles and ALL are read. The window, crossing, fence,
				// last, previous and remove modes of AutoCAD's "Select objects" prompt are not.
				// MessageForRemoval is never shown.
				var s = Ask((o.MessageForAdding ?? "Select objects") + ": ");
				if (s == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
				s = s.Trim();
				if (s.Length == 0) break;
				var k = o.Keywords.Match(s);
				if (k != null)
				{
					var e = new SelectionTextInputEventArgs(k);
					if (!o.RaiseKeyword(e)) return new PromptSelectionResult(PromptStatus.Keyword, null);
					chosen.AddRange(e.added);
					continue;
				}
				var picked = new List<ObjectId>(); bool bad = false;
				if (string.Equals(s, "ALL", StringComparison.OrdinalIgnoreCase)) picked.AddRange(AllEntities().Select(x => x.ObjectId));
				else
					foreach (var tok in s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
						if (ParseEntity(tok, out var id, out _)) picked.Add(id); else { Script.WriteLine("*Invalid selection* " + tok); bad = true; }
				if (bad) continue;
				foreach (var id in picked)
				{
					var ent = (Entity)Document.Database.Lookup(id.OldId);
					if (filter != null && !filter.Matches(ent)) continue;
					if (o.RejectObjectsOnLockedLayers && ent.layerId.Database?.Lookup(ent.layerId.OldId) is LayerTableRecord l && l.IsLocked) continue;
					if (!o.AllowDuplicates && chosen.Contains(id)) continue;
					chosen.Add(id);
				}
				if (o.SingleOnly) break;
			}
			return chosen.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(chosen.ToArray()));
		}

		public PromptSelectionResult SelectAll() => SelectAll(null);
		public PromptSelectionResult SelectAll(SelectionFilter filter)
		{
			var ids = AllEntities().Where(e => filter == null || filter.Matches(e)).Select(e => e.ObjectId).ToArray();
			return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(ids));
		}
		/// <summary>The pick-first set (set by SetImpliedSelection or the host's PICKFIRST command).</summary>
		public PromptSelectionResult SelectImplied()
		{
			var live = implied?.GetObjectIds().Where(i => i.IsValid && !i.IsErased).ToArray();
			return live == null || live.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, SelectionSet.FromObjectIds(live));
		}
		public void SetImpliedSelection(ObjectId[] ids) => implied = ids == null ? null : SelectionSet.FromObjectIds(ids);
		public void SetImpliedSelection(SelectionSet set) => implied = set;

		public PromptFileNameResult GetFileNameForOpen(string message) => GetFileNameForOpen(new PromptOpenFileOptions(message));
		public PromptFileNameResult GetFileNameForOpen(PromptOpenFileOptions o) => FileName(o);
		public PromptFileNameResult GetFileNameForSave(string message) => GetFileNameForSave(new PromptSaveFileOptions(message));
		public PromptFileNameResult GetFileNameForSave(PromptSaveFileOptions o) => FileName(o);
		/// <summary>
		/// This stub always reads a typed name and strips surrounding quotes. It ignores Filter,
		/// InitialDirectory and the other dialog options and does not check that the file exists.
		/// AutoCAD shows a file dialog unless the command line is preferred or FILEDIA is 0.
		/// </summary>
		static PromptFileNameResult FileName(PromptOpenFileOptions o)
		{
			var s = Ask(o.Text);
			if (s == null) return new PromptFileNameResult(PromptStatus.Cancel, null);
			if (s.Length == 0) return new PromptFileNameResult(PromptStatus.None, "");
			var k = o.Keywords.Match(s);
			return k != null ? new PromptFileNameResult(PromptStatus.Keyword, k) : new PromptFileNameResult(PromptStatus.OK, s.Trim('"'));
		}

		/// <summary>One scripted sample: the jig's Sampler reads one answer; OK or NoChange ends the drag with OK.</summary>
		public PromptResult Drag(Jig jig)
		{
			var prompts = new JigPrompts();
			var status = jig.Sample(prompts);
			if (prompts.Last == null) return new PromptResult(PromptStatus.Cancel, null);
			// NoChange also runs DoUpdate here, as long as the answer was OK. AutoCAD samples
			// again as the cursor moves and skips Update or WorldDraw when the sampler returns
			// NoChange.
			if (prompts.Last.Status == PromptStatus.OK && status != SamplerStatus.Cancel) jig.DoUpdate();
			return status == SamplerStatus.Cancel && prompts.Last.Status == PromptStatus.OK ? new PromptResult(PromptStatus.Cancel, null) : new PromptResult(prompts.Last.Status, prompts.Last.StringResult);
		}
	}

	public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }
	[Flags]
	public enum UserInputControls
	{
		Accept3dCoordinates = 0x80, AcceptMouseUpAsPoint = 0x100, AcceptOtherInputString = 0x800, AnyBlankTerminatesInput = 0x200,
		DoNotEchoCancelForCtrlC = 4, DoNotUpdateLastPoint = 8, GovernedByOrthoMode = 1, GovernedByUCSDetect = 0x1000, InitialBlankTerminatesInput = 0x400,
		NoDwgLimitsChecking = 0x10, NoNegativeResponseAccepted = 0x40, NoZDirectionOrtho = 0x2000, NoZeroResponseAccepted = 0x20, NullResponseAccepted = 2,
		UseBasePointElevation = 0x4000,
	}
	public enum CursorType { Invisible = -1, NotSet = 0, Crosshair = 1, RectangularCursor = 2, RubberBand = 3, NoSpecialCursor = 4 }

	public abstract partial class JigPromptOptions
	{
		protected JigPromptOptions() { }
		protected JigPromptOptions(string message) { Message = message; }
		public string Message { get; set; }
		public KeywordCollection Keywords { get; } = new KeywordCollection();
		public UserInputControls UserInputControls { get; set; }
		public CursorType Cursor { get; set; }
		public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
		{
			var p = new PromptKeywordOptions(messageAndKeywords, globalKeywords);
			Message = p.Message; Keywords.Clear();
			foreach (Keyword k in p.Keywords) Keywords.Add(k.GlobalName, k.LocalName, k.DisplayName);
		}
	}
	public partial class JigPromptPointOptions : JigPromptOptions
	{
		public JigPromptPointOptions() { }
		public JigPromptPointOptions(string message) : base(message) { }
		public Point3d BasePoint { get; set; }
		public bool UseBasePoint { get; set; }
	}
	public partial class JigPromptDistanceOptions : JigPromptOptions
	{
		public JigPromptDistanceOptions() { }
		public JigPromptDistanceOptions(string message) : base(message) { }
		public Point3d BasePoint { get; set; }
		public bool UseBasePoint { get; set; }
		public double DefaultValue { get; set; }
	}
	public partial class JigPromptAngleOptions : JigPromptOptions
	{
		public JigPromptAngleOptions() { }
		public JigPromptAngleOptions(string message) : base(message) { }
		public Point3d BasePoint { get; set; }
		public bool UseBasePoint { get; set; }
		public double DefaultValue { get; set; }
	}
	public partial class JigPromptStringOptions : JigPromptOptions
	{
		public JigPromptStringOptions() { }
		public JigPromptStringOptions(string message) : base(message) { }
	}

	/// <summary>Jig prompts read the script like the editor's prompts; a blank answer is None (or the default).</summary>
	public partial class JigPrompts
	{
		internal PromptResult Last;
		static PromptPointOptions Point(JigPromptOptions o)
		{
			// Only NullResponseAccepted is carried over from UserInputControls. BasePoint,
			// UseBasePoint and the cursor type have no effect.
			var p = new PromptPointOptions(o.Message) { AllowNone = (o.UserInputControls & UserInputControls.NullResponseAccepted) != 0 };
			foreach (Keyword k in o.Keywords) p.Keywords.Add(k.GlobalName, k.LocalName, k.DisplayName);
			p.Keywords.Default = o.Keywords.Default;
			return p;
		}
		public PromptPointResult AcquirePoint(JigPromptPointOptions o)
		{
			var r = Application.DocumentManager.MdiActiveDocument.Editor.GetPoint(Point(o));
			Last = r; return r;
		}
		public PromptPointResult AcquirePoint(string message) => AcquirePoint(new JigPromptPointOptions(message));
		public PromptDoubleResult AcquireDistance(JigPromptDistanceOptions o)
		{
			// The NoZeroResponseAccepted and NoNegativeResponseAccepted flags are not mapped to
			// AllowZero or AllowNegative, so zero and negative answers are taken. In AutoCAD these
			// flags reject such input. The keyword default is not copied either, unlike in
			// AcquirePoint.
			var p = new PromptDistanceOptions(o.Message) { DefaultValue = o.DefaultValue, AllowNone = (o.UserInputControls & UserInputControls.NullResponseAccepted) != 0 };
			foreach (Keyword k in o.Keywords) p.Keywords.Add(k.GlobalName, k.LocalName, k.DisplayName);
			var r = Application.DocumentManager.MdiActiveDocument.Editor.GetDistance(p);
			Last = r; return r;
		}
		public PromptDoubleResult AcquireAngle(JigPromptAngleOptions o)
		{
			var p = new PromptAngleOptions(o.Message) { DefaultValue = o.DefaultValue, AllowNone = (o.UserInputControls & UserInputControls.NullResponseAccepted) != 0 };
			foreach (Keyword k in o.Keywords) p.Keywords.Add(k.GlobalName, k.LocalName, k.DisplayName);
			var r = Application.DocumentManager.MdiActiveDocument.Editor.GetAngle(p);
			Last = r; return r;
		}
		public PromptResult AcquireString(JigPromptStringOptions o)
		{
			// Keywords set on the jig options are not passed on, so a keyword answer comes back as
			// plain text with status OK.
			var r = Application.DocumentManager.MdiActiveDocument.Editor.GetString(new PromptStringOptions(o.Message) { AllowSpaces = true });
			Last = r; return r;
		}
	}

	public abstract partial class Jig
	{
		protected abstract SamplerStatus Sampler(JigPrompts prompts);
		internal SamplerStatus Sample(JigPrompts p) => Sampler(p);
		internal abstract void DoUpdate();
	}
	public abstract partial class EntityJig : Jig
	{
		protected EntityJig(Entity entity) { Entity = entity; }
		public Entity Entity { get; }
		protected abstract bool Update();
		internal override void DoUpdate() => Update();
		public Entity GetEntity() => Entity;
	}
	public abstract partial class DrawJig : Jig
	{
		protected abstract bool WorldDraw(GraphicsInterface.WorldDraw draw);
		internal override void DoUpdate() => WorldDraw(new GraphicsInterface.WorldDraw());
	}
}
