// Tests of part 007 (data extraction): its start, updating data-extraction tables from their .dxe files,
// the outdated-table check on save, the source files of a link, and the file output.
using System;
using System.Data;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DataExtraction;
using Xunit;
using static Tests.Part007Drawings;

namespace Tests
{
	public class Part007Tests
	{
		static readonly DateTime Old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		static readonly string[] Filled = { "MARK|File name", "D1|first.dwg", "D2|first.dwg", "D3|second.dwg" };

		/// <summary>A folder with first.dwg (doors D1, D2), second.dwg (D3), doors.dxe listing both, and report.dwg
		/// whose table is linked to the .dxe (its full path unless another name is given; the outdated-table check
		/// reads the link's path as it stands); report.dwg is opened (else a new drawing). Returns the folder and the table's handle.</summary>
		static (string dir, string table) Setup(int dxEval = 0, bool header = true, string dxe = null, bool open = true)
		{
			var dir = HostFixture.TempDir();
			WriteParts(Path.Combine(dir, "first.dwg"), 2, "D1", "D2");
			WriteParts(Path.Combine(dir, "second.dwg"), 1, "D3");
			WriteDxe(Path.Combine(dir, "doors.dxe"), header, Old, "first.dwg", "second.dwg");
			var table = WriteReport(Path.Combine(dir, "report.dwg"), dxe ?? Path.Combine(dir, "doors.dxe"), dxEval);
			HostFixture.Start(open ? Path.Combine(dir, "report.dwg") : null, typeof(DxDataAdapter).Assembly);
			return (dir, table);
		}

		/// <summary>Adds a live folder sub (holding b.dwg, without doors) to doors.dxe.</summary>
		static void AddLiveFolder(string dir)
		{
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			WriteParts(Path.Combine(dir, "sub", "b.dwg"), 1);
			File.AppendAllText(Path.Combine(dir, "doors.dxe"), "Folder\tsub\t*.dwg\t0\t1\t1\n");
		}

		static Database Db => Application.DocumentManager.MdiActiveDocument.Database;
		const string UpdateAll = "DATALINKUPDATE\n\nALL\n\n";

		[Fact]
		public void Initialize_RegistersTheAdapterAndWatchesOpenedDrawings()
		{
			var (dir, table) = Setup(dxEval: 1, open: false);
			var adapter = DataAdapterManager.GetDataAdapter(DxDataAdapter.AdapterId);
			Assert.IsType<DxDataAdapter>(adapter);
			Assert.Equal("Data Extraction Adapter", adapter.Name);
			Assert.Equal("Data Adapter for Data Extraction files", adapter.Description);
			Assert.Null(new DxDataLinkAdapterProvider().GetDataAdapter("Other.Adapter"));
			// DXEVAL 1: an opened drawing with an outdated table asks at once.
			var output = Hosting.Host.Execute("OPEN " + Path.Combine(dir, "report.dwg") + "\n101\n");
			Assert.Contains("[task dialog AcDxOutdatedTable] FullPathAndNameOfDXEFile=" + Path.Combine(dir, "doors.dxe"), output);
			Assert.Equal(Filled, Rows(Db, table));
		}

		[Fact]
		public void Update_FillsTheTableFromTheExtractedData()
		{
			var (dir, table) = Setup(dxe: "doors.dxe");   // relative to the drawing's folder
			var output = Hosting.Host.Execute(UpdateAll);
			Assert.Contains("Table " + table + " updated: 4 rows, 2 columns.", output);
			Assert.Equal(Filled, Rows(Db, table));

			WriteDxe(Path.Combine(dir, "doors.dxe"), false, Old, "first.dwg", "second.dwg");
			Hosting.Host.Execute(UpdateAll);
			Assert.Equal(Filled.Skip(1), Rows(Db, table));
		}

		[Fact]
		public void Update_ReadsAnOpenDrawingFromItsDocument()
		{
			var (dir, table) = Setup();
			var report = Application.DocumentManager.MdiActiveDocument;
			var first = Application.DocumentManager.Open(Path.Combine(dir, "first.dwg"), false);
			using (var tr = first.Database.TransactionManager.StartTransaction())
			{
				var ms = (BlockTableRecord)tr.GetObject(first.Database.CurrentSpaceId, OpenMode.ForRead);
				tr.GetObject(ms.Cast<ObjectId>().First(id => tr.GetObject(id, OpenMode.ForRead) is BlockReference), OpenMode.ForWrite).Erase();
				tr.Commit();
			}
			Application.DocumentManager.MdiActiveDocument = report;
			Hosting.Host.Execute(UpdateAll);
			Assert.Equal(new[] { "MARK|File name", "D2|first.dwg", "D3|second.dwg" }, Rows(Db, table));
		}

		[Fact]
		public void Update_SkipsAMissingDrawingWithAMessage()
		{
			var (dir, table) = Setup();
			WriteDxe(Path.Combine(dir, "doors.dxe"), true, Old, "first.dwg", "gone.dwg", "second.dwg");
			var output = Hosting.Host.Execute(UpdateAll);
			Assert.Contains("Data extraction: " + Path.Combine(dir, "gone.dwg") + ": file not found", output);
			Assert.Equal(Filled, Rows(Db, table));
		}

