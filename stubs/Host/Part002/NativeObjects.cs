// Stand-in for the CAD program's native object pointers, as part 002 uses them: the stand-in's objects are their
// own native objects, and a native pointer (UnmanagedObject) is a handle of the object that the native functions
// (Module1) turn back into it. Also the host's runtime pieces part 002 calls: WrapperAttribute, Interop, the
// wrapper factory RXObject.Create, and the native types whose pointers part 002 takes.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;

namespace Hosting
{
	public static class NativeObjects
	{
		static readonly ConditionalWeakTable<object, StrongBox<IntPtr>> pointers = new ConditionalWeakTable<object, StrongBox<IntPtr>>();

		/// <summary>The native pointer of an object: the one it wraps, else a handle of the object itself.</summary>
		public static IntPtr Of(object o) => o == null ? IntPtr.Zero
			: pointers.GetValue(o, x => new StrongBox<IntPtr>(GCHandle.ToIntPtr(GCHandle.Alloc(x, GCHandleType.Weak)))).Value;

		/// <summary>Makes a managed wrapper stand for the native object behind the pointer.</summary>
		internal static void Attach(object wrapper, IntPtr native)
		{
			pointers.Remove(wrapper);
			pointers.Add(wrapper, new StrongBox<IntPtr>(native));
		}

		static readonly System.Collections.Generic.HashSet<IntPtr> kept = new System.Collections.Generic.HashSet<IntPtr>();

		/// <summary>A handle that keeps a native-only object alive until Free.</summary>
		internal static IntPtr Keep(object o)
		{
			var p = GCHandle.ToIntPtr(GCHandle.Alloc(o));
			lock (kept) kept.Add(p);
			return p;
		}

		/// <summary>Frees a kept object; freeing one that is not (or no longer) kept is refused.</summary>
		internal static void Free(IntPtr p)
		{
			lock (kept) if (!kept.Remove(p)) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, "not an allocated native object");
			GCHandle.FromIntPtr(p).Free();
		}

		public static T Resolve<T>(IntPtr p) where T : class => p == IntPtr.Zero ? null : GCHandle.FromIntPtr(p).Target as T;
	}
}

namespace Autodesk.AutoCAD.Runtime
{
	/// <summary>Names the native class a managed class wraps (its RXClass name).</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class WrapperAttribute : Attribute
	{
		public WrapperAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	/// <summary>Turns the native functions' status codes into the host's exception.</summary>
	public static partial class Interop
	{
		public static void Check(int returnValue)
		{
			if (returnValue != (int)ErrorStatus.OK) ThrowExceptionForErrorStatus(returnValue);
		}
	}

	public abstract partial class RXObject
	{
		/// <summary>The wrapper factory: the managed object for a native pointer, of the loaded class whose Wrapper
		/// attribute names the native object's class; the stand-in object itself when no class wraps it.</summary>
		public static RXObject Create(IntPtr unmanagedPointer, bool autoDelete)
		{
			var native = Hosting.NativeObjects.Resolve<RXObject>(unmanagedPointer) ?? throw new Exception(ErrorStatus.NullPtr);
			var name = RXClass.Of(native.GetType()).Name;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				catch (System.Exception) { continue; }
				var wrapper = types.FirstOrDefault(t => typeof(RXObject).IsAssignableFrom(t) && t.GetCustomAttribute<WrapperAttribute>(false)?.Name == name);
				if (wrapper != null)
					return (RXObject)Activator.CreateInstance(wrapper, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { unmanagedPointer, autoDelete }, null);
			}
			return native;
		}
	}
}

/// <summary>Native types part 002 takes pointers to: plain declarations, the pointers being NativeObjects handles.</summary>
public struct AcDbDimAssoc
{
	public enum RotatedDimType { kUnknown = 0, kParallel = 1, kPerpendicular = 2 }
}
public struct AcDbDatabase { }
public struct AcDbClassIterator { }
public struct NativeObjectIdCollection { }
public struct AcDbRegenBlockRefIdStack { }
