// Part 004: attaching DWF, DGN and PDF underlays (dialog and command line), the hand-over of other files to the
// host, clipping, adjusting and underlay layers, run as registered commands with scripted input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Hosting;
using Xunit;
using UnderlayCommands = Autodesk.AutoCAD.Underlay.Commands;

namespace Tests
{
	public class Part004Tests
	{
		readonly string dir = HostFixture.TempDir();

		public Part004Tests()
		{
			// a two-page PDF (the second page twice as wide) with two optional-content layers
			var objs = new[]
			{
				"<< /Type /Catalog /Pages 2 0 R /OCProperties << /OCGs [5 0 R 6 0 R] >> >>",
				"<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 /MediaBox [0 0 612 792] >>",
				"<< /Type /Page /Parent 2 0 R >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 1224 792] >>",
				"<< /Type /OCG /Name (Walls) >>",
				"<< /Type /OCG /Name (Doors) >>",
			};
			// Objects are numbered from 1 in array order, so "2 0 R" points at the Pages object
			// and the trailer's Root at the Catalog; page 1 inherits the 612 x 792 MediaBox, which
			// at 72 units per inch is the 8.5 x 11 page the clip test clamps to.
			File.WriteAllText(Path.Combine(dir, "plan.pdf"), "%PDF-1.5\n" + string.Concat(objs.Select((o, i) => (i + 1) + " 0 obj\n" + o + "\nendobj\n"))
				+ "trailer\n<< /Root 1 0 R >>\n%%EOF\n");
			// The Main and Detail model lines give the sheet names part-Main and part-Detail used
			// later, and the Walls level gives the DGN layer turned off in the ULAYERS test.
			File.WriteAllText(Path.Combine(dir, "part.dgn"), "model Main Meters Millimeters 0 0 100 50\nmodel Detail Meters Millimeters 0 0 10 5 partial\nlevel Main Walls\n");
			var dwf = Path.Combine(dir, "dwf");
			Directory.CreateDirectory(Path.Combine(dwf, "s1"));
			// The manifest lists section Ground with a descriptor and section Roof without one;
			// the folder is then zipped with manifest.xml at the root as site.dwf.
			File.WriteAllText(Path.Combine(dwf, "manifest.xml"), "<dwf:Manifest xmlns:dwf=\"DWF-Manifest:6.0\"><dwf:Section name=\"s1\" title=\"Ground\">"
				+ "<dwf:Resource role=\"descriptor\" href=\"s1/descriptor.xml\"/></dwf:Section><dwf:Section name=\"s2\" title=\"Roof\"/></dwf:Manifest>");
			File.WriteAllText(Path.Combine(dwf, "s1", "descriptor.xml"), "<ePlot:Page xmlns:ePlot=\"DWF-ePlot:1.0\"><ePlot:Paper units=\"mm\" width=\"420\" height=\"297\"/></ePlot:Page>");
			System.IO.Compression.ZipFile.CreateFromDirectory(dwf, Path.Combine(dir, "site.dwf"));
			File.WriteAllBytes(Path.Combine(dir, "pic.png"), new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			File.WriteAllText(Path.Combine(dir, "notes.txt"), "not an underlay");
			// other.dwg is a drawing that ATTACH must hand over to the host as an external
			// reference.
			new Database(true, true).SaveAs(Path.Combine(dir, "other.dwg"), DwgVersion.Current);
			// a saved (titled) drawing beside the files, so that a relative path type applies without a message
			new Database(true, true).SaveAs(Path.Combine(dir, "host.dwg"), DwgVersion.Current);
			HostFixture.Start(Path.Combine(dir, "host.dwg"), typeof(UnderlayCommands).Assembly);
		}

		/// <summary>
		/// Every "DIR" in a script is replaced with the temp folder path, so scripts can name the
		/// sample files.
		/// </summary>
		string Run(string script) => Host.Execute(script.Replace("DIR", dir));

		static Database Db => Application.DocumentManager.MdiActiveDocument.Database;

		/// <summary>
		/// Returns the entities of type T in the current space; AttachPdfPage1 takes the last one
		/// as the reference it has just attached.
		/// </summary>
		static List<T> InModel<T>() where T : Entity
		{
			using (var t = Db.TransactionManager.StartTransaction())
			{
				var ms = (BlockTableRecord)t.GetObject(Db.CurrentSpaceId, OpenMode.ForRead);
				return ms.Cast<ObjectId>().Select(id => t.GetObject(id, OpenMode.ForRead)).OfType<T>().ToList();
			}
		}

		/// <summary>The keys of the definitions of a type in the named-objects dictionary (none when it has no sub-dictionary).</summary>
		static string[] DefinitionKeys(Type definitionType)
		{
			using (var t = Db.TransactionManager.StartTransaction())
			{
				var nod = (DBDictionary)t.GetObject(Db.NamedObjectsDictionaryId, OpenMode.ForRead);
				// Each underlay type keeps its definitions in its own sub-dictionary, and the keys
				// follow the file name, a dash and the sheet, as in plan-1.
				string key = UnderlayDefinition.GetDictionaryKey(definitionType);
				return nod.Contains(key) ? ((DBDictionary)t.GetObject(nod.GetAt(key), OpenMode.ForRead)).Cast<DBDictionaryEntry>().Select(e => e.Key).ToArray() : new string[0];
			}
		}

		/// <summary>
		/// Tests call this again after each Run to read the values that the command has just
		/// written.
		/// </summary>
		static T Open<T>(ObjectId id) where T : DBObject
		{
			using (var t = Db.TransactionManager.StartTransaction()) return (T)t.GetObject(id, OpenMode.ForRead);
		}

		/// <summary>
		/// Appends the entity to the current space and commits; scripts select it by typing its
		/// handle.
		/// </summary>
		ObjectId Add(Entity e)
		{
			using (var t = Db.TransactionManager.StartTransaction())
			{
				var id = ((BlockTableRecord)t.GetObject(Db.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(e);
				t.Commit();
				return id;
			}
		}

		/// <summary>Attaches page 1 of plan.pdf (or DWF/DGN by the command line) at the origin, scale 1, rotation 0.</summary>
		PdfReference AttachPdfPage1()
		{
			// The answers are the file, page 1, insertion point 0,0, scale 1 and rotation 0.
			Run("-PDFATTACH\nDIR/plan.pdf\n1\n0,0\n1\n0\n");
			return InModel<PdfReference>().Last();
		}

		// ---- attaching

		[Fact]
		public void PdfAttachThroughTheDialogMakesOneDefinitionAndAReferenceAtTheOrigin()
		{
			// Dialog controls are set by name=value lines and btn_ok closes it; 0,0 answers the
			// insertion prompt, and the blank line accepts the default at the on-screen scale
			// prompt, which gives scale 1.
			string output = Run("PDFATTACH\nDIR/plan.pdf\ncheckBoxSpecifyScale=true\ncheckBoxSpecifyRotation=false\nbtn_ok\n0,0\n\n");
			Assert.Contains("[dialog Attach PDF Underlay]", output);
			Assert.Equal(new[] { "plan-1" }, DefinitionKeys(typeof(PdfDefinition)));
			var r = InModel<PdfReference>().Single();
			var def = Open<PdfDefinition>(r.DefinitionId);
			Assert.True(def.Loaded);
			Assert.Equal(Path.Combine(dir, "plan.pdf"), def.ActiveFileName);
			Assert.Equal(Point3d.Origin, r.Position);
			Assert.Equal(1.0, r.ScaleFactors.X);
			Assert.Equal("plan-1", r.Name);
			// Finding the type name in the saved file shows that the reference is written out with
			// the drawing.
			Db.SaveAs(Path.Combine(dir, "saved.dwg"), DwgVersion.Current);
			Assert.Contains("PdfReference", File.ReadAllText(Path.Combine(dir, "saved.dwg")));
			// the dash form finds the same file and page (stored with a relative path) and reuses the definition
			Run("-PDFATTACH\nDIR/plan.pdf\n1\n5,5\n1\n0\n");
			Assert.Equal(new[] { "plan-1" }, DefinitionKeys(typeof(PdfDefinition)));
		}

		[Fact]
		public void DialogValuesAreUsedWhenNotSpecifiedOnScreen()
		{
			// With all three Specify boxes unticked, nothing is asked on screen: Xpos 2 gives
			// (2,0,0), scale 3, and rotation 90 degrees is stored as π/2 radians.
			Run("PDFATTACH\nDIR/plan.pdf\ncheckBoxSpecifyInsertionPt=false\ncheckBoxSpecifyScale=false\ncheckBoxSpecifyRotation=false\n"
				+ "textBoxXpos=2\ntextBoxScale=3\ntextBoxRotation=90\nbtn_ok\n");
			var r = InModel<PdfReference>().Single();
			Assert.Equal(new Point3d(2, 0, 0), r.Position);
			Assert.Equal(3.0, r.ScaleFactors.X);
			Assert.Equal(Math.PI / 2, r.Rotation, 6);
		}

		[Fact]
		public void DwfAttachPlacesTheClickedSheetAndAttachTakesTheTypeFromTheFile()
		{
			// The click at 93,30 in the sheet list picks Roof; the later ATTACH on the same file
			// reads the type from the .dwf extension and, left at the dialog's defaults, attaches
			// Ground.
			Run("DWFATTACH\nDIR/site.dwf\ncheckBoxSpecifyScale=false\ntextBoxScale=1\nsheetListBox[click]=93,30\nbtn_ok\n0,0\n");
			Assert.Equal(new[] { "site-Roof" }, DefinitionKeys(typeof(DwfDefinition)));
			Run("ATTACH\nDIR/site.dwf\nbtn_ok\n5,5\n");
			Assert.Contains("site-Ground", DefinitionKeys(typeof(DwfDefinition)));
			Assert.Equal(2, InModel<DwfReference>().Count);
		}

		[Fact]
		public void DgnAttachTakesTheChosenModelInSubUnits()
		{
			// Choosing Detail and SubUnitsBtn stores UseMasterUnits false, and the definition's
			// units become Millimeters, the second unit on the Detail line.
			Run("DGNATTACH\nDIR/part.dgn\nsheetListBox=Detail\nSubUnitsBtn=true\ncheckBoxSpecifyScale=false\nbtn_ok\n0,0\n");
			var r = InModel<DgnReference>().Single();
			var def = Open<DgnDefinition>(r.DefinitionId);
			Assert.Equal("part-Detail", r.Name);
			Assert.False(def.UseMasterUnits);
			Assert.Equal(UnitsValue.Millimeters, def.UnderlayItem.Units);
		}

		[Fact]
		public void CommandLineAttachAsksForTheSheetThenPointScaleAndRotation()
		{
			// "7" names no sheet, so it is reported and the sheet is asked for again; page 2,
			// scale 2 and rotation 30 degrees (π/6) follow.
			string output = Run("-PDFATTACH\nDIR/plan.pdf\n7\n2\n5,5\n2\n30\n");
			Assert.Contains("no sheet named or numbered \"7\"", output);
			var r = InModel<PdfReference>().Single();
			Assert.Equal("plan-2", r.Name);
			Assert.Equal(new Point3d(5, 5, 0), r.Position);
			Assert.Equal(2.0, r.ScaleFactors.X);
			Assert.Equal(Math.PI / 6, r.Rotation, 6);
			// "main" in lower case still selects Main, and the blank lines accept the default
			// scale and rotation.
			Run("-DGNATTACH\nDIR/part.dgn\nmain\n0,0\n\n\n-DWFATTACH\nDIR/site.dwf\nRoof\n0,0\n\n\n");
			Assert.Equal("part-Main", InModel<DgnReference>().Single().Name);
			Assert.Equal("site-Roof", InModel<DwfReference>().Single().Name);
		}

		[Fact]
		public void AttachHandsImagesDrawingsAndPointCloudsToTheHost()
		{
			File.WriteAllText(Path.Combine(dir, "scan.rcp"), "points");
			AttachUtil.Calls.Clear();
			// Files that are not underlays go to the host by type: the image, the drawing and the
			// point cloud, through both ATTACH and -ATTACH, and no entity is added to the drawing.
			Run("ATTACH\nDIR/pic.png\nATTACH\nDIR/other.dwg\nATTACH\nDIR/scan.rcp\n-ATTACH\nDIR/pic.png\n");
			Assert.Equal(new[] { "ImageAttach " + dir + "/pic.png", "XAttach " + dir + "/other.dwg", "PointCloudAttach " + dir + "/scan.rcp", "ImageAttach " + dir + "/pic.png" }, AttachUtil.Calls);
			Assert.Empty(InModel<Entity>());
		}

		[Fact]
		public void AClashingNameIsAskedForAgain_ANameHoldingTheSeparatorIsNotTaken()
		{
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			File.Copy(Path.Combine(dir, "plan.pdf"), Path.Combine(dir, "sub", "plan.pdf"));
			AttachPdfPage1();
			// The copy in sub gives the default name plan, which plan-1 already holds, so the
			// duplicate-name dialog opens; upper-x contains the dash separator and is refused, and
			// floor is taken, giving floor-1.
			string output = Run("PDFATTACH\nDIR/sub/plan.pdf\ntextBoxKey=upper-x\nbuttonOK\ntextBoxKey=floor\nbuttonOK\nbtn_ok\n0,0\n\n");
			Assert.Contains("[dialog Duplicate PDF Name]", output);
			Assert.Equal(new[] { "floor-1", "plan-1" }, DefinitionKeys(typeof(PdfDefinition)).OrderBy(k => k));
			// cancelling the name leaves the existing files to choose from, and OK attaches the chosen sheet of the first without an error
			output = Run("PDFATTACH\nDIR/sub/plan.pdf\nbuttonCancel\nsheetListBox[click]=93,30\nbtn_ok\n0,0\n\n");
			Assert.DoesNotContain("Value cannot be null", output);
			Assert.Equal(new[] { "floor-1", "plan-1", "plan-2" }, DefinitionKeys(typeof(PdfDefinition)).OrderBy(k => k));
			Assert.Equal(3, InModel<PdfReference>().Count);
			// an unloaded definition's name is taken too: it is asked for again, not replaced
			using (var t = Db.TransactionManager.StartTransaction())
			{
				// A definition whose source file does not exist is stored directly under the key
				// part, so its name is taken although it is not loaded.
				var defs = (DBDictionary)t.GetObject(((DBDictionary)t.GetObject(Db.NamedObjectsDictionaryId, OpenMode.ForRead)).GetAt(UnderlayDefinition.GetDictionaryKey(typeof(PdfDefinition))), OpenMode.ForWrite);
				var unloaded = new PdfDefinition { SourceFileName = Path.Combine(dir, "missing.pdf") };
				defs.SetAt("part", unloaded);
				t.AddNewlyCreatedDBObject(unloaded, true);
				t.Commit();
			}
			File.Copy(Path.Combine(dir, "plan.pdf"), Path.Combine(dir, "part.pdf"));
			// buttonOK accepts the name the duplicate dialog proposes, which the keys below show
			// to be part_1, so the new definition is part_1-1 and the unloaded one stays.
			output = Run("PDFATTACH\nDIR/part.pdf\nbuttonOK\nbtn_ok\n0,0\n\n");
			Assert.Contains("[dialog Duplicate PDF Name]", output);
			Assert.Equal(new[] { "floor-1", "part", "part_1-1", "plan-1", "plan-2" }, DefinitionKeys(typeof(PdfDefinition)).OrderBy(k => k));
		}

		[Fact]
		public void PublicAttachCallsReturnTheirResult()
		{
			// The public calls read their answers from Script.In and write to Script.Out, so both
			// are redirected and restored in finally.
			var (oldIn, oldOut) = (Script.In, Script.Out);
			Script.Out = new StringWriter();
			try
			{
				Script.In = new StringReader("btn_ok\n0,0\n\n");
				Assert.Equal(PromptStatus.OK, UnderlayCommands.AttachPdf(Path.Combine(dir, "plan.pdf")).Status);
				Script.In = new StringReader("*cancel*\n");
				Assert.Equal(PromptStatus.Cancel, UnderlayCommands.AttachDwf(Path.Combine(dir, "site.dwf")).Status);
				Script.In = new StringReader("\n");
				// A blank answer at the file prompt of AttachDgn(null) cancels, so of the three
				// calls only the PDF attach leaves a reference.
				Assert.Equal(PromptStatus.Cancel, UnderlayCommands.AttachDgn(null).Status);
			}
			finally { Script.In = oldIn; Script.Out = oldOut; }
			Assert.Single(InModel<UnderlayReference>());
		}

		[Fact]
		public void AWrongFileTypeOrAMissingFileIsReportedAndTheFileIsAskedAgain()
		{
			string output = Run("PDFATTACH\nDIR/notes.txt\n2\n\nATTACH\nDIR/missing.dwg\n2\n\nPDFATTACH\nDIR/missing.pdf\nOK\n\n");
			Assert.Contains("[task dialog AcUnderlayInvalidFile] PDFATTACH - invalid file", output);
			Assert.Contains("[task dialog StandardFileNotFound] FeatureName=Select Reference File FileName=missing.dwg", output);
			Assert.Contains("[dialog Attach PDF Underlay]", output);   // the not-found message box
			// Splitting on the marker and subtracting one counts its occurrences: each of the
			// three commands shows the file dialog twice, before and after its message, so 3 × 2 =
			// 6.
			Assert.Equal(6, output.Split(new[] { "[file dialog" }, StringSplitOptions.None).Length - 1);
			Assert.Empty(InModel<Entity>());
		}

		[Fact]
		public void CancellingTheDialogOrTheInsertionLeavesNoDefinitionBehind()
		{
			// Cancelling either the dialog or the insertion point must leave no definition in the
			// dictionary and no entity.
			Run("PDFATTACH\nDIR/plan.pdf\n*cancel*\n");
			Assert.Empty(DefinitionKeys(typeof(PdfDefinition)));
			Run("PDFATTACH\nDIR/plan.pdf\nbtn_ok\n*cancel*\n");
			Assert.Empty(DefinitionKeys(typeof(PdfDefinition)));
			Assert.Empty(InModel<Entity>());
		}

		[Fact]
		public void EnterAtTheInsertionPromptAsksAgain()
		{
			// A blank answer at the insertion prompt prints the message and asks again until a
			// point is given.
			string output = Run("PDFATTACH\nDIR/plan.pdf\ncheckBoxSpecifyInsertionPt=true\nbtn_ok\n\n3,4\n\n");
			Assert.Contains("An insertion point is required.", output);
			Assert.Equal(new Point3d(3, 4, 0), InModel<PdfReference>().Single().Position);
		}

		// ---- clip, adjust, layers, bind

		[Fact]
		public void PdfClipRefusesOtherTypesThenStoresARectangleInUnderlayCoordinates()
		{
			var r = AttachPdfPage1();
			var line = Add(new Line(Point3d.Origin, new Point3d(1, 1, 0)));
			// The line is refused and the underlay is then selected; after NEW, the blank line
			// accepts the default boundary type, and the corner 20,4 is clamped to the page width
			// 8.5.
			string output = Run("PDFCLIP\n" + line.Handle + "\n" + r.Handle + "\nNEW\n\n1,1\n20,4\n");
			Assert.Contains("The object is not a PDF underlay.", output);
			r = Open<PdfReference>(r.ObjectId);
			Assert.True(r.IsClipped);
			Assert.Equal(new[] { new Point2d(1, 1), new Point2d(8.5, 4) }, r.GetClipBoundary());   // clamped to the 8.5 x 11 page
		}

		[Fact]
		public void PdfClipPolygonWithUndoAndInvertOnAPickFirstReference()
		{
			var r = AttachPdfPage1();
			// PICKFIRST selects the reference beforehand, so no selection prompt appears; a blank
			// after one point is refused, and UNDO drops the second 2,2 so that CLOSE yields four
			// vertices.
			string output = Run("PICKFIRST " + r.Handle + "\nPDFCLIP\nNEW\nINVERT\nPOLYGONAL\n1,1\n\n2,2\nUNDO\n2,1\n2,2\n1,2\nCLOSE\n");
			Assert.Contains("A polygon needs at least three points.", output);
			Assert.DoesNotContain("Select PDF to clip", output);
			r = Open<PdfReference>(r.ObjectId);
			Assert.Equal(new[] { new Point2d(1, 1), new Point2d(2, 1), new Point2d(2, 2), new Point2d(1, 2) }, r.GetClipBoundary());
			Assert.True(r.IsClipped && r.IsClipInverted);
		}

		[Fact]
		public void PdfClipFromAPolylineRejectsACrossingOneAndACancelledJigRestoresTheFlags()
		{
			var r = AttachPdfPage1();
			// The bow's edges (1,1)-(3,3) and (3,1)-(1,3) cross, so it is refused and the
			// three-vertex box is used next.
			var bow = Add(new Polyline { Vertices = { new Point2d(1, 1), new Point2d(3, 3), new Point2d(3, 1), new Point2d(1, 3) } });
			var box = Add(new Polyline { Vertices = { new Point2d(1, 1), new Point2d(3, 1), new Point2d(3, 3) } });
			string output = Run("PDFCLIP\n" + r.Handle + "\nNEW\nSELECTPLINE\n" + bow.Handle + "\n" + box.Handle + "\n");
			Assert.Contains("crosses itself", output);
			r = Open<PdfReference>(r.ObjectId);
			Assert.True(r.IsClipped);
			Assert.Equal(3, r.GetClipBoundary().Length);
			// YES answers the prompt to replace the existing clip; cancelling the boundary
			// afterwards must leave the clip on, and DELETE then removes it along with its
			// boundary.
			Run("PDFCLIP\n" + r.Handle + "\nNEW\nYES\n*cancel*\n");
			r = Open<PdfReference>(r.ObjectId);
			Assert.True(r.IsClipped);
			Run("PDFCLIP\n" + r.Handle + "\nDELETE\n");
			r = Open<PdfReference>(r.ObjectId);
			Assert.False(r.IsClipped);
			Assert.Empty(r.GetClipBoundary());
		}

		[Fact]
		public void ClipRunsOnUnderlaysAndHandsImagesBlocksAndViewportsToTheHost()
		{
			var r = AttachPdfPage1();
			var line = Add(new Line(Point3d.Origin, new Point3d(1, 1, 0)));
			var image = Add(new RasterImage());
			ObjectId block;
			using (var t = Db.TransactionManager.StartTransaction())
			{
				var bt = (BlockTable)t.GetObject(Db.BlockTableId, OpenMode.ForWrite);
				block = bt.Add(new BlockTableRecord { Name = "B" });
				t.Commit();
			}
			var insert = Add(new BlockReference(Point3d.Origin, block));
			var clipEntity = Add(new Circle(Point3d.Origin, Vector3d.ZAxis, 1));
			Add(new Viewport { NonRectangularClipEntityId = clipEntity });
			AttachUtil.Calls.Clear();
			// The line is refused as an invalid selection; the image, the block reference and the
			// viewport's clip entity go to the host with their handles, and only the underlay is
			// clipped here.
			string output = Run("CLIP\n" + line.Handle + "\n" + image.Handle + "\nCLIP\n" + insert.Handle + "\nCLIP\n" + clipEntity.Handle + "\nCLIP\n" + r.Handle + "\nON\n");
			Assert.Contains("Invalid selection.", output);
			Assert.Equal(new[] { "ImageClip " + image.Handle, "XClip " + insert.Handle, "VPClip " + clipEntity.Handle }, AttachUtil.Calls);
			Assert.True(Open<PdfReference>(r.ObjectId).IsClipped);
		}

		[Fact]
		public void PdfAdjustChangesEverySelectedReferenceWithinTheLimits()
		{
			var a = AttachPdfPage1();
			var b = AttachPdfPage1();
			// One FADE 40 sets both selected references; CONTRAST 500 is out of range and asked
			// again, and the last PDFADJUST accepts the offered default of 40 with a blank.
			string output = Run("PDFADJUST\n" + a.Handle + " " + b.Handle + "\n\nFADE\n40\n-PDFADJUST\n" + a.Handle + "\n\nCONTRAST\n500\n60\n"
				+ "PDFADJUST\n" + b.Handle + "\n\nMONOCHROME\nYES\nPDFADJUST\n" + a.Handle + "\n\nFADE\n\n");
			Assert.Contains("Value out of range.", output);
			Assert.Contains("Enter fade value (0-80): <40>", output);   // the last fade is the next default
			Assert.Equal(new[] { 40, 40 }, new[] { a, b }.Select(x => Open<PdfReference>(x.ObjectId).Fade));
			Assert.Equal(60, Open<PdfReference>(a.ObjectId).Contrast);
			Assert.True(Open<PdfReference>(b.ObjectId).Monochrome);
		}

		[Fact]
		public void AdjustRefusesAMixedSelectionAndHandsImagesToTheHost()
		{
			var p = AttachPdfPage1();
			Run("-DWFATTACH\nDIR/site.dwf\nGround\n0,0\n1\n0\n");
			var d = InModel<DwfReference>().Single();
			var image = Add(new RasterImage());
			AttachUtil.Calls.Clear();
			// A selection mixing PDF and DWF is refused and asked again; only the DWF gets fade
			// 10, and the image selection is handed to the host.
			string output = Run("ADJUST\n" + p.Handle + " " + d.Handle + "\n\n" + d.Handle + "\n\nFADE\n10\nADJUST\n" + image.Handle + "\n\n");
			Assert.Contains("Select objects of one type only.", output);
			Assert.Equal(10, Open<DwfReference>(d.ObjectId).Fade);
			Assert.NotEqual(10, Open<PdfReference>(p.ObjectId).Fade);
			Assert.Equal(new[] { "ImageAdjust " + image.Handle }, AttachUtil.Calls);
		}

		/// <summary>
		/// Reopens the reference and returns the state of the named layer; Single throws when the
		/// layer is missing.
		/// </summary>
		static UnderlayLayerState State(UnderlayReference r, string layer)
			=> Open<UnderlayReference>(r.ObjectId).UnderlayLayerCollection.Single(l => l.Name == layer).State;

		[Fact]
		public void PdfLayersTurnsAnUntickedLayerOffOnOkAndCancelPutsItBack()
		{
			var r = AttachPdfPage1();
			// Unticking Walls and pressing OK turns it off; the Doors change made with Cancel is
			// discarded.
			Run("PDFLAYERS\n" + r.Handle + "\nlayerListView[Walls]=false\nbuttonOK\n");
			Assert.Equal(UnderlayLayerState.Off, State(r, "Walls"));
			Assert.Equal(UnderlayLayerState.On, State(r, "Doors"));
			Run("PDFLAYERS\n" + r.Handle + "\nlayerListView[Doors]=false\nbuttonCancel\n");
			Assert.Equal(UnderlayLayerState.On, State(r, "Doors"));
		}

		[Fact]
		public void ULayersListsEveryUnderlayAndTheQuickFilterNarrowsTheLayers()
		{
			var r = AttachPdfPage1();
			Run("-DGNATTACH\nDIR/part.dgn\nMain\n0,0\n1\n0\n");
			// The W* filter hides Doors, so setting it is reported as no item and Doors stays on.
			string output = Run("ULAYERS\ncomboBoxUnderlay=plan-1\nlayerSearchBox=W*\nlayerListView[Doors]=false\nlayerListView[Walls]=false\nbuttonOK\n");
			Assert.Contains("[dialog] no item Doors", output);
			Assert.Equal(UnderlayLayerState.Off, State(r, "Walls"));
			Assert.Equal(UnderlayLayerState.On, State(r, "Doors"));
			Run("ULAYERS\ncomboBoxUnderlay=part-Main\nlayerListView[Walls]=false\nbuttonOK\n");
			Assert.Equal(UnderlayLayerState.Off, State(InModel<DgnReference>().Single(), "Walls"));
			// the filter typed for one underlay applies to the next one chosen
			output = Run("ULAYERS\ncomboBoxUnderlay=part-Main\nlayerSearchBox=D*\ncomboBoxUnderlay=plan-1\nlayerListView[Walls]=true\nlayerListView[Doors]=false\nbuttonOK\n");
			Assert.Contains("[dialog] no item Walls", output);
			Assert.Equal(UnderlayLayerState.Off, State(r, "Walls"));
			Assert.Equal(UnderlayLayerState.Off, State(r, "Doors"));
		}

		[Fact]
		public void DgnBindCallsTheNativeBindModule()
		{
			Run("-DGNATTACH\nDIR/part.dgn\nMain\n0,0\n1\n0\n");
			// The bind output reports one definition and one reference, and the native bind module
			// must be loaded afterwards.
			string output = Run("-DGNBIND\n");
			Assert.Contains("DGN bind: 1 definition(s), 1 reference(s)", output);
			Assert.True(Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.IsModuleLoaded("AcXrefEsw.arx"));
		}
	}
}
