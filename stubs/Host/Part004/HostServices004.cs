// Stand-in for host services that part 004 (underlays) calls: drawing units and their conversion, 2d extents,
// symbol-name repair, viewports and their clip entities, raster images, the user registry, text/number
// conversion of distances and angles, runtime modules, and the command condition attribute.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Geometry;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public enum UnitsValue { Undefined = 0, Inches = 1, Feet = 2, Miles = 3, Millimeters = 4, Centimeters = 5, Meters = 6, Kilometers = 7, Yards = 10 }

	public static partial class UnitsConverter
	{
		static double Meters(UnitsValue u)
		{
			switch (u)
			{
				case UnitsValue.Inches: return 0.0254;
				case UnitsValue.Feet: return 0.3048;
				case UnitsValue.Miles: return 1609.344;
				case UnitsValue.Millimeters: return 0.001;
				case UnitsValue.Centimeters: return 0.01;
				case UnitsValue.Kilometers: return 1000;
				case UnitsValue.Yards: return 0.9144;
				default: return 1;
			}
		}
		/// <summary>How many target units one source unit is (1 when either is undefined).</summary>
		public static double GetConversionFactor(UnitsValue from, UnitsValue to)
			=> from == UnitsValue.Undefined || to == UnitsValue.Undefined ? 1.0 : Meters(from) / Meters(to);
	}

	public partial struct Extents2d
	{
		public Extents2d(Point2d min, Point2d max) { MinPoint = min; MaxPoint = max; }
		public Extents2d(double minX, double minY, double maxX, double maxY) : this(new Point2d(minX, minY), new Point2d(maxX, maxY)) { }
		public Point2d MinPoint { get; }
		public Point2d MaxPoint { get; }
	}

	public partial class Database
	{
		public UnitsValue Insunits { get; set; }
		public Vector3d Ucsxdir { get; set; } = Vector3d.XAxis;
		public Vector3d Ucsydir { get; set; } = Vector3d.YAxis;
	}

	public partial struct DBDictionaryEntry
	{
		public static explicit operator System.Collections.DictionaryEntry(DBDictionaryEntry e) => new System.Collections.DictionaryEntry(e.Key, e.Value);
	}

	public static partial class SymbolUtilityServices
	{
		const string Bad = "<>/\\\":;?*|,=`";
		/// <summary>Replaces the characters a symbol name may not hold by underscores (and blanks when not allowed).</summary>
		public static string RepairSymbolName(string name, bool allowVerticalBar)
		{
			if (name == null) return null;
			var sb = new StringBuilder(name.Trim());
			for (int i = 0; i < sb.Length; i++)
				if ((Bad.IndexOf(sb[i]) >= 0 && !(allowVerticalBar && sb[i] == '|')) || char.IsControl(sb[i])) sb[i] = '_';
			return sb.ToString();
		}
	}

	public partial class HostApplicationServices
	{
		/// <summary>The stand-in's registry root for the current user.</summary>
		public string UserRegistryProductRootKey => @"Software\CadStandIn\R1";
		public string Product => "CAD stand-in";
	}

	public partial class Viewport : Entity
	{
		public ObjectId NonRectangularClipEntityId { get; set; }
		public bool NonRectangularClipOn { get; set; }
	}

	public partial class LayoutManager
	{
		public static LayoutManager Current { get; } = new LayoutManager();
		/// <summary>The viewport of the current drawing whose non-rectangular clip entity is the given one, else Null.</summary>
		public ObjectId GetNonRectangularViewportIdFromClipId(ObjectId clipId)
		{
			var db = ApplicationServices.Application.DocumentManager.MdiActiveDocument?.Database;
			if (db == null || clipId.IsNull) return ObjectId.Null;
			var vp = db.Objects.OfType<Viewport>().FirstOrDefault(v => !v.IsErased && v.NonRectangularClipEntityId == clipId);
			return vp == null ? ObjectId.Null : vp.ObjectId;
		}
	}

	public partial class RasterImageDef : DBObject { public string SourceFileName { get; set; } }
	public partial class RasterImage : Entity { public ObjectId ImageDefId { get; set; } }
	public partial class Polyline2d : Curve { }
}

namespace Autodesk.AutoCAD.Geometry
{
	public partial struct Point3d
	{
		/// <summary>The point projected along the plane's normal onto the plane.</summary>
		public Point3d OrthoProject(Plane plane) => this - plane.Normal * (this - plane.PointOnPlane).DotProduct(plane.Normal);
	}
}

namespace Autodesk.AutoCAD.Runtime
{
	/// <summary>Marks a command that needs a file of the host; the stand-in registers it anyway.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
	public partial class FileExistsConditionAttribute : Attribute
	{
		public FileExistsConditionAttribute(string fileName) { FileName = fileName; }
		public string FileName { get; }
	}

	public static partial class Interop
	{
		public static void ThrowExceptionForErrorStatus(int errorStatus) => throw new AcException((ErrorStatus)errorStatus);
	}

	public enum DistanceUnitFormat { Current = 0, Scientific = 1, Decimal = 2, Engineering = 3, Architectural = 4, Fractional = 5 }

	/// <summary>Text to distances and angles and back, as the command line shows them (decimal units, degrees).</summary>
	public static partial class Converter
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		static int Precision(string sysvar) => Convert.ToInt32(ApplicationServices.Application.GetSystemVariable(sysvar));
		static double Parse(string s)
		{
			if (s == null || !double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d)) throw new AcException(ErrorStatus.InvalidInput);
			return d;
		}
		public static double StringToDistance(string s) => Parse(s);
		public static string DistanceToString(double d) => DistanceToString(d, DistanceUnitFormat.Current, -1);
		public static string DistanceToString(double d, DistanceUnitFormat format, int precision)
			=> d.ToString("F" + (precision < 0 ? Precision("LUPREC") : precision), Inv);
		/// <summary>Degrees in the text, radians in the number.</summary>
		public static double StringToAngle(string s) => Parse(s) * Math.PI / 180.0;
		public static string AngleToString(double radians) => (radians * 180.0 / Math.PI).ToString("F" + Precision("AUPREC"), Inv);
	}

	/// <summary>The host's view of the user registry (the stand-in keeps it in Microsoft.Win32's registry; Mono keeps that in files).</summary>
	public static partial class Registry
	{
		public static RegistryKey CurrentUser => new RegistryKey(Microsoft.Win32.Registry.CurrentUser);
	}

	public sealed partial class RegistryKey : IDisposable
	{
		readonly Microsoft.Win32.RegistryKey key;
		internal RegistryKey(Microsoft.Win32.RegistryKey key) { this.key = key; }
		public RegistryKey CreateSubKey(string name) { var k = key.CreateSubKey(name); return k == null ? null : new RegistryKey(k); }
		public RegistryKey OpenSubKey(string name) { var k = key.OpenSubKey(name, true); return k == null ? null : new RegistryKey(k); }
		public void SetValue(string name, object value) => key.SetValue(name, value);
		public object GetValue(string name) => key.GetValue(name);
		public void Dispose() => key.Dispose();
	}
}
