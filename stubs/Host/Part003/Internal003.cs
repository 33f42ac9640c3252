// Stand-in for the CAD program's internal helpers used by part 003: debug verification and whether a command
// is running.
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Hosting;

namespace Autodesk.AutoCAD.Internal
{
	public static partial class Utils
	{
		/// <summary>True when the named command is the one in progress in the active document.</summary>
		public static bool IsCommandActive(string name)
			=> string.Equals(Application.DocumentManager.MdiActiveDocument?.CommandInProgress, name, StringComparison.OrdinalIgnoreCase);
	}

	public static partial class DebugUtil
	{
		/// <summary>Returns the condition; a false one is reported like a failed assertion.</summary>
		public static bool Verify(bool condition)
		{
			if (!condition) Script.WriteLine("[verify] failed");
			return condition;
		}
	}
}

// Namespaces that part 003 imports and takes nothing from (a namespace of another assembly is seen through its types).
namespace Autodesk.AutoCAD.Internal.Windows.Utility { static class Imported { } }
namespace Autodesk.AutoCAD.Windows.Data { static class Imported { } }
