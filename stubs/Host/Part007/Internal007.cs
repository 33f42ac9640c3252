// Stand-in for the CAD program's internal helpers used by part 007: a three-part debug assertion, the
// same-file test, and the ids of the outdated-data-extraction-table task dialog and its buttons.
using System;
using System.IO;
using Hosting;

namespace Autodesk.AutoCAD.Internal
{
	public static partial class DebugUtil
	{
		public static void Assert(bool condition, string message, string detail) { if (!condition) Script.WriteLine("[assert] " + message + ": " + detail); }
	}

	public static partial class Utils
	{
		/// <summary>Both names lead to the same file (full paths compared, ignoring case).</summary>
		public static bool AreFilesSame(string file1, string file2)
		{
			if (string.IsNullOrEmpty(file1) || string.IsNullOrEmpty(file2)) return false;
			return string.Equals(Path.GetFullPath(file1), Path.GetFullPath(file2), StringComparison.OrdinalIgnoreCase);
		}
	}

	public static partial class AcadTaskDialogs
	{
		/// <summary>"The data extraction table is out of date" (arguments FullPathAndNameOfDXEFile, DXEFileNameWithExtension).</summary>
		public const string AcDxOutdatedTable = "AcDxOutdatedTable";
		public const int AcDxOutdatedTable_UpdateButon = 101;
		public const int AcDxOutdatedTable_UpdateAllButon = 102;
		public const int AcDxOutdatedTable_SkipUpdateButon = 103;
		public const int AcDxOutdatedTable_SkipAllUpdatesButon = 104;
	}
}

// Namespaces part 007 imports without calling anything in them.
namespace Autodesk.AutoCAD.Internal.IO
{
	/// <summary>Marks the namespace (the host's internal file helpers); nothing in it is called.</summary>
	public static partial class NamespaceMarker { }
}

namespace Autodesk.AutoCAD.DatabaseServices.DatabaseConnectivity
{
	/// <summary>Marks the namespace (the host's database-connectivity types); nothing in it is called.</summary>
	public static partial class NamespaceMarker { }
}
