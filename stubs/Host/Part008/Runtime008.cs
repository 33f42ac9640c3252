// Stand-in for the CAD program's pieces that part 008 (layer tools) calls outside the drawing: the LISP
// attribute with a help topic, the user profile (its sections kept in Microsoft.Win32's registry), the
// configuration-section attribute, the command version, wildcard matching, the text window switches, layer
// regeneration (nothing is drawn here) and the layer tools' task dialog id.
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Hosting;

namespace Autodesk.AutoCAD.Runtime
{
	public partial class LispFunctionAttribute
	{
		public LispFunctionAttribute(string globalName, string localizedNameId, string helpTopic) : this(globalName, localizedNameId) { HelpTopic = helpTopic; }
		public string HelpTopic { get; }
	}

	/// <summary>A section of the user profile: named values and subsections.</summary>
	public interface IConfigurationSection
	{
		IConfigurationSection OpenSubsection(string name);
		bool ContainsSubsection(string name);
		IConfigurationSection CreateSubsection(string name);
		object ReadProperty(string name, object defaultValue);
		void WriteProperty(string name, object value);
	}
}

namespace Autodesk.AutoCAD.ApplicationServices
{
	/// <summary>Names the profile section a class keeps its settings in.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public partial class ConfigurationSectionNameAttribute : Attribute
	{
		public ConfigurationSectionNameAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	/// <summary>The user profiles: the current one lives under the stand-in's registry root.</summary>
	public partial class UserConfigurationManager
	{
		/// <summary>The current profile; its standard sections (Dialogs) are made when missing.</summary>
		public IConfigurationSection OpenCurrentProfile()
		{
			var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\CadStandIn\R1\Profiles\Default");
			key.CreateSubKey("Dialogs").Dispose();
			return new RegistrySection(key);
		}

		sealed class RegistrySection : IConfigurationSection
		{
			readonly Microsoft.Win32.RegistryKey key;
			internal RegistrySection(Microsoft.Win32.RegistryKey key) { this.key = key; }
			public bool ContainsSubsection(string name) => key.GetSubKeyNames().Contains(name, StringComparer.OrdinalIgnoreCase);
			public IConfigurationSection OpenSubsection(string name)
				=> new RegistrySection(key.OpenSubKey(name, true) ?? throw new Runtime.Exception(ErrorStatus.KeyNotFound, "no profile section " + name));
			public IConfigurationSection CreateSubsection(string name) => new RegistrySection(key.CreateSubKey(name));
			public object ReadProperty(string name, object defaultValue) => key.GetValue(name, defaultValue);
			public void WriteProperty(string name, object value) => key.SetValue(name, value);
		}
	}

	namespace Core
	{
		public static partial class Application
		{
			public static UserConfigurationManager UserConfigurationManager { get; } = new UserConfigurationManager();
		}
	}
}

namespace Autodesk.AutoCAD.Internal
{
	public static partial class Utils
	{
		/// <summary>The version a command runs at: the stand-in runs every command at its current version, 2.</summary>
		public static int CommandVersion { get; set; } = 2;
		public static int GetCommandVersion() => CommandVersion;
		/// <summary>Wildcard match as the selection filters use it (*, ?, #, @, ~, comma lists), ignoring case.</summary>
		public static bool WcMatch(string text, string pattern) => EditorInput.SelectionFilter.Wild(text, pattern);
		/// <summary>There is one command window here: the switches only say which window would show.</summary>
		public static void TextScr() => Script.WriteLine("[text window]");
		public static void GraphScr() => Script.WriteLine("[graphics window]");
		/// <summary>The stand-in keeps no undo record, so there is nothing to mark.</summary>
		public static void SetUndoRequiresRegen(Database db) { if (db == null) throw new Runtime.Exception(ErrorStatus.NoDatabase); }
	}

	/// <summary>Layer regeneration: nothing is drawn here, so only the ids are checked.</summary>
	public static partial class LayerUtilities
	{
		public static int RegenPending = 1;
		public static void RegenLayers(ObjectId[] layerIds, int regenPending) => RegenLayers(layerIds, regenPending, 0);
		public static void RegenLayers(ObjectId[] layerIds, int regenPending, int regenRequired)
		{
			if (layerIds == null) throw new Runtime.Exception(ErrorStatus.NullPtr);
			if (layerIds.Any(id => !id.IsValid)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
		}
	}

	public static partial class AcadTaskDialogs
	{
		public const string LayerToolsIncompatibleVisualStyle = "LayerToolsIncompatibleVisualStyle";
	}
}
