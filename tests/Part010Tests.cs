// Part 010: RECOVERALL through the registered command and LISP function, with a scripted editor.
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.RecoverAll;
using Hosting;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test builds its own drawings in a fresh folder and runs RECOVERALL on host.dwg.
	/// </summary>
	public class Part010Tests
	{
		/// <summary>A host drawing with two referenced xrefs: xref1.dwg (present, with an entity on a layer that
		/// does not exist, which the audit fixes) and missing.dwg.</summary>
		static string MakeDrawings()
		{
			var dir = HostFixture.TempDir();
			// The xref drawing is built in memory and saved, with no document opened for it.
			var x = new Database(true, true);
			using (var t = x.TransactionManager.StartTransaction())
			{
				var ms = (BlockTableRecord)t.GetObject(x.CurrentSpaceId, OpenMode.ForWrite);
				ms.AppendEntity(new Circle(new Point3d(5, 5, 0), Vector3d.ZAxis, 2));
				t.Commit();
			}
			x.SaveAs(Path.Combine(dir, "xref1.dwg"), DwgVersion.Current);
			var xref = Path.Combine(dir, "xref1.dwg");
			// The saved file is text, and this rewrites the circle's layerId to 999, which names
			// no layer in the drawing.
			File.WriteAllText(xref, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(xref), "(Circle .*\"layerId\":\")[0-9A-F]+", "${1}999"));
			var h = new Database(true, true);
			using (var t = h.TransactionManager.StartTransaction())
			{
				var bt = (BlockTable)t.GetObject(h.BlockTableId, OpenMode.ForWrite);
				var ms = (BlockTableRecord)t.GetObject(h.CurrentSpaceId, OpenMode.ForWrite);
				// XA points to the xref written above, while XB points to a file that is never
				// written.
				foreach (var (name, file) in new[] { ("XA", "xref1.dwg"), ("XB", "missing.dwg") })
					ms.AppendEntity(new BlockReference(Point3d.Origin, bt.Add(new BlockTableRecord { Name = name, PathName = file })));
				t.Commit();
			}
			h.SaveAs(Path.Combine(dir, "host.dwg"), DwgVersion.Current);
			return dir;
		}

		/// <summary>
		/// Starts the host and substitutes the host drawing's full path for each "HOST" in the
		/// answers.
		/// </summary>
		static string Run(string dir, string command, string answers)
		{
			HostFixture.Start(null, typeof(Commands).Assembly);
			return Host.Execute(command + "\n" + answers.Replace("HOST", Path.Combine(dir, "host.dwg")));
		}

		/// <summary>
		/// After recovery, there must be an audit report for each drawing, and the xref must be
		/// saved over itself without layer id 999. Only one document stays open.
		/// </summary>
		void AssertRecovered(string dir)
		{
			Assert.True(File.Exists(Path.Combine(dir, "host.adt")));
			Assert.Contains("Circle", File.ReadAllText(Path.Combine(dir, "xref1.adt")));
			Assert.True(File.Exists(Path.Combine(dir, "xref1.bak")), "the xref was saved over itself with a backup");
			Assert.DoesNotContain("999", File.ReadAllText(Path.Combine(dir, "xref1.dwg")));
			Assert.Equal(0, Application.DocumentManager.Count - 1);
		}

		[Fact]
		public void RecoverAllRecoversTheHostAndItsXrefsAndRestoresTheVariables()
		{
			var dir = MakeDrawings();
			HostFixture.Start(null, typeof(Commands).Assembly);
			// SDI and ISAVEBAK are set before the command so the test can check that they come
			// back unchanged.
			Application.SetSystemVariable("SDI", 1);
			Application.SetSystemVariable("ISAVEBAK", 0);
			var output = Host.Execute("RECOVERALL\n1001\n" + Path.Combine(dir, "host.dwg") + "\ncloseButton\n");
			Assert.Contains("[task dialog RecoverAllWarning]", output);
			AssertRecovered(dir);
			Assert.Equal((short)1, Application.GetSystemVariable("SDI"));
			Assert.Equal((short)0, Application.GetSystemVariable("AUDITCTL"));
			Assert.Equal((short)0, Application.GetSystemVariable("ISAVEBAK"));
			Assert.Contains("[dialog Recover All Report]", output);
		}

		[Fact]
		public void TheLispFunctionRunsTheSameRecovery()
		{
			var dir = MakeDrawings();
			Run(dir, "(RECOVERALL)", "1001\nHOST\ncloseButton\n");
			AssertRecovered(dir);
		}

		[Fact]
		public void AMissingFileIsReportedAndAskedAgainUntilEsc()
		{
			var dir = MakeDrawings();
			// The nonexistent path brings up a dialog, answered OK, and the prompt returns until
			// *cancel*. The prompt text therefore appears twice, and nothing is recovered.
			var output = Run(dir, "RECOVERALL", "1001\n" + Path.Combine(dir, "nothere.dwg") + "\nOK\n*cancel*\n");
			Assert.Contains("[dialog Select a drawing", output);
			Assert.Equal(2, Regex.Count(output, "with its xrefs: "));
			Assert.False(File.Exists(Path.Combine(dir, "host.adt")));
		}

		[Fact]
		public void AnyButtonButContinueEndsTheCommand()
		{
			var dir = MakeDrawings();
			// With the answer 2 in place of the continue answer, the command ends before asking
			// for a drawing.
			var output = Run(dir, "RECOVERALL", "2\nHOST\n");
			Assert.DoesNotContain("Select a drawing", output);
			Assert.False(File.Exists(Path.Combine(dir, "host.adt")));
		}

		[Fact]
		public void AReadOnlyHostIsNotSavedButItsXrefsAre()
		{
			var dir = MakeDrawings();
			var host = Path.Combine(dir, "host.dwg");
			// The host is read-only, so it keeps its contents and gets no .bak file, while the
			// xref is still saved with a backup.
			new FileInfo(host).IsReadOnly = true;
			var before = File.ReadAllText(host);
			Run(dir, "RECOVERALL", "1001\nHOST\ncloseButton\n");
			Assert.Equal(before, File.ReadAllText(host));
			Assert.False(File.Exists(Path.Combine(dir, "host.bak")));
			Assert.True(File.Exists(Path.Combine(dir, "xref1.bak")));
		}
	}

	/// <summary>
	/// Inside Tests this name hides System.Text.RegularExpressions.Regex, which is why the full
	/// name is used here.
	/// </summary>
	static class Regex
	{
		/// <summary>
		/// Counts non-overlapping literal occurrences, because part is escaped before matching.
		/// </summary>
		public static int Count(string s, string part) => System.Text.RegularExpressions.Regex.Matches(s, System.Text.RegularExpressions.Regex.Escape(part)).Count;
	}
}
