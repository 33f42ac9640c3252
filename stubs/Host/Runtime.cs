// Stand-in for the CAD program's runtime namespace: command registration attributes, the extension
// application interface, the host exception and its error codes, and runtime class information.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
	[Flags]
	public enum CommandFlags
	{
		Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPerspective = 8, NoMultiple = 0x10,
		NoTileMode = 0x20, NoPaperSpace = 0x40, NoOem = 0x100, Undefined = 0x200, InProgress = 0x400,
		Defun = 0x800, NoNewStack = 0x10000, NoInternalLock = 0x20000, DocReadLock = 0x80000,
		DocExclusiveLock = 0x100000, Session = 0x200000, Interruptible = 0x400000, NoHistory = 0x800000,
		NoUndoMarker = 0x1000000, NoBlockEditor = 0x2000000, NoActionRecording = 0x4000000,
		ActionMacro = 0x8000000, NoInferConstraint = 0x40000000,
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public partial class CommandMethodAttribute : Attribute
	{
		public CommandMethodAttribute(string globalName) : this(null, globalName, null, CommandFlags.Modal, null) { }
		public CommandMethodAttribute(string globalName, CommandFlags flags) : this(null, globalName, null, flags, null) { }
		public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) : this(groupName, globalName, null, flags, null) { }
		public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags) : this(groupName, globalName, localizedNameId, flags, null) { }
		public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags, string helpTopic)
		{ GroupName = groupName; GlobalName = globalName; LocalizedNameId = localizedNameId; Flags = flags; HelpTopic = helpTopic; }
		/// <summary>
		/// The context menu type and help file name are dropped here, unlike AutoCAD, whose
		/// attribute keeps them as ContextMenuExtensionType and HelpFileName.
		/// </summary>
		public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags, Type contextMenuExtensionType, string helpFileName, string helpTopic)
			: this(groupName, globalName, localizedNameId, flags, helpTopic) { }
		public string GroupName { get; }
		public string GlobalName { get; }
		public string LocalizedNameId { get; }
		public CommandFlags Flags { get; }
		public string HelpTopic { get; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public partial class LispFunctionAttribute : Attribute
	{
		public LispFunctionAttribute(string globalName) : this(globalName, null) { }
		public LispFunctionAttribute(string globalName, string localizedNameId) { GlobalName = globalName; LocalizedNameId = localizedNameId; }
		public string GlobalName { get; }
		public string LocalizedNameId { get; }
	}

	public interface IExtensionApplication
	{
		void Initialize();
		void Terminate();
	}

	public enum ErrorStatus
	{
		/// <summary>
		/// Only a few codes are listed, and they are numbered in a row, so past InvalidInput the
		/// numeric values differ from AutoCAD's; compare codes by name, not by number.
		/// </summary>
		OK = 0, NotImplementedYet, NotApplicable, InvalidInput, InvalidExtents, NotInDatabase, NoDatabase,
		WrongDatabase, WasErased, NotOpenForWrite, FileNotFound, FileAccessErr, FileInternalErr,
		DwgNotRecoverable, InvalidDwgVersion, EmptySelection, DataLinkNotFound, DataLinkOtherError,
		DataLinkSourceNotFound, KeyNotFound, DuplicateKey, InvalidKey, NullObjectId, WrongObjectType,
		InvalidLayer, CannotBeErasedByCaller, WasOpenForWrite, InvalidIndex, OutOfRange, NullPtr, UserBreak, OnLockedLayer,
	}

	/// <summary>The host's failure: carries an ErrorStatus.</summary>
	public partial class Exception : System.Exception
	{
		public Exception() : this(ErrorStatus.NotApplicable) { }
		public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
		public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
		public ErrorStatus ErrorStatus { get; }
	}

	/// <summary>Base of the host's wrapped objects.</summary>
	public abstract partial class DisposableWrapper : MarshalByRefObject, IDisposable
	{
		public virtual bool IsDisposed { get; protected set; }
		/// <summary>
		/// Always zero in this stub, unlike AutoCAD, where it points at the wrapped native object.
		/// </summary>
		public IntPtr UnmanagedObject => IntPtr.Zero;
		public bool AutoDelete { get; set; }
		public virtual void Dispose() { IsDisposed = true; }
	}

	public abstract partial class RXObject : DisposableWrapper, ICloneable
	{
		public static RXClass GetClass(Type type) => RXClass.Of(type);
		public virtual object Clone() => MemberwiseClone();
	}

	/// <summary>Runtime class information of a host type: its DXF name and its parent.</summary>
	public partial class RXClass : RXObject
	{
		static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();
		/// <summary>DXF names where they differ from the upper-cased class name.</summary>
		public static readonly Dictionary<string, string> DxfNames = new Dictionary<string, string>
		{
			{ "DBText", "TEXT" }, { "MText", "MTEXT" }, { "BlockReference", "INSERT" }, { "Polyline", "LWPOLYLINE" },
			{ "Polyline2d", "POLYLINE" }, { "DBDictionary", "DICTIONARY" }, { "Xrecord", "XRECORD" },
			{ "BlockTableRecord", "BLOCK_RECORD" }, { "LayerTableRecord", "LAYER" }, { "AttributeDefinition", "ATTDEF" },
			{ "AttributeReference", "ATTRIB" }, { "RasterImage", "IMAGE" }, { "DBPoint", "POINT" },
			{ "RotatedDimension", "DIMENSION" }, { "AlignedDimension", "DIMENSION" },
		};
		RXClass(Type t) { Type = t; }
		public static RXClass Of(Type t) { lock (classes) { if (!classes.TryGetValue(t, out var c)) classes[t] = c = new RXClass(t); return c; } }
		public Type Type { get; }
		/// <summary>
		/// Prefixes the managed type name, so DBText gives AcDbDBText here, unlike AutoCAD, whose
		/// native class name is AcDbText.
		/// </summary>
		public string Name => "AcDb" + Type.Name;
		public string DxfName => DxfNames.TryGetValue(Type.Name, out var n) ? n : Type.Name.ToUpperInvariant();
		public string AppName => Type.Assembly == typeof(RXClass).Assembly ? "ObjectDBX Classes" : Type.Assembly.GetName().Name;
		public RXClass MyParent => Type.BaseType == null ? null : Of(Type.BaseType);
		public bool IsDerivedFrom(RXClass other) => other != null && other.Type.IsAssignableFrom(Type);
		public override string ToString() => Name;
	}
}
