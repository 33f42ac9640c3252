// Stand-in for the CAD program's action recorder engine (part 003 follows it): one recorder per document that
// records the commands run between ACTRECORD and ACTSTOP with the answers they read, the named macros with
// their most-recently-used list, playback (ACTPLAY re-runs the commands with the recorded answers), and the
// recorder's events. Macros live in memory only.
// Host commands: ACTRECORD; ACTSTOP name (Enter: ActMacroN); ACTPLAY name (Enter: the most recent);
// ACTRENAME old new; ACTCLEAR (forgets every macro).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Hosting;

namespace Autodesk.AutoCAD.MacroRecorder
{
	public interface INode
	{
		INode Parent { get; }
	}

	public interface IMacroNode : INode
	{
		string Name { get; }
		IList<INode> Children { get; }
	}

	public interface IMacroManager { }

	/// <summary>A named macro: the root of its tree, one child per recorded command.</summary>
	public partial class MacroProxy : IMacroNode
	{
		public MacroProxy(string name) { Name = name; }
		public string Name { get; internal set; }
		public INode Parent => null;
		public IList<INode> Children { get; } = new List<INode>();
	}

	/// <summary>One recorded command and the answers it read.</summary>
	public partial class CommandNode : INode
	{
		public CommandNode(INode parent, string commandName) { Parent = parent; CommandName = commandName; }
		public INode Parent { get; }
		public string CommandName { get; }
		public List<string> Inputs { get; } = new List<string>();
	}

	public enum RecorderState { Idle, Recording, Playing }

	/// <summary>A document's recorder: its state and the macro it records or plays (the last one after that).</summary>
	public partial class MacroRecorder
	{
		public RecorderState State { get; internal set; }
		public INode RootNode { get; internal set; }
	}

	public partial class DocumentData
	{
		internal DocumentData(Document doc) { Doc = doc; }
		public Document Doc { get; }
		public MacroRecorder MacroRecorder { get; } = new MacroRecorder();
		[NonSerialized] internal TextReader SavedIn;
	}

	public delegate void CurrentDocumentChangedEventHandler(object sender, DocumentEventArgs e);
	public partial class DocumentEventArgs : EventArgs
	{
		public enum EventId { Created, Activated, Destroyed }
		public DocumentEventArgs(EventId id, DocumentData data) { Id = id; docData = data; }
		public EventId Id { get; }
		public DocumentData docData { get; }
	}

	public delegate void NodeModifiedEventHandler(object sender, NodeModifiedEventArgs e);
	public partial class NodeModifiedEventArgs : EventArgs
	{
		public enum EventId { NodePlayed, NodePlaybackDone }
		public NodeModifiedEventArgs(EventId id, INode node) { Id = id; Node = node; }
		public EventId Id { get; }
		public INode Node { get; }
	}

	public delegate void RecorderStateChangedEventHandler(object sender, EventArgs e);

	public delegate void MacroNameCollectionEventHandler(object sender, MacroProxyModifiedEventArgs e);
	public partial class MacroProxyModifiedEventArgs : EventArgs
	{
		public enum EventId { CollectionCleared, Element_Added, Element_PromotedToEndEXDirectly, Element_Renamed }
		public MacroProxyModifiedEventArgs(EventId id, MacroProxy proxy) { Id = id; Proxy = proxy; }
		public EventId Id { get; }
		public MacroProxy Proxy { get; }
	}

	public delegate void MacroMRUListEventHandler(object sender, MacroMRUListEventArgs e);
	public partial class MacroMRUListEventArgs : EventArgs { }

	/// <summary>The named macros and their most-recently-used list (MRUList[0] the most recent).</summary>
	public partial class MacroManager : IMacroManager
	{
		readonly List<MacroProxy> macros = new List<MacroProxy>();
		public List<string> MRUList { get; } = new List<string>();
		public event MacroNameCollectionEventHandler MacroCollectionModified;
		public event MacroMRUListEventHandler MacroMRUListModified;

