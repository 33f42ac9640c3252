// Stand-in for the CAD program's geometry library: points, vectors, matrices and planes (plain math).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
	public partial class Tolerance
	{
		public static Tolerance Global { get; } = new Tolerance(1e-10, 1e-10);
		public Tolerance(double equalVector, double equalPoint) { EqualVector = equalVector; EqualPoint = equalPoint; }
		public double EqualVector { get; }
		public double EqualPoint { get; }
	}

	public partial struct Point2d
	{
		public double X, Y;
		public Point2d(double x, double y) { X = x; Y = y; }
		public static Point2d Origin => new Point2d(0, 0);
		public double GetDistanceTo(Point2d p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y));
		public bool IsEqualTo(Point2d p) => GetDistanceTo(p) <= Tolerance.Global.EqualPoint;
		public Vector2d GetVectorTo(Point2d p) => new Vector2d(p.X - X, p.Y - Y);
		public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
		public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
		public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
		public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Point2d a, Point2d b) => !(a == b);
		public override bool Equals(object o) => o is Point2d p && p == this;
		public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1})", X, Y);
	}

	public partial struct Vector2d
	{
		public double X, Y;
		public Vector2d(double x, double y) { X = x; Y = y; }
		public double Length => Math.Sqrt(X * X + Y * Y);
		public double Angle => Math.Atan2(Y, X);
	}

	public partial struct Point3d
	{
		public double X, Y, Z;
		public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
		public static Point3d Origin => new Point3d(0, 0, 0);
		public double DistanceTo(Point3d p) => (p - this).Length;
		public Vector3d GetVectorTo(Point3d p) => p - this;
		public Vector3d GetAsVector() => new Vector3d(X, Y, Z);
		public bool IsEqualTo(Point3d p) => DistanceTo(p) <= Tolerance.Global.EqualPoint;
		public bool IsEqualTo(Point3d p, Tolerance t) => DistanceTo(p) <= t.EqualPoint;
		public Point2d Convert2d(Plane plane) { var q = TransformBy(Matrix3d.WorldToPlane(plane)); return new Point2d(q.X, q.Y); }
		public Point3d TransformBy(Matrix3d m) => m.Apply(this, true);
		public Point3d Add(Vector3d v) => this + v;
		public Point3d Subtract(Vector3d v) => this - v;
		public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
		public double[] ToArray() => new[] { X, Y, Z };
		public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
		public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
		public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Point3d operator *(Matrix3d m, Point3d p) => p.TransformBy(m);
		public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Point3d a, Point3d b) => !(a == b);
		public override bool Equals(object o) => o is Point3d p && p == this;
		public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
	}

	public partial struct Vector3d
	{
		public double X, Y, Z;
		public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public static Vector3d XAxis => new Vector3d(1, 0, 0);
		public static Vector3d YAxis => new Vector3d(0, 1, 0);
		public static Vector3d ZAxis => new Vector3d(0, 0, 1);
		public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
		public Vector3d GetNormal() { double l = Length; return l == 0 ? this : new Vector3d(X / l, Y / l, Z / l); }
		public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
		public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
		public Vector3d Negate() => new Vector3d(-X, -Y, -Z);
		public Vector3d MultiplyBy(double f) => new Vector3d(X * f, Y * f, Z * f);
		public Vector3d TransformBy(Matrix3d m) => m.Apply(new Point3d(X, Y, Z), false).GetAsVector();
		public bool IsZeroLength() => Length <= Tolerance.Global.EqualVector;
		public bool IsEqualTo(Vector3d v) => (this - v).Length <= Tolerance.Global.EqualVector;
		public double GetAngleTo(Vector3d v) { double d = Length * v.Length; return d == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / d))); }
		public Vector3d GetPerpendicularVector() => Math.Abs(X) < 0.015625 && Math.Abs(Y) < 0.015625 ? YAxis.CrossProduct(this) : ZAxis.CrossProduct(this);
		public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3d operator -(Vector3d a) => a.Negate();
		public static Vector3d operator *(Vector3d a, double f) => a.MultiplyBy(f);
		public static Vector3d operator *(double f, Vector3d a) => a.MultiplyBy(f);
		public static Vector3d operator /(Vector3d a, double f) => a.MultiplyBy(1 / f);
		public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
		public override bool Equals(object o) => o is Vector3d p && p == this;
		public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
	}

	public partial class Plane
	{
		public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }
		public Plane(Point3d origin, Vector3d normal) { PointOnPlane = origin; Normal = normal.GetNormal(); }
		public Point3d PointOnPlane { get; }
		public Vector3d Normal { get; }
	}

	/// <summary>A 4x4 affine matrix, row-major; points are column vectors.</summary>
	public partial struct Matrix3d
	{
		double[] m;
		double[] M => m ?? (m = new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
		public Matrix3d(double[] values) { m = (double[])values.Clone(); }
		public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });
		public double this[int r, int c] => M[r * 4 + c];
		public double[] ToArray() => (double[])M.Clone();
		public static Matrix3d Displacement(Vector3d v) => new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
		public static Matrix3d Scaling(double s, Point3d center) =>
			new Matrix3d(new double[] { s, 0, 0, center.X * (1 - s), 0, s, 0, center.Y * (1 - s), 0, 0, s, center.Z * (1 - s), 0, 0, 0, 1 });
		public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
		{
			var a = axis.GetNormal(); double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
			var r = new Matrix3d(new double[] {
				t*a.X*a.X + c, t*a.X*a.Y - s*a.Z, t*a.X*a.Z + s*a.Y, 0,
				t*a.X*a.Y + s*a.Z, t*a.Y*a.Y + c, t*a.Y*a.Z - s*a.X, 0,
				t*a.X*a.Z - s*a.Y, t*a.Y*a.Z + s*a.X, t*a.Z*a.Z + c, 0, 0, 0, 0, 1 });
			return Displacement(center.GetAsVector()) * r * Displacement(-center.GetAsVector());
		}
		/// <summary>Maps the plane's coordinate system (origin, axes from the normal) to the world XY.</summary>
		public static Matrix3d PlaneToWorld(Plane p)
		{
			var z = p.Normal; var x = z.GetPerpendicularVector().GetNormal(); var y = z.CrossProduct(x);
			var o = p.PointOnPlane;
			return new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
		}
		public static Matrix3d PlaneToWorld(Vector3d normal) => PlaneToWorld(new Plane(Point3d.Origin, normal));
		public static Matrix3d WorldToPlane(Plane p) => PlaneToWorld(p).Inverse();
		public static Matrix3d WorldToPlane(Vector3d normal) => WorldToPlane(new Plane(Point3d.Origin, normal));
		public static Matrix3d operator *(Matrix3d a, Matrix3d b)
		{
			var r = new double[16];
			for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) { double s = 0; for (int k = 0; k < 4; k++) s += a.M[i * 4 + k] * b.M[k * 4 + j]; r[i * 4 + j] = s; }
			return new Matrix3d(r);
		}
		public Matrix3d PreMultiplyBy(Matrix3d left) => left * this;
		public Matrix3d PostMultiplyBy(Matrix3d right) => this * right;
		/// <summary>The uniform scale of the matrix (length of the transformed X axis).</summary>
		public double GetScale() => new Vector3d(M[0], M[4], M[8]).Length;
		public Matrix3d Inverse()
		{
			var a = ToArray(); var inv = Identity.ToArray();
			for (int c = 0; c < 4; c++)
			{
				int p = c; for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
				for (int k = 0; k < 4; k++) { var t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t; t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t; }
				double d = a[c * 4 + c]; if (d == 0) throw new InvalidOperationException("singular matrix");
				for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
				for (int r = 0; r < 4; r++) if (r != c) { double f = a[r * 4 + c]; for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; } }
			}
			return new Matrix3d(inv);
		}
		internal Point3d Apply(Point3d p, bool translate)
		{
			double w = translate ? 1 : 0; var a = M;
			return new Point3d(a[0] * p.X + a[1] * p.Y + a[2] * p.Z + a[3] * w, a[4] * p.X + a[5] * p.Y + a[6] * p.Z + a[7] * w, a[8] * p.X + a[9] * p.Y + a[10] * p.Z + a[11] * w);
		}
		public bool IsEqualTo(Matrix3d o) { for (int i = 0; i < 16; i++) if (Math.Abs(M[i] - o.M[i]) > 1e-10) return false; return true; }
	}

	public partial class Point3dCollection : List<Point3d>
	{
		public Point3dCollection() { }
		public Point3dCollection(Point3d[] pts) : base(pts) { }
	}

	public partial class Point2dCollection : List<Point2d>
	{
		public Point2dCollection() { }
		public Point2dCollection(Point2d[] pts) : base(pts) { }
	}
}

namespace Autodesk.AutoCAD.Geometry
{
	public partial struct Scale3d
	{
		public double X, Y, Z;
		public Scale3d(double s) : this(s, s, s) { }
		public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
		public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
	}
}
