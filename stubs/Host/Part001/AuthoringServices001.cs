// Stand-in for the CAD program's block-authoring services as part 001 calls them: AcAeNetServices
// (the five dialog procedures a plug-in registers, parameter kinds, new user parameters), host
// commands that fire each registered procedure from a script, the block editor (BEDIT/BCLOSE and the
// BLOCKEDITOR variable), the product language id, and ShowModalWindow.
using System;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal.DatabaseServices;
using Hosting;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
	using Autodesk.AutoCAD.Internal.DatabaseServices;

	public delegate bool InvokeLookupDialog(ObjectId lookupActionId);
	public delegate bool InvokeBTableDialog(ObjectId tableId);
	public delegate int InvokeBTableDialog2(BlockPropertiesTable table, int activeRow);
	public delegate bool InvokeBTableDialog3(ObjectId tableId, bool newButton);
	public delegate void InvokeBESettings();

	/// <summary>The host's block-authoring services: dialogs registered by a plug-in, parameter kinds, new parameters.</summary>
	public static partial class AcAeNetServices
	{
		[Flags] public enum BlockParameterType { None = 0, InputParameter = 1, OutputParameter = 2, UserDefinedPositionParameter = 4 }
		public enum UserParameterType { Distance, Angle, Real, Integer, FlipState, VisibilityState, UserDistInvisible }

		public static InvokeLookupDialog LookupDialogProc { get; private set; }
		public static InvokeBTableDialog BTableDialogProc { get; private set; }
		public static InvokeBTableDialog2 BTableDialog2Proc { get; private set; }
		public static InvokeBTableDialog3 BTableDialog3Proc { get; private set; }
		public static InvokeBESettings BESettingsProc { get; private set; }

		public static void SetInvokeLookupDialogProc(InvokeLookupDialog proc) => LookupDialogProc = proc;
		public static void SetInvokeBTableDialogProc(InvokeBTableDialog proc) => BTableDialogProc = proc;
		public static void SetInvokeBTableDialog2Proc(InvokeBTableDialog2 proc) => BTableDialog2Proc = proc;
		public static void SetInvokeBTableDialog3Proc(InvokeBTableDialog3 proc) => BTableDialog3Proc = proc;
		public static void SetInvokeBESettingsProc(InvokeBESettings proc) => BESettingsProc = proc;

		/// <summary>Parameters with a value are both read and set by actions; tables are neither.</summary>
		public static BlockParameterType GetBlockParameterType(BlockParameter p)
			=> p is BlockPropertiesTable ? BlockParameterType.None : BlockParameterType.InputParameter | BlockParameterType.OutputParameter;

		public static UserParameterType GetUserParameterType(BlockParameter p)
		{
			switch (p)
			{
				case BlockFlipParameter _: return UserParameterType.FlipState;
				case BlockUserParameter u when u.UserParamType == Internal.DatabaseServices.UserParameterType.Angle: return UserParameterType.Angle;
				case BlockUserParameter u when u.UserParamType == Internal.DatabaseServices.UserParameterType.Real: return UserParameterType.Real;
				case BlockUserParameter u when u.UserParamType == Internal.DatabaseServices.UserParameterType.Integer: return UserParameterType.Integer;
				case BlockUserParameter u when u.UserParamType == Internal.DatabaseServices.UserParameterType.String: return UserParameterType.VisibilityState;
				case BlockUserParameter _: return UserParameterType.Distance;
				default: return UserParameterType.UserDistInvisible;
			}
		}

		static Database Db => Application.DocumentManager.MdiActiveDocument.Database;
		static EvalGraph Graph(bool create) => EvalGraph.OfBlock(Db.CurrentSpaceId, create);
		static bool NameUsed(string name)
		{
			var g = Graph(false);
			return g != null && Db.ObjectsOwnedBy(g.ObjectId).OfType<BlockParameter>().Any(p => !p.IsErased && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The prefix followed by the smallest number no parameter of the edited block uses.</summary>
		public static string GenerateUniqueVariableName(string prefix)
		{
			for (int i = 1; ; i++) if (!NameUsed(prefix + i)) return prefix + i;
		}

		/// <summary>
		/// Adds a parameter to the block being edited; Null (with a message) when the name is not a new
		/// name of letters, digits and underscores starting with a letter, or the value does not suit the type.
		/// </summary>
		public static ObjectId CreateParameter(string name, string value, UserParameterType type, bool showInProperties)
		{
			var ed = Application.DocumentManager.MdiActiveDocument.Editor;
			name = (name ?? "").Trim();
			if (name.Length == 0 || !char.IsLetter(name[0]) || !name.All(c => char.IsLetterOrDigit(c) || c == '_') || NameUsed(name))
			{
				ed.WriteMessage("\nInvalid or duplicate parameter name: " + name);
				return ObjectId.Null;
			}
			BlockParameter p;
			try
			{
				switch (type)
				{
					case UserParameterType.Distance: p = new BlockUserParameter { UserParamType = Internal.DatabaseServices.UserParameterType.Distance, Value = Converter.StringToDistance(value) }; break;
					case UserParameterType.Angle: p = new BlockUserParameter { UserParamType = Internal.DatabaseServices.UserParameterType.Angle, Value = Converter.StringToAngle(value) }; break;
					case UserParameterType.Real: p = new BlockUserParameter { UserParamType = Internal.DatabaseServices.UserParameterType.Real, Value = double.Parse(value, CultureInfo.InvariantCulture) }; break;
					case UserParameterType.Integer: p = new BlockUserParameter { UserParamType = Internal.DatabaseServices.UserParameterType.Integer, Value = int.Parse(value, CultureInfo.InvariantCulture) }; break;
					case UserParameterType.FlipState: p = new BlockFlipParameter { FlipState = short.Parse(value, CultureInfo.InvariantCulture) == 0 ? (short)0 : (short)1 }; break;
					default: p = new BlockUserParameter { UserParamType = Internal.DatabaseServices.UserParameterType.String, TextValue = value ?? "" }; break;
				}
			}
			catch (System.Exception e) when (e is FormatException || e is OverflowException || e is AcException || e is ArgumentNullException)
			{
				ed.WriteMessage("\nInvalid value for a " + type + " parameter: " + value);
				return ObjectId.Null;
			}
			p.Name = name;
			if (p is BlockUserParameter u) u.ShowInProperties = showInProperties;
			Graph(true).AddNode(p);
			return p.ObjectId;
		}
	}

	public partial class Database
	{
		/// <summary>The block open in the block editor (Null outside it); it is then the current space.</summary>
		[NonSerialized] internal ObjectId blockEditorSpace;
	}
}

namespace Autodesk.AutoCAD.Runtime
{
	public partial class DynamicLinker
	{
		/// <summary>Language id of the product (English, United States).</summary>
		public int ProductLcid => 1033;
	}

	public sealed partial class RegistryKey
	{
		public object GetValue(string name, object defaultValue) => key.GetValue(name, defaultValue);
	}
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
	public static partial class Application
	{
		/// <summary>
		/// Shows a WPF window (System.Windows.Window) modally. The parameter is typed object so that no
		/// signature of the host names a WPF type: under Mono, which has no WPF, the runner could not
		/// read such a method when it loads the host.
		/// </summary>
		public static bool? ShowModalWindow(object window) => ((System.Windows.Window)window).ShowDialog();
	}
}

namespace Hosting
{
	/// <summary>Host commands of the block editor and ones that fire the block-authoring procedures a plug-in registered.</summary>
	public static class AuthoringCommands
	{
		static Editor Ed => Application.DocumentManager.MdiActiveDocument.Editor;
		static Database Db => Application.DocumentManager.MdiActiveDocument.Database;

		/// <summary>BEDIT name: opens the block for editing (it becomes the current space; BLOCKEDITOR is 1).</summary>
		[CommandMethod("HOST", "BEDIT", CommandFlags.Modal)]
		public static void BEdit()
		{
			var r = Ed.GetString("\nBlock to edit: ");
			if (r.Status != PromptStatus.OK) return;
			var bt = (BlockTable)Db.BlockTableId.GetObject(OpenMode.ForRead);
			if (!bt.Has(r.StringResult)) { Ed.WriteMessage("\nNo block " + r.StringResult); return; }
			Db.blockEditorSpace = bt[r.StringResult];
			Application.SetSystemVariable("BLOCKEDITOR", (short)1);
		}

		/// <summary>BCLOSE: leaves the block editor.</summary>
		[CommandMethod("HOST", "BCLOSE", CommandFlags.Modal)]
		public static void BClose()
		{
			Db.blockEditorSpace = ObjectId.Null;
			Application.SetSystemVariable("BLOCKEDITOR", (short)0);
		}

		static ObjectId AskHandle(string what)
		{
			var r = Ed.GetString("\nHandle of the " + what + ": ");
			if (r.Status != PromptStatus.OK) return ObjectId.Null;
			if (long.TryParse(r.StringResult, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h) && Db.TryGetObjectId(new Handle(h), out var id)) return id;
			Ed.WriteMessage("\nNo object " + r.StringResult);
			return ObjectId.Null;
		}

		static bool Registered(Delegate proc)
		{
			if (proc == null) Ed.WriteMessage("\nNo procedure is registered.");
			return proc != null;
		}

		[CommandMethod("HOST", "INVOKELOOKUPDIALOG", CommandFlags.Modal)]
		public static void InvokeLookupDialog()
		{
			var id = AskHandle("lookup action");
			if (!id.IsNull && Registered(AcAeNetServices.LookupDialogProc)) Ed.WriteMessage("\nResult: " + AcAeNetServices.LookupDialogProc(id));
		}

		[CommandMethod("HOST", "INVOKEBTABLEDIALOG", CommandFlags.Modal)]
		public static void InvokeBTableDialog()
		{
			var id = AskHandle("block properties table");
			if (!id.IsNull && Registered(AcAeNetServices.BTableDialogProc)) Ed.WriteMessage("\nResult: " + AcAeNetServices.BTableDialogProc(id));
		}

		/// <summary>Asks for the table and whether the dialog offers its New parameter button.</summary>
		[CommandMethod("HOST", "INVOKEBTABLEDIALOG3", CommandFlags.Modal)]
		public static void InvokeBTableDialog3()
		{
			var id = AskHandle("block properties table");
			if (id.IsNull || !Registered(AcAeNetServices.BTableDialog3Proc)) return;
			var k = Ed.GetKeywords("\nShow the New parameter button [Yes/No] <Yes>: ", "Yes", "No");
			if (k.Status != PromptStatus.OK && k.Status != PromptStatus.None) return;
			Ed.WriteMessage("\nResult: " + AcAeNetServices.BTableDialog3Proc(id, k.StringResult != "No"));
		}

		/// <summary>Asks for the table and its active row, shows the row chooser and prints the chosen row (-1 on cancel).</summary>
		[CommandMethod("HOST", "INVOKEBTABLEDIALOG2", CommandFlags.Modal)]
		public static void InvokeBTableDialog2()
		{
			var id = AskHandle("block properties table");
			if (id.IsNull || !Registered(AcAeNetServices.BTableDialog2Proc)) return;
			var row = Ed.GetInteger("\nActive row: ");
			if (row.Status != PromptStatus.OK) return;
			using (var tr = Db.TransactionManager.StartTransaction())
			{
				var table = tr.GetObject(id, OpenMode.ForRead) as BlockPropertiesTable;
				if (table == null) { Ed.WriteMessage("\nNot a block properties table."); return; }
				Ed.WriteMessage("\nResult: " + AcAeNetServices.BTableDialog2Proc(table, row.Value));
				tr.Commit();
			}
		}

		[CommandMethod("HOST", "INVOKEBESETTINGS", CommandFlags.Modal)]
		public static void InvokeBESettings()
		{
			if (Registered(AcAeNetServices.BESettingsProc)) AcAeNetServices.BESettingsProc();
		}
	}
}