		public MacroProxy Find(string name) => macros.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));

		/// <summary>Adds the macro (replacing one of the same name) and makes it the most recent.</summary>
		internal void Add(MacroProxy macro)
		{
			var old = Find(macro.Name);
			if (old != null) macros.Remove(old);
			macros.Add(macro);
			MacroCollectionModified?.Invoke(this, new MacroProxyModifiedEventArgs(MacroProxyModifiedEventArgs.EventId.Element_Added, macro));
			Promote(macro.Name);
		}

		internal void Promote(string name)
		{
			MRUList.RemoveAll(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
			MRUList.Insert(0, name);
			MacroMRUListModified?.Invoke(this, new MacroMRUListEventArgs());
		}

		internal void Rename(MacroProxy macro, string newName)
		{
			int i = MRUList.FindIndex(n => string.Equals(n, macro.Name, StringComparison.OrdinalIgnoreCase));
			macro.Name = newName;
			MacroCollectionModified?.Invoke(this, new MacroProxyModifiedEventArgs(MacroProxyModifiedEventArgs.EventId.Element_Renamed, macro));
			if (i >= 0) { MRUList[i] = newName; MacroMRUListModified?.Invoke(this, new MacroMRUListEventArgs()); }
		}

		internal void Clear()
		{
			macros.Clear();
			MacroCollectionModified?.Invoke(this, new MacroProxyModifiedEventArgs(MacroProxyModifiedEventArgs.EventId.CollectionCleared, null));
			MRUList.Clear();
			MacroMRUListModified?.Invoke(this, new MacroMRUListEventArgs());
		}
	}

	/// <summary>The recorder engine: Instance() is null while the engine is not loaded (see RecorderEngine).</summary>
	public partial class RecorderServices
	{
		static readonly RecorderServices engine = new RecorderServices();
		internal static bool Loaded;
		readonly Dictionary<Document, DocumentData> docs = new Dictionary<Document, DocumentData>();

		RecorderServices()
		{
			var dm = Application.DocumentManager;
			dm.DocumentCreated += (s, e) => Raise(DocumentEventArgs.EventId.Created, e.Document);
			dm.DocumentActivated += (s, e) => Raise(DocumentEventArgs.EventId.Activated, e.Document);
			dm.DocumentToBeDestroyed += (s, e) => { Raise(DocumentEventArgs.EventId.Destroyed, e.Document); docs.Remove(e.Document); };
		}

		public static RecorderServices Instance() => Loaded ? engine : null;

		public MacroManager Macros { get; } = new MacroManager();
		public event CurrentDocumentChangedEventHandler CurrentDocumentChanged;
		public event NodeModifiedEventHandler NodeModified;
		public event RecorderStateChangedEventHandler RecorderStateChanged;

		public DocumentData GetDocumentData() => GetDocumentData(Application.DocumentManager.MdiActiveDocument);

		public DocumentData GetDocumentData(Document doc)
		{
			if (doc == null) return null;
			if (!docs.TryGetValue(doc, out var data))
			{
				docs[doc] = data = new DocumentData(doc);
				doc.CommandWillStart += (s, e) => CommandStarted(data, e.GlobalCommandName);
				doc.CommandEnded += (s, e) => CommandDone(data);
				doc.CommandCancelled += (s, e) => CommandDone(data);
			}
			return data;
		}

		void Raise(DocumentEventArgs.EventId id, Document doc)
		{
			if (Loaded) CurrentDocumentChanged?.Invoke(this, new DocumentEventArgs(id, GetDocumentData(doc)));
		}

		static readonly string[] own = { "ACTRECORD", "ACTSTOP", "ACTPLAY", "ACTRENAME", "ACTCLEAR", "NEW", "OPEN", "CLOSE" };

		/// <summary>While recording: a new command node, fed with the command's answers as it reads them.</summary>
		void CommandStarted(DocumentData data, string command)
		{
			var rec = data.MacroRecorder;
			if (rec.State != RecorderState.Recording || own.Contains(command, StringComparer.OrdinalIgnoreCase)) return;
			var node = new CommandNode(rec.RootNode, command);
			((IMacroNode)rec.RootNode).Children.Add(node);
			node.Inputs.AddRange(Script.PushedAnswers());
			data.SavedIn = Script.In;
			Script.In = new RecordingReader(Script.In, node.Inputs);
		}

		void CommandDone(DocumentData data)
		{
			if (data.SavedIn == null) return;
			Script.In = data.SavedIn;
			data.SavedIn = null;
		}

		sealed class RecordingReader : TextReader
		{
			readonly TextReader inner; readonly List<string> into;
			public RecordingReader(TextReader inner, List<string> into) { this.inner = inner; this.into = into; }
			public override string ReadLine() { var s = inner.ReadLine(); if (s != null) into.Add(s.Trim()); return s; }
			public override int Peek() => inner.Peek();
			public override int Read() => inner.Read();
		}

		internal void Record(DocumentData data)
		{
			data.MacroRecorder.RootNode = new MacroProxy("");
			data.MacroRecorder.State = RecorderState.Recording;
			RecorderStateChanged?.Invoke(data.MacroRecorder, EventArgs.Empty);
		}

		/// <summary>
		/// The stopped macro is kept only in MacroManager's in-memory list, whereas AutoCAD saves a
		/// stopped action macro as an .actm file in its action recording folder.
		/// </summary>
		internal void Stop(DocumentData data, string name)
		{
			var macro = (MacroProxy)data.MacroRecorder.RootNode;
			macro.Name = name;
			Macros.Add(macro);
			data.MacroRecorder.State = RecorderState.Idle;
			RecorderStateChanged?.Invoke(data.MacroRecorder, EventArgs.Empty);
		}

		/// <summary>Re-runs the macro's commands, each reading its recorded answers.</summary>
		internal void Play(DocumentData data, MacroProxy macro)
		{
			var rec = data.MacroRecorder;
			rec.RootNode = macro;
			rec.State = RecorderState.Playing;
			try
			{
				NodeModified?.Invoke(macro, new NodeModifiedEventArgs(NodeModifiedEventArgs.EventId.NodePlayed, macro));
				foreach (CommandNode c in macro.Children.OfType<CommandNode>().ToList())
				{
					var saved = Script.In;
					Script.In = new StringReader(string.Join("\n", c.Inputs));
					try { Host.Run(c.CommandName); }
					finally { Script.In = saved; }
				}
				NodeModified?.Invoke(macro, new NodeModifiedEventArgs(NodeModifiedEventArgs.EventId.NodePlaybackDone, macro));
			}
			finally { rec.State = RecorderState.Idle; }
			Macros.Promote(macro.Name);
		}
	}

	/// <summary>Loads the recorder engine when the host starts (Initialize) and unloads it (Terminate).</summary>
	public class RecorderEngine : IExtensionApplication
	{
		public void Initialize()
		{
			RecorderServices.Instance();
			RecorderServices.Loaded = true;
			Autodesk.Windows.ComponentManager.AddRecorderPanel();
		}

		public void Terminate() => RecorderServices.Loaded = false;
	}

	/// <summary>The host's commands that drive the recorder.</summary>
	public static class RecorderCommands
	{
		static DocumentData Current(RecorderState expected, string message)
		{
			var services = RecorderServices.Instance();
			var data = services?.GetDocumentData();
			if (services == null) { Script.WriteLine("The action recorder is not available."); return null; }
			if (data == null) { Script.WriteLine("No drawing is open."); return null; }
			if (data.MacroRecorder.State != expected) { Script.WriteLine(message); return null; }
			return data;
		}

		[CommandMethod("HOST", "ACTRECORD", CommandFlags.Modal)]
		public static void Record()
		{
			var data = Current(RecorderState.Idle, "The action recorder is busy.");
			if (data == null) return;
			RecorderServices.Instance().Record(data);
			Script.WriteLine("Recording.");
		}

		[CommandMethod("HOST", "ACTSTOP", CommandFlags.Modal)]
		public static void Stop()
		{
			var data = Current(RecorderState.Recording, "Nothing is being recorded.");
			if (data == null) return;
			var name = Script.Ask("Action macro name: ");
			if (name == null) return;
			var services = RecorderServices.Instance();
			if (name.Length == 0)
			{
				int n = 1;
				while (services.Macros.Find("ActMacro" + n) != null) n++;
				name = "ActMacro" + n;
			}
			services.Stop(data, name);
			Script.WriteLine("Macro " + name + " recorded: " + ((IMacroNode)data.MacroRecorder.RootNode).Children.Count + " command(s).");
		}

		[CommandMethod("HOST", "ACTPLAY", CommandFlags.Modal)]
		public static void Play()
		{
			var data = Current(RecorderState.Idle, "The action recorder is busy.");
			if (data == null) return;
			var services = RecorderServices.Instance();
			var name = Script.Ask("Action macro to play <" + services.Macros.MRUList.FirstOrDefault() + ">: ");
			if (name == null) return;
			var macro = services.Macros.Find(name.Length == 0 ? services.Macros.MRUList.FirstOrDefault() : name);
			if (macro == null) { Script.WriteLine("No action macro \"" + name + "\"."); return; }
			services.Play(data, macro);
			Script.WriteLine("Macro " + macro.Name + " played.");
		}

		[CommandMethod("HOST", "ACTRENAME", CommandFlags.Modal)]
		public static void Rename()
		{
			var services = RecorderServices.Instance();
			if (services == null) { Script.WriteLine("The action recorder is not available."); return; }
			var name = Script.Ask("Action macro to rename: ");
			var macro = name == null ? null : services.Macros.Find(name);
			if (macro == null) { Script.WriteLine("No action macro \"" + name + "\"."); return; }
			var newName = Script.Ask("New name: ");
			if (string.IsNullOrEmpty(newName)) return;
			if (services.Macros.Find(newName) != null) { Script.WriteLine("An action macro \"" + newName + "\" exists already."); return; }
			services.Macros.Rename(macro, newName);
		}

		[CommandMethod("HOST", "ACTCLEAR", CommandFlags.Modal)]
		public static void Clear()
		{
			var services = RecorderServices.Instance();
			if (services == null) { Script.WriteLine("The action recorder is not available."); return; }
			services.Macros.Clear();
		}
	}
}

namespace Hosting
{
	public static partial class Script
	{
		/// <summary>The answers given on the current command's line (for the recorder).</summary>
		internal static string[] PushedAnswers() => pushed.ToArray();
	}
}
