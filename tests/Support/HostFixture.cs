// Test support: the host stand-in is one process-wide application, so tests run one at a time and each starts
// from a reset host with the part assemblies it names loaded.
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public static class HostFixture
	{
		/// <summary>Resets the host, loads the parts and opens the drawing (a new one when null).</summary>
		public static Document Start(string drawing, params Assembly[] parts)
		{
			Hosting.Host.Reset();
			Hosting.Host.Load(typeof(Hosting.Host).Assembly);
			foreach (var p in parts) Hosting.Host.Load(p);
			return drawing == null ? Application.DocumentManager.Add(null) : Application.DocumentManager.Open(drawing, false);
		}

		/// <summary>A fresh temporary folder for a test's files.</summary>
		public static string TempDir()
		{
			var d = Path.Combine(Path.GetTempPath(), "hosttest-" + Path.GetRandomFileName());
			Directory.CreateDirectory(d);
			return d;
		}
	}
}
