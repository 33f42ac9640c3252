// Stand-in for the CAD program's application services: the application object with its system variables,
// events and modal dialogs, the document collection and the documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.Windows
{
	/// <summary>The main window of the CAD program: there is none here, so its handle is zero.</summary>
	public partial class Window
	{
		/// <summary>
		/// Always zero in this stub, unlike the CAD program, where this is the handle of its main
		/// window.
		/// </summary>
		public IntPtr Handle => IntPtr.Zero;
		public string Text { get; set; } = "Host";
	}
}

namespace Autodesk.AutoCAD.ApplicationServices
{
	public partial class TransactionManager : DatabaseServices.TransactionManager
	{
		internal TransactionManager(Database db) : base(db) { }
		/// <summary>
		/// These three do nothing in this stub, unlike the CAD program, where they control and
		/// perform the flushing of queued graphics to the screen.
		/// </summary>
		public void EnableGraphicsFlush(bool doEnable) { }
		public void QueueForGraphicsFlush() { }
		public void FlushGraphics() { }
	}

	public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);
	public partial class SystemVariableChangedEventArgs : EventArgs
	{
		public SystemVariableChangedEventArgs(string name, bool changed) { Name = name; Changed = changed; }
		public string Name { get; }
		public bool Changed { get; }
	}

	public static partial class Application
	{
		/// <summary>The system variables with their values, typed as the callers unbox them.</summary>
		internal static readonly Dictionary<string, object> SystemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, Func<Database, object>> dbGet = new Dictionary<string, Func<Database, object>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "CLAYER", d => ((LayerTableRecord)d.Clayer.GetObject(OpenMode.ForRead)).Name },
			{ "TILEMODE", d => (short)(d.TileMode ? 1 : 0) },
			{ "DWGNAME", d => Path.GetFileName(d.Filename) },
			{ "DWGPREFIX", d => (Path.GetDirectoryName(d.Filename) ?? "") + Path.DirectorySeparatorChar },
			{ "DWGTITLED", d => (short)(DocumentManager.GetDocument(d)?.IsUntitled == true ? 0 : 1) },
			{ "INSUNITS", d => (short)d.Insunits },
		};
		static readonly Dictionary<string, Action<Database, object>> dbSet = new Dictionary<string, Action<Database, object>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "CLAYER", (d, v) => d.Clayer = ((LayerTable)d.LayerTableId.GetObject(OpenMode.ForRead))[(string)v] },
			{ "TILEMODE", (d, v) => d.TileMode = Convert.ToInt32(v) != 0 },
			{ "INSUNITS", (d, v) => d.Insunits = (UnitsValue)Convert.ToInt16(v, System.Globalization.CultureInfo.InvariantCulture) },
		};

		static Application() { DefaultSystemVariables(); }

		public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
		public static Autodesk.AutoCAD.Windows.Window MainWindow { get; } = new Autodesk.AutoCAD.Windows.Window();
		/// <summary>
		/// Always false in this stub.
		/// </summary>
		public static bool IsInBackgroundMode => false;

		public static object GetSystemVariable(string name)
		{
			var db = DocumentManager.MdiActiveDocument?.Database;
			if (db != null && dbGet.TryGetValue(name, out var g)) return g(db);
			if (SystemVariables.TryGetValue(name, out var v)) return v;
			throw new AcException(ErrorStatus.InvalidInput, "unknown system variable " + name);
		}

		/// <summary>Stores the value in the type the variable already has, then raises SystemVariableChanged.</summary>
		public static void SetSystemVariable(string name, object value)
		{
			var db = DocumentManager.MdiActiveDocument?.Database;
			if (db != null && dbSet.TryGetValue(name, out var s)) s(db, value);
			else
			{
				if (!SystemVariables.TryGetValue(name, out var old)) throw new AcException(ErrorStatus.InvalidInput, "unknown system variable " + name);
				try { SystemVariables[name] = old == null || value == null ? value : Convert.ChangeType(value, old.GetType(), System.Globalization.CultureInfo.InvariantCulture); }
				catch (System.Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { throw new AcException(ErrorStatus.InvalidInput); }
			}
			SystemVariableChanged?.Invoke(null, new SystemVariableChangedEventArgs(name, true));
		}

		public static event SystemVariableChangedEventHandler SystemVariableChanged;
		public static event EventHandler Idle;
		public static event EventHandler QuitWillStart;
		public static event EventHandler BeginQuit;
		public static event EventHandler QuitAborted;
		internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
		internal static void RaiseQuit() { BeginQuit?.Invoke(null, EventArgs.Empty); QuitWillStart?.Invoke(null, EventArgs.Empty); }

		public static DialogResult ShowModalDialog(Form form) => ShowModalDialog((IWin32Window)null, form, true);
		public static DialogResult ShowModalDialog(IWin32Window owner, Form form) => ShowModalDialog(owner, form, true);
		/// <summary>
		/// The owner handle is ignored and the dialog is shown without an owner; in every overload
		/// persistSizeAndPosition has no effect, unlike the CAD program, which uses it to remember
		/// the dialog's size and position.
		/// </summary>
		public static DialogResult ShowModalDialog(IntPtr owner, Form form) => ShowModalDialog((IWin32Window)null, form, true);
		public static DialogResult ShowModalDialog(IntPtr owner, Form form, bool persistSizeAndPosition) => ShowModalDialog((IWin32Window)null, form, persistSizeAndPosition);
		public static DialogResult ShowModalDialog(IWin32Window owner, Form form, bool persistSizeAndPosition)
			=> owner == null ? form.ShowDialog() : form.ShowDialog(owner);
		/// <summary>
		/// Writes the message as a line of script output instead of showing a message box as the
		/// CAD program does.
		/// </summary>
		public static void ShowAlertDialog(string message) => Hosting.Script.WriteLine("[alert] " + message);
		public static void DoEvents() { if (System.Windows.Forms.Application.OpenForms.Count > 0) System.Windows.Forms.Application.DoEvents(); }
		/// <summary>
		/// Does nothing in this stub, unlike the CAD program, which redraws its screen.
		/// </summary>
		public static void UpdateScreen() { }
	}

	namespace Core
	{
		/// <summary>The core application object: the same application as ApplicationServices.Application.</summary>
		public static partial class Application
		{
			public static DocumentCollection DocumentManager => ApplicationServices.Application.DocumentManager;
			public static Autodesk.AutoCAD.Windows.Window MainWindow => ApplicationServices.Application.MainWindow;
			public static object GetSystemVariable(string name) => ApplicationServices.Application.GetSystemVariable(name);
			public static void SetSystemVariable(string name, object value) => ApplicationServices.Application.SetSystemVariable(name, value);
			public static void UpdateScreen() { }
		}
	}

	public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
	public partial class DocumentCollectionEventArgs : EventArgs
	{
		public DocumentCollectionEventArgs(Document doc) { Document = doc; }
		public Document Document { get; }
	}
	public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);
	public partial class DocumentDestroyedEventArgs : EventArgs
	{
		public DocumentDestroyedEventArgs(string fileName) { FileName = fileName; }
		public string FileName { get; }
	}

	public partial class DocumentCollection : IEnumerable
	{
		readonly List<Document> docs = new List<Document>();
		Document active;
		int untitled;
		public int Count => docs.Count;
		public bool IsApplicationContext { get; internal set; }
		public Document CurrentDocument => active;
		public Document MdiActiveDocument
		{
			get => active;
			set
			{
				if (active == value) return;
				active = value;
				if (value != null) { DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value)); DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(value)); }
			}
		}
		public event DocumentCollectionEventHandler DocumentCreated;
		public event DocumentCollectionEventHandler DocumentToBeDestroyed;
		public event DocumentDestroyedEventHandler DocumentDestroyed;
		public event DocumentCollectionEventHandler DocumentActivated;
		public event DocumentCollectionEventHandler DocumentBecameCurrent;
		public event DocumentCollectionEventHandler DocumentToBeDeactivated;

		public Document Open(string fileName) => Open(fileName, false);
		public Document Open(string fileName, bool forReadOnly) => Open(fileName, forReadOnly, null);
		/// <summary>Reads the drawing file into a new document and makes it current. In recover mode
		/// (Utils.SetRecoverRequestedMode) the drawing is audited and, with AUDITCTL 1, the audit log written.</summary>
		public Document Open(string fileName, bool forReadOnly, string password)
		{
			var full = Path.GetFullPath(fileName);
			if (!File.Exists(full)) throw new AcException(ErrorStatus.FileNotFound);
			var db = new Database(false, true);
			db.ReadDwgFile(full, FileShare.Read, false, password);
			if (Internal.Utils.RecoverRequested) Hosting.Audit.Run(db, true);
			var doc = new Document(db) { IsReadOnly = forReadOnly || new FileInfo(full).IsReadOnly };
			return AddDocument(doc);
		}
		/// <summary>A new untitled drawing.</summary>
		public Document Add(string templateFileName)
		{
			var db = templateFileName != null && File.Exists(templateFileName) ? ReadTemplate(templateFileName) : new Database(true, false);
			db.Filename = Path.GetFullPath("Drawing" + (++untitled) + ".dwg");
			return AddDocument(new Document(db) { IsUntitled = true });
		}
		static Database ReadTemplate(string path) { var d = new Database(false, true); d.ReadDwgFile(path, FileShare.Read, false, null); return d; }
		internal Document AddDocument(Document doc)
		{
			docs.Add(doc);
			DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
			MdiActiveDocument = doc;
			return doc;
		}
		internal void Close(Document doc)
		{
			DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
			docs.Remove(doc);
			if (active == doc) { active = null; MdiActiveDocument = docs.LastOrDefault(); }
			DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(doc.Name));
		}
		public Document GetDocument(Database db) => docs.FirstOrDefault(d => d.Database == db);
		public IEnumerator GetEnumerator() => docs.ToList().GetEnumerator();
	}

	public sealed partial class DocumentLock : IDisposable
	{
		/// <summary>
		/// Releases nothing in this stub, because LockDocument takes no lock, unlike the CAD
		/// program, where disposing the lock unlocks the document.
		/// </summary>
		public void Dispose() { }
	}

	public delegate void CommandEventHandler(object sender, CommandEventArgs e);
	public partial class CommandEventArgs : EventArgs
	{
		public CommandEventArgs(string name) { GlobalCommandName = name; }
		public string GlobalCommandName { get; }
	}

	public partial class Document
	{
		internal Document(Database db) { Database = db; Editor = new Editor(this); }
		public Database Database { get; }
		public Editor Editor { get; }
		public string Name => Database.Filename;
		public bool IsReadOnly { get; internal set; }
		public bool IsUntitled { get; internal set; }
		public bool IsActive => Application.DocumentManager.MdiActiveDocument == this;
		public string CommandInProgress { get; internal set; } = "";
		public Hashtable UserData { get; } = new Hashtable();
		public TransactionManager TransactionManager => (TransactionManager)Database.TransactionManager;
		public DocumentLock LockDocument() => new DocumentLock();
		/// <summary>
		/// The mode, the command names and promptIfFails are all ignored in this stub.
		/// </summary>
		public DocumentLock LockDocument(DocumentLockMode mode, string globalCommandName, string localCommandName, bool promptIfFails) => new DocumentLock();
		public void CloseAndDiscard() => Application.DocumentManager.Close(this);
		public void CloseAndSave(string fileName) { Database.SaveAs(fileName, DwgVersion.Current); Application.DocumentManager.Close(this); }
		/// <summary>Queues a command line; it runs when the current command has ended.</summary>
		public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
			=> Hosting.Host.Queue(command);
		public event CommandEventHandler CommandWillStart;
		public event CommandEventHandler CommandEnded;
		public event CommandEventHandler CommandCancelled;
		public event CommandEventHandler CommandFailed;
		public event CommandEventHandler UnknownCommand;
		internal void RaiseCommand(string which, string name)
		{
			var e = new CommandEventArgs(name);
			switch (which)
			{
				case "start": CommandWillStart?.Invoke(this, e); break;
				case "end": CommandEnded?.Invoke(this, e); break;
				case "cancel": CommandCancelled?.Invoke(this, e); break;
				case "fail": CommandFailed?.Invoke(this, e); break;
				default: UnknownCommand?.Invoke(this, e); break;
			}
		}
	}

	[Flags] public enum DocumentLockMode { NotLocked = 0, Read = 1, ProtectedAutoWrite = 2, AutoWrite = 4, Write = 8, ExclusiveWrite = 16 }
}
