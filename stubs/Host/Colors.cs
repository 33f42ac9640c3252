// Stand-in for the CAD program's colour types: colour by layer, by block or by index (or true colour), and transparency.
using System;

namespace Autodesk.AutoCAD.Colors
{
	/// <summary>
	/// This stub has no LayerOff or LayerFrozen members, unlike the CAD program's ColorMethod,
	/// which defines them as 0xC6 and 0xC7.
	/// </summary>
	public enum ColorMethod : byte { ByLayer = 0xC0, ByBlock = 0xC1, ByColor = 0xC2, ByAci = 0xC3, ByPen = 0xC4, Foreground = 0xC5, None = 0xC8 }
	public enum TransparencyMethod { ByLayer = 0, ByBlock = 1, ByAlpha = 2 }

	public partial class Color
	{
		public ColorMethod ColorMethod { get; private set; }
		public short ColorIndex { get; private set; }
		public byte Red { get; private set; }
		public byte Green { get; private set; }
		public byte Blue { get; private set; }
		Color() { }
		public static Color FromColorIndex(ColorMethod method, short index)
			=> new Color { ColorMethod = method, ColorIndex = method == ColorMethod.ByLayer ? (short)256 : method == ColorMethod.ByBlock ? (short)0 : index };
		public static Color FromColorMethod(ColorMethod method) => FromColorIndex(method, 0);
		public static Color FromRgb(byte r, byte g, byte b) => new Color { ColorMethod = ColorMethod.ByColor, Red = r, Green = g, Blue = b, ColorIndex = -1 };
		public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
		public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
		public bool IsByAci => ColorMethod == ColorMethod.ByAci;
		public override bool Equals(object o) => o is Color c && c.ColorMethod == ColorMethod && c.ColorIndex == ColorIndex && c.Red == Red && c.Green == Green && c.Blue == Blue;
		public override int GetHashCode() => ColorIndex ^ (int)ColorMethod;
		/// <summary>The text form used by the drawing file: ByLayer, ByBlock, an index, or r,g,b.</summary>
		public override string ToString() => IsByLayer ? "ByLayer" : IsByBlock ? "ByBlock" : ColorMethod == ColorMethod.ByColor ? Red + "," + Green + "," + Blue : ColorIndex.ToString();
		public static Color Parse(string s)
		{
			if (string.Equals(s, "ByLayer", StringComparison.OrdinalIgnoreCase)) return FromColorMethod(ColorMethod.ByLayer);
			if (string.Equals(s, "ByBlock", StringComparison.OrdinalIgnoreCase)) return FromColorMethod(ColorMethod.ByBlock);
			var p = s.Split(',');
			return p.Length == 3 ? FromRgb(byte.Parse(p[0]), byte.Parse(p[1]), byte.Parse(p[2])) : FromColorIndex(ColorMethod.ByAci, short.Parse(s));
		}
	}

	public partial struct Transparency
	{
		public Transparency(TransparencyMethod method) { TransparencyMethod = method; Alpha = 255; }
		public Transparency(byte alpha) { TransparencyMethod = TransparencyMethod.ByAlpha; Alpha = alpha; }
		public TransparencyMethod TransparencyMethod { get; private set; }
		public byte Alpha { get; private set; }
		public bool IsByLayer => TransparencyMethod == TransparencyMethod.ByLayer;
		public bool IsByBlock => TransparencyMethod == TransparencyMethod.ByBlock;
		public bool IsByAlpha => TransparencyMethod == TransparencyMethod.ByAlpha;
		public override string ToString() => IsByAlpha ? Alpha.ToString() : TransparencyMethod.ToString();
		public static Transparency Parse(string s) => byte.TryParse(s, out var a) ? new Transparency(a) : new Transparency((TransparencyMethod)Enum.Parse(typeof(TransparencyMethod), s, true));
	}
}