		[Fact]
		public void Update_ExtractsObjectClassesWithHostAndOwnProperties()
		{
			var (dir, table) = Setup();
			File.WriteAllLines(Path.Combine(dir, "doors.dxe"), new[] { "DXE\t1.0", "File\tfirst.dwg\t" + Old.ToString("o"),
				"Type\tAutodesk.AutoCAD.DatabaseServices.Line\tLine", "Property\tAcDxObjectTypeName\tName", "Property\tLength\tLength\tSystem.Double",
				"Property\tAcDxEntityHyperlink\tHyperlink", "Sort\tLength DESC", "Output\tUsePropertyNameAsColumnHeader\t1" });
			Hosting.Host.Execute(UpdateAll);
			Assert.Equal(new[] { "Name|Length|Hyperlink", "Line|11|", "Line|10|" }, Rows(Db, table));
		}

		[Theory]
		[InlineData("missing.dxe", null, "FileNotFound")]
		[InlineData("bad.dxe", "DXE\t1.0\nType\tNoSuchType\n", "DataLinkOtherError")]
		[InlineData("empty.dxe", "", "DataLinkOtherError")]
		public void Update_FailsOnAMissingOrBadDxe(string dxe, string content, string status)
		{
			var (dir, table) = Setup(dxe: dxe);
			if (content != null) File.WriteAllText(Path.Combine(dir, dxe), content);
			var output = Hosting.Host.Execute(UpdateAll);
			Assert.Contains("Table " + table + " not updated: " + status, output);
			Assert.Equal(new[] { "" }, Rows(Db, table));
		}

		[Fact]
		public void Update_RejectsWritingBackAndOtherAdapters()
		{
			var (dir, table) = Setup();
			Assert.Contains("not updated: NotApplicable", Hosting.Host.Execute("DATALINKUPDATE\nWrite\nALL\n\n"));
			var link = (DataLink)Db.DataLinkManager.GetDataLinks()[0].GetObject(OpenMode.ForRead);
			var adapter = new DxDataAdapter();
			Assert.True(adapter.IsValid(link));
			link.DataAdapterId = "Other.Adapter";
			Assert.False(adapter.IsValid(link));
			Assert.Null(adapter.CreateDataObject(link));
		}

		[Theory]
		[InlineData(2, "101", true, true)]     // check on save, Update
		[InlineData(2, "102", true, true)]     // Update all
		[InlineData(2, "103", true, false)]    // Skip
		[InlineData(34, "", false, true)]      // check on save with auto-update: no question
		public void QSave_UpdatesOutdatedTables(int dxEval, string answer, bool asks, bool updates)
		{
			var (dir, table) = Setup();
			AddLiveFolder(dir);
			var output = Hosting.Host.Execute("SETVAR DXEVAL " + dxEval + "\nQSAVE\n" + answer + "\n");
			Assert.Equal(asks, output.Contains("[task dialog AcDxOutdatedTable]"));
			var saved = new Database(false, true);
			saved.ReadDwgFile(Path.Combine(dir, "report.dwg"), FileOpenMode.OpenForReadAndAllShare, false, "");
			Assert.Equal(updates ? Filled : new[] { "" }, Rows(saved, table));
			// After the save the .dxe keeps the times of the listed and the live folder's drawings, so they count as up to date.
			var files = DxExtractionSettings.FromFile(Path.Combine(dir, "doors.dxe")).DrawingDataExtractor.Settings.DrawingList.GetAllFiles(dir);
			Assert.Equal(3, files.Count);
			Assert.Equal(updates, files.All(f => f.LastWriteTime >= File.GetLastWriteTimeUtc(f.Resolve(dir))));
		}

		[Fact]
		public void Plot_UpdatesBeforePlottingWithThePlotFlag()
		{
			var (dir, table) = Setup(dxEval: 4);
			var plot = Path.Combine(dir, "plot.txt");
			var output = Hosting.Host.Execute("PLOT\n101\n" + plot + "\n");
			Assert.Contains("[task dialog AcDxOutdatedTable]", output);
			Assert.Contains("  D3 | second.dwg", File.ReadAllLines(plot));
		}

		[Fact]
		public void QSave_WithoutChangesAsksNothing()
		{
			var (dir, table) = Setup(dxEval: 2);
			var output = Hosting.Host.Execute("QSAVE\n");
			Assert.DoesNotContain("[task dialog", output);
			Assert.Equal(new[] { "" }, Rows(Db, table));
		}

		[Fact]
		public void QSave_WithUpToDateDrawingsAsksNothing()
		{
			var (dir, table) = Setup();
			WriteDxe(Path.Combine(dir, "doors.dxe"), true, DateTime.UtcNow.AddDays(1), "first.dwg", "second.dwg");
			var output = Hosting.Host.Execute("SETVAR DXEVAL 2\nQSAVE\n");   // the drawing saved has changes; its sources have none
			Assert.DoesNotContain("[task dialog", output);
		}

