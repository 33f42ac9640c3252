// Stand-in drawing file format of the host stand-in (used for OPEN, SAVEAS, QSAVE, side databases and xrefs).
//
// A drawing is a text file, one object a line; blank lines and lines starting with # are ignored:
//   DATABASE {"Clayer":"10","TileMode":true,...}      the database's own values (table ids, current layer, ...)
//   <hex handle> <type> {"field":value,...}            one object: its type and its persisted fields
// The type is the class name (host types of Autodesk.AutoCAD.DatabaseServices by their short name, others by
// their full name). Fields are the object's fields and auto-properties; only those that differ from a new
// object of the type are written. Values: numbers, strings, true/false; object ids and handles as hex
// handles ("1F"); points and vectors as "x,y,z" (2d: "x,y"); colours as "ByLayer", "ByBlock", an index or
// "r,g,b"; enums by name; lists as arrays; typed values (xdata, xrecords) as [code,"type",value].
// The owner of an object is its field "ownerId"; "erased" marks erased objects. Example:
//   DATABASE {"BlockTableId":"1","LayerTableId":"2","Clayer":"10"}
//   1F Line {"ownerId":"12","layerId":"10","StartPoint":"0,0,0","EndPoint":"10,0,0"}
// A drawing file written by SAVEAS holds every object, so it is the easiest start for a hand-made drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
	public static class DrawingFile
	{
		const string HostNamespace = "Autodesk.AutoCAD.DatabaseServices.";
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, object> prototypes = new Dictionary<Type, object>();

		public static List<string> Write(Database db)
		{
			var lines = new List<string> { "DATABASE " + Fields(db, db).ToString(Formatting.None) };
			foreach (var o in db.objects.Values.Where(o => !o.erased)) lines.Add(Line(o));
			return lines;
		}

		static string Line(DBObject o) => o.handle.ToString("X") + " " + TypeName(o.GetType()) + " " + Fields(o, o.db).ToString(Formatting.None);

		public static void Read(Database db, IEnumerable<string> lines)
		{
			foreach (var raw in lines)
			{
				var line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				int a = line.IndexOf(' ');
				string head = a < 0 ? line : line.Substring(0, a);
				if (head == "DATABASE") { SetFields(db, JObject.Parse(line.Substring(a + 1)), db); continue; }
				int b = line.IndexOf(' ', a + 1);
				string typeName = b < 0 ? line.Substring(a + 1) : line.Substring(a + 1, b - a - 1);
				var type = FindType(typeName) ?? throw new FormatException("unknown object type " + typeName);
				var obj = (DBObject)New(type);
				db.Insert(obj, long.Parse(head, NumberStyles.HexNumber));
				if (b > 0) SetFields(obj, JObject.Parse(line.Substring(b + 1)), db);
			}
		}

		internal static Dictionary<long, string> Snapshot(Database db)
		{
			var s = db.objects.Values.ToDictionary(o => o.handle, Line);
			s[0] = Fields(db, db).ToString(Formatting.None);
			return s;
		}

		/// <summary>Puts the database back as the snapshot had it; objects that stayed keep their identity.</summary>
		internal static void Restore(Database db, Dictionary<long, string> s)
		{
			foreach (var h in db.objects.Keys.Where(h => !s.ContainsKey(h)).ToList()) db.objects.Remove(h);
			foreach (var kv in s)
			{
				if (kv.Key == 0) { SetFields(db, JObject.Parse(kv.Value), db); continue; }
				var parts = kv.Value.Split(new[] { ' ' }, 3);
				var type = FindType(parts[1]);
				var fresh = (DBObject)New(type);
				SetFields(fresh, JObject.Parse(parts[2]), db);
				if (db.objects.TryGetValue(kv.Key, out var old) && old.GetType() == type)
				{
					foreach (var f in PersistedFields(type)) f.SetValue(old, f.GetValue(fresh));
				}
				else db.Insert(fresh, kv.Key);
			}
		}

		/// <summary>A detached copy of an object's persisted state.</summary>
		internal static DBObject CopyObject(DBObject o)
		{
			var c = (DBObject)New(o.GetType());
			SetFields(c, Fields(o, o.db), o.db);
			c.ownerId = ObjectId.Null;
			return c;
		}

		static string TypeName(Type t) => t.FullName.StartsWith(HostNamespace) && t.Assembly == typeof(DBObject).Assembly ? t.FullName.Substring(HostNamespace.Length) : t.FullName;

		static Type FindType(string name)
		{
			var t = typeof(DBObject).Assembly.GetType(HostNamespace + name) ?? typeof(DBObject).Assembly.GetType(name);
			if (t != null) return t;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				try { t = asm.GetType(name); } catch { t = null; }
				if (t != null) return t;
			}
			return null;
		}

		static object New(Type t)
		{
			var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return c != null ? c.Invoke(null) : FormatterServices.GetUninitializedObject(t);
		}

		static object Prototype(Type t)
		{
			lock (prototypes) { if (!prototypes.TryGetValue(t, out var p)) prototypes[t] = p = t == typeof(Database) ? new Database(false, true) : New(t); return p; }
		}

		static FieldInfo[] PersistedFields(Type type)
		{
			lock (fieldCache)
			{
				if (fieldCache.TryGetValue(type, out var fs)) return fs;
				var list = new List<FieldInfo>();
				for (var t = type; t != null && t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsNotSerialized && !f.IsInitOnly && Supported(f.FieldType)) list.Add(f);
				return fieldCache[type] = list.ToArray();
			}
		}

		static bool Supported(Type t) => !typeof(Delegate).IsAssignableFrom(t) && t != typeof(Database) && !typeof(DBObject).IsAssignableFrom(t)
			&& !typeof(System.Windows.Forms.Control).IsAssignableFrom(t) && t != typeof(object) && !t.IsPointer && t != typeof(IntPtr);

		static string Key(FieldInfo f)
		{
			var n = f.Name;
			return n.StartsWith("<") ? n.Substring(1, n.IndexOf('>') - 1) : n;
		}

		static JObject Fields(object o, Database db)
		{
			var j = new JObject();
			var proto = Prototype(o.GetType());
			foreach (var f in PersistedFields(o.GetType()))
			{
				var v = f.GetValue(o);
				var tok = ToToken(v, db);
				if (proto != null && JToken.DeepEquals(tok, ToToken(f.GetValue(proto), db))) continue;
				j[Key(f)] = tok;
			}
			return j;
		}

		static void SetFields(object o, JObject j, Database db)
		{
			var fields = PersistedFields(o.GetType());
			foreach (var p in j.Properties())
			{
				var f = fields.FirstOrDefault(x => Key(x) == p.Name) ?? fields.FirstOrDefault(x => string.Equals(Key(x), p.Name, StringComparison.OrdinalIgnoreCase));
				if (f != null) f.SetValue(o, FromToken(p.Value, f.FieldType, db));
			}
		}

		static string Num(double d) => d.ToString("R", Inv);

		public static JToken ToToken(object v, Database db)
		{
			switch (v)
			{
				case null: return JValue.CreateNull();
				case string s: return s;
				case bool b: return b;
				case Enum e: return e.ToString();
				case double d: return d;
				case float fl: return fl;
				case DateTime dt: return dt.ToString("o", Inv);
				case Guid g: return g.ToString();
				case byte[] bytes: return Convert.ToBase64String(bytes);
				case ObjectId id: return id.IsNull ? "" : id.Handle.ToString();
				case Handle h: return h.ToString();
				case Point3d p: return Num(p.X) + "," + Num(p.Y) + "," + Num(p.Z);
				case Vector3d p: return Num(p.X) + "," + Num(p.Y) + "," + Num(p.Z);
				case Scale3d p: return Num(p.X) + "," + Num(p.Y) + "," + Num(p.Z);
				case Point2d p: return Num(p.X) + "," + Num(p.Y);
				case Vector2d p: return Num(p.X) + "," + Num(p.Y);
				case Matrix3d m: return new JArray(m.ToArray());
				case Colors.Color c: return c.ToString();
				case Colors.Transparency t: return t.ToString();
				case TypedValue tv: return new JArray(tv.TypeCode, tv.Value?.GetType().Name ?? "null", ToToken(tv.Value, db));
				case ResultBuffer rb: return new JArray(rb.Select(x => ToToken(x, db)));
				case IDictionary dict:
					{
						var j = new JObject();
						foreach (DictionaryEntry e in dict) j[Convert.ToString(e.Key, Inv)] = ToToken(e.Value, db);
						return j;
					}
				case IEnumerable list: return new JArray(list.Cast<object>().Select(x => ToToken(x, db)));
			}
			var t2 = v.GetType();
			if (t2.IsPrimitive || v is decimal) return JToken.FromObject(v);
			var o = new JObject();
			foreach (var f in PersistedFields(t2)) o[Key(f)] = ToToken(f.GetValue(v), db);
			return o;
		}

		static readonly Dictionary<string, Type> tvTypes = new Dictionary<string, Type>
		{
			{ "String", typeof(string) }, { "Int16", typeof(short) }, { "Int32", typeof(int) }, { "Int64", typeof(long) },
			{ "Double", typeof(double) }, { "Boolean", typeof(bool) }, { "Byte", typeof(byte) }, { "Byte[]", typeof(byte[]) },
			{ "ObjectId", typeof(ObjectId) }, { "Handle", typeof(Handle) }, { "Point3d", typeof(Point3d) }, { "Point2d", typeof(Point2d) },
			{ "Vector3d", typeof(Vector3d) },
		};

		static double[] Nums(string s) => s.Split(',').Select(x => double.Parse(x, Inv)).ToArray();

		public static object FromToken(JToken tok, Type t, Database db)
		{
			if (tok == null || tok.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return (string)tok;
			if (t.IsEnum) return Enum.Parse(t, (string)tok, true);
			if (t == typeof(ObjectId)) { var s = (string)tok; return s.Length == 0 || db == null ? ObjectId.Null : new ObjectId(db, long.Parse(s, NumberStyles.HexNumber)); }
			if (t == typeof(Handle)) return new Handle(long.Parse((string)tok, NumberStyles.HexNumber));
			if (t == typeof(Point3d)) return new Point3d(Nums((string)tok));
			if (t == typeof(Vector3d)) { var n = Nums((string)tok); return new Vector3d(n[0], n[1], n.Length > 2 ? n[2] : 0); }
			if (t == typeof(Scale3d)) { var n = Nums((string)tok); return new Scale3d(n[0], n[1], n[2]); }
			if (t == typeof(Point2d)) { var n = Nums((string)tok); return new Point2d(n[0], n[1]); }
			if (t == typeof(Vector2d)) { var n = Nums((string)tok); return new Vector2d(n[0], n[1]); }
			if (t == typeof(Matrix3d)) return new Matrix3d(tok.Select(x => (double)x).ToArray());
			if (t == typeof(Colors.Color)) return Colors.Color.Parse((string)tok);
			if (t == typeof(Colors.Transparency)) return Colors.Transparency.Parse((string)tok);
			if (t == typeof(DateTime)) return DateTime.Parse((string)tok, Inv, DateTimeStyles.RoundtripKind);
			if (t == typeof(Guid)) return Guid.Parse((string)tok);
			if (t == typeof(byte[])) return Convert.FromBase64String((string)tok);
			if (t == typeof(TypedValue))
			{
				var a = (JArray)tok;
				var vt = tvTypes.TryGetValue((string)a[1], out var x) ? x : null;
				return new TypedValue((short)a[0], vt == null ? null : FromToken(a[2], vt, db));
			}
			if (t == typeof(ResultBuffer)) return new ResultBuffer(tok.Select(x => (TypedValue)FromToken(x, typeof(TypedValue), db)).ToArray());
			if (t.IsArray)
			{
				var et = t.GetElementType(); var items = tok.Select(x => FromToken(x, et, db)).ToArray();
				var arr = Array.CreateInstance(et, items.Length); Array.Copy(items, arr, items.Length); return arr;
			}
			if (typeof(IDictionary).IsAssignableFrom(t) && t.IsGenericType)
			{
				var args = t.GetGenericArguments();
				var d = (IDictionary)New(t);
				if (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) && args[0] == typeof(string)) d = (IDictionary)Activator.CreateInstance(t, StringComparer.OrdinalIgnoreCase);
				foreach (var p in ((JObject)tok).Properties())
					d[args[0] == typeof(string) ? p.Name : Convert.ChangeType(p.Name, args[0], Inv)] = FromToken(p.Value, args[1], db);
				return d;
			}
			if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
			{
				var l = (IList)New(t); var et = t.GetGenericArguments()[0];
				foreach (var x in tok) l.Add(FromToken(x, et, db));
				return l;
			}
			if (t.IsPrimitive || t == typeof(decimal)) return tok.ToObject(t);
			if (tok is JObject jo) { var o = New(t); SetFields(o, jo, db); return o; }
			return tok.ToObject(t);
		}
	}
}