		[Fact]
		public void SourceFiles_AreTheDxeAndItsDrawings()
		{
			var (dir, _) = Setup(dxe: "doors.dxe");
			AddLiveFolder(dir);
			var output = Hosting.Host.Execute("ETRANSMIT " + Path.Combine(dir, "out") + "\n");
			Assert.Equal(new[] { "b.dwg", "doors.dxe", "first.dwg", "report.dwg", "second.dwg" },
				Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).OrderBy(f => f));
			var link = (DataLink)Db.DataLinkManager.GetDataLinks()[0].GetObject(OpenMode.ForRead);
			Assert.Equal(new[] { "doors.dxe" }, link.GetSourceFiles(DataLinkGetSourceContext.OrignalPath).Cast<string>());
			File.Delete(Path.Combine(dir, "doors.dxe"));
			var e = Assert.Throws<DataAdapterSourceFilesException>(() => link.GetSourceFiles(DataLinkGetSourceContext.Etransmit));
			Assert.Equal(Autodesk.AutoCAD.Runtime.ErrorStatus.DataLinkSourceNotFound, e.ErrorStatus);
		}

		[Fact]
		public void Repath_SetsTheLinksNewPlace()
		{
			var (dir, _) = Setup();
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			File.Copy(Path.Combine(dir, "doors.dxe"), Path.Combine(dir, "sub", "doors.dxe"));
			Assert.Contains("Data link Parts: " + Path.Combine("sub", "doors.dxe"), Hosting.Host.Execute("DATALINKREPATH\nRelative\nsub\n"));
			Assert.Contains("not repathed: FileNotFound", Hosting.Host.Execute("DATALINKREPATH\nRelative\nnowhere\n"));
			Assert.Contains("Data link Parts: " + Path.Combine(dir, "x", "doors.dxe"), Hosting.Host.Execute("DATALINKREPATH\nAbsolute\n" + Path.Combine(dir, "x") + "\n"));
			Assert.Contains("not repathed: NotImplementedYet", Hosting.Host.Execute("DATALINKREPATH\nNone\n\n"));
		}

		static DataTable Sample()
		{
			var t = new DataTable("T");
			t.Columns.Add("Name", typeof(string));
			t.Columns.Add("Count", typeof(int));
			t.Rows.Add("A", 1);
			t.Rows.Add("B", 2);
			t.Rows.Add("", 3);
			return t;
		}

		[Fact]
		public void Export_WritesTheExtractedDataToTheDxesOutputFile()
		{
			var (dir, _) = Setup();
			File.AppendAllText(Path.Combine(dir, "doors.dxe"), "Output\tOuputFlags\tTable, File\nOutput\tFileName\tdoors.csv\nOutput\tFileOutputType\tcsvUnicode\n");
			var output = Hosting.Host.Execute("-DATAEXTRACTION " + Path.Combine(dir, "doors.dxe") + "\n");
			Assert.Contains("3 rows written to " + Path.Combine(dir, "doors.csv"), output);
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(Path.Combine(dir, "doors.csv")).Take(3));
			Assert.Equal(new[] { "MARK,File name", "D1,first.dwg", "D2,first.dwg", "D3,second.dwg" }, File.ReadAllLines(Path.Combine(dir, "doors.csv")));
		}

		[Fact]
		public void AdoOutput_WritesTabAndXml()
		{
			var dir = HostFixture.TempDir();
			var tab = Path.Combine(dir, "out.txt");
			AdoOutput.SaveDataTableToFile(tab, Sample(), AdoOutput.OutputType.tabAnsi);
			Assert.Equal(new[] { "Name\tCount", "A\t1", "B\t2", "\t3" }, File.ReadAllLines(tab));
			// a value holding the delimiter or a quote stays one field
			var csv = Path.Combine(dir, "out.csv");
			var quoted = Sample();
			quoted.Rows.Add("He said \"hi\", then", 4);
			AdoOutput.SaveDataTableToFile(csv, quoted, AdoOutput.OutputType.csvAnsi);
			Assert.Equal("\"He said \"\"hi\"\", then\",4", File.ReadAllLines(csv).Last());
			var xml = Path.Combine(dir, "out.xml");
			AdoOutput.SaveDataTableToFile(xml, Sample(), AdoOutput.OutputType.xml);
			Assert.Contains("<T>\r\n    <Name>B</Name>\r\n    <Count>2</Count>".Replace("\r\n", Environment.NewLine), File.ReadAllText(xml));
		}

		[Fact]
		public void AdoOutput_RejectsBadInput()
		{
			Assert.Throws<ArgumentException>(() => AdoOutput.SaveDataTableToFile("", Sample(), AdoOutput.OutputType.csvAnsi));
			Assert.Throws<ArgumentNullException>(() => AdoOutput.SaveDataTableToFile("x.csv", null, AdoOutput.OutputType.csvAnsi));
			Assert.Throws<ArgumentException>(() => AdoOutput.SaveDataSetToFile(Path.Combine(HostFixture.TempDir(), "x.csv"), new DataSet(), AdoOutput.OutputType.csvAnsi));
		}
	}
}
