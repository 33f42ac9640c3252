// Part 001: the block-authoring dialogs through the procedures its Initialize registers and its
// commands, driven by scripts (dialogs under Xvfb).
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.AuthoringEnvironment;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.DatabaseServices;
using Hosting;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Most tests build a fresh DOOR drawing with MakeDrawing, start the host on it and run a
	/// command script whose lines drive the dialogs' controls by name. They then read the saved
	/// objects back by handle through Get and compare values through Cell or Column. Scripts and
	/// checks are linked only by the handles kept in Door and by the text output of Host.Execute,
	/// which the tests search for results, messages and task dialog names.
	/// </summary>
	public class Part001Tests
	{
		/// <summary>Handles of the sample block's objects.</summary>
		internal class Door { public string Table, Action, ActionEntity, Line, File; }

		/// <summary>
		/// A drawing with block DOOR: attribute MAKER, user parameters Width (list 30/36/42, value 36),
		/// Height (increment 2 from 70 to 90, value 80) and Length (20), lookup parameter Size, an empty
		/// lookup action with its entity, and a properties table on Width and Height with rows 30/76,
		/// 36/80, 42/84; a line in model space.
		/// </summary>
		internal static Door MakeDrawing()
		{
			// Handles are stored as the strings Handle.ToString gives, so they can be pasted
			// straight into scripts and parsed back as hexadecimal by Get.
			var door = new Door();
			// A default drawing with no document behind it; it is only built here and saved, and
			// the host later opens the saved file.
			var db = new Database(true, true);
			using (var t = db.TransactionManager.StartTransaction())
			{
				var bt = (BlockTable)t.GetObject(db.BlockTableId, OpenMode.ForWrite);
				var block = new BlockTableRecord { Name = "DOOR" };
				var blockId = bt.Add(block);
				block.AppendEntity(new AttributeDefinition { Tag = "MAKER", Prompt = "Maker", TextString = "ACME" });
				var g = EvalGraph.OfBlock(blockId, true);
				var width = new BlockUserParameter { Name = "Width", Value = 36 };
				width.ValueList.AddRange(new[] { 30.0, 36, 42 });
				g.AddNode(width);
				// Height allows 70, 72, ... 90 in steps of 2: the table editor test keeps a typed
				// 82 and stores a typed 79 as 78.
				var height = new BlockUserParameter { Name = "Height", Value = 80, Increment = 2, Minimum = 70, Maximum = 90 };
				g.AddNode(height);
				g.AddNode(new BlockUserParameter { Name = "Length", Value = 20 });
				g.AddNode(new BlockLookupParameter { Name = "Size" });
				var action = new BlockLookupAction { Name = "Lookup1" };
				g.AddNode(action);
				// The entity refers to the action by its id and sits in the block itself, so its
				// handle is what the BLOOKUPTABLE tests give at the selection prompt to reach the
				// action.
				var entity = new BlockLookupActionEntity { Element = action.ObjectId };
				block.AppendEntity(entity);
				var table = new BlockPropertiesTable { Name = "Table1" };
				g.AddNode(table);
				// Width becomes column 0 and Height column 1; the row cells below and every Cell
				// call in the tests index columns in this order.
				table.Columns.AddItem(width.ObjectId, "");
				table.Columns.AddItem(height.ObjectId, "Height");
				foreach (var (w, h) in new[] { (30.0, 76.0), (36.0, 80.0), (42.0, 84.0) })
				{
					var row = table.Rows.AddItem();
					// Each cell is a buffer of one real value, which Cell reads back as its first
					// value.
					row[0] = new ResultBuffer(new TypedValue((int)DxfCode.Real, w));
					row[1] = new ResultBuffer(new TypedValue((int)DxfCode.Real, h));
				}
				var ms = (BlockTableRecord)t.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
				// A plain line in model space, which the BLOOKUPTABLE test picks to get the
				// not-a-lookup-action refusal.
				door.Line = ms.AppendEntity(new Line()).Handle.ToString();
				door.Table = table.Handle.ToString();
				door.Action = action.Handle.ToString();
				door.ActionEntity = entity.Handle.ToString();
				t.Commit();
			}
			door.File = Path.Combine(HostFixture.TempDir(), "door.dwg");
			// Run and the direct-edit helper start the host on this saved file rather than on db.
			db.SaveAs(door.File, DwgVersion.Current);
			return door;
		}

		/// <summary>
		/// Starts the host on the door drawing with the assembly that holds
		/// LookupDialogApplication, then runs the script, one command or control action per line,
		/// and returns the text the host wrote.
		/// </summary>
		static string Run(Door door, string script)
		{
			HostFixture.Start(door.File, typeof(LookupDialogApplication).Assembly);
			return Host.Execute(script);
		}

		/// <summary>
		/// Finds the object by its handle in the active document's database, parsing the stored
		/// hexadecimal text, and opens it for read; a handle string that is not hexadecimal makes
		/// long.Parse throw.
		/// </summary>
		static T Get<T>(string handle) where T : DBObject
		{
			var db = Application.DocumentManager.MdiActiveDocument.Database;
			using (var t = db.TransactionManager.StartTransaction())
				return (T)t.GetObject(db.GetObjectId(false, new Handle(long.Parse(handle, System.Globalization.NumberStyles.HexNumber)), 0), OpenMode.ForRead);
		}

		/// <summary>
		/// FirstOrDefault gives a default TypedValue, whose Value is null, when the cell's buffer
		/// is empty, which is how the cut test sees an emptied cell.
		/// </summary>
		static object Cell(BlockPropertiesTable t, int row, int col) => t.Rows[row][col].FirstOrDefault().Value;

		/// <summary>
		/// Starts the host with no drawing, so the checks depend only on the part's Initialize
		/// having set all five dialog procedures on AcAeNetServices.
		/// </summary>
		[Fact]
		public void InitializeRegistersTheFiveProcedures()
		{
			HostFixture.Start(null, typeof(LookupDialogApplication).Assembly);
			Assert.NotNull(AcAeNetServices.LookupDialogProc);
			Assert.NotNull(AcAeNetServices.BTableDialogProc);
			Assert.NotNull(AcAeNetServices.BTableDialog2Proc);
			Assert.NotNull(AcAeNetServices.BTableDialog3Proc);
			Assert.NotNull(AcAeNetServices.BESettingsProc);
		}

		/// <summary>
		/// The lookup table comes back as one flat array in row order, so cell (r, col) sits at r *
		/// cols.Count + col: with two columns, row 1's second cell is index 3. Each cell is cast to
		/// string, which holds for the tables these tests write.
		/// </summary>
		static string[] Column(BlockLookupAction a, int col)
		{
			System.Array cells = null;
			LookupColumnDescriptorCollection cols = null;
			a.GetLookupTable(ref cells, ref cols);
			return Enumerable.Range(0, a.NumberOfRows).Select(r => (string)cells.GetValue(r * cols.Count + col)).ToArray();
		}

		/// <summary>
		/// Row 0 changes from 30 to 42; the row inserted at index 2 takes 30 and 88 and pushes the
		/// old 42/84 row to index 3, so column 0 reads 42, 36, 30, 42. The value 88 is accepted
		/// because it lies in Height's step-2 set.
		/// </summary>
		[Fact]
		public void TableEditorSavesAnEditedCellAndAnInsertedRowOnOk()
		{
			var door = MakeDrawing();
			var output = Run(door, "INVOKEBTABLEDIALOG " + door.Table + "\nmMainGrid[0,0]=42.0000\nmMainGrid[select 2,0]\n"
				+ "mMainGrid[menu 2,0]=insertRowToolStripMenuItem\nmMainGrid[2,1]=88\nmMainGrid[2,0]=30.0000\nmOkBtn\n");
			Assert.Contains("Result: True", output);
			var table = Get<BlockPropertiesTable>(door.Table);
			Assert.Equal(new object[] { 42.0, 36.0, 30.0, 42.0 }, Enumerable.Range(0, 4).Select(r => Cell(table, r, 0)));
			Assert.Equal(88.0, Cell(table, 2, 1));
		}

		/// <summary>
		/// Cancel discards both the edited cell and the cleared MustMatch box: row 0 still holds 30
		/// and MustMatch is still true.
		/// </summary>
		[Fact]
		public void TableEditorCancelLeavesTheTableAsItWas()
		{
			var door = MakeDrawing();
			var output = Run(door, "INVOKEBTABLEDIALOG " + door.Table + "\nmMainGrid[0,0]=42.0000\nmMustMatch=false\nmCancelBtn\n");
			Assert.Contains("Result: False", output);
			var table = Get<BlockPropertiesTable>(door.Table);
			Assert.Equal(30.0, Cell(table, 0, 0));
			Assert.True(table.MustMatch);
		}

		/// <summary>
		/// The text abc in Height is refused with the invalid-character dialog; 82 belongs to
		/// Height's set and is kept, while 79, between 78 and 80, brings up the out-of-value-set
		/// dialog and is saved as 78. The empty lines and the last line answer those dialogs.
		/// </summary>
		[Fact]
		public void TableEditorRefusesBadTextAndSnapsValuesOutsideTheValueSet()
		{
			var door = MakeDrawing();
			var output = Run(door, "INVOKEBTABLEDIALOG " + door.Table + "\nmMainGrid[1,1]=abc\n\nmMainGrid[1,1]=82\nmMainGrid[0,1]=79\n\nmOkBtn\n1004\n");
			Assert.Contains("[task dialog AcAuthEnvironBTableInvalidCharacter]", output);
			Assert.Contains("[task dialog AcAuthEnvironBTableOutofValueSet]", output);
			var table = Get<BlockPropertiesTable>(door.Table);
			Assert.Equal(82.0, Cell(table, 1, 1));
			Assert.Equal(78.0, Cell(table, 0, 1));
		}

		/// <summary>
		/// MAKER, an attribute, and Depth, a new user parameter, are added after Width and Height
		/// in that order. The name 9bad is refused with a message while the new-parameter dialog
		/// stays open for a second try, and Depth's parameter keeps the 12 typed for it.
		/// </summary>
		[Fact]
		public void AddPropertiesAndNewParameterAddColumnsAndABadNameKeepsTheDialogOpen()
		{
			var door = MakeDrawing();
			var output = Run(door, "BEDIT DOOR\nINVOKEBTABLEDIALOG3 " + door.Table + " Yes\nmAddPropBtn\nParameterList=MAKER\nOkBtn\n"
				+ "mNewPropBtn\ntextBox1=9bad\nbutton1\ntextBox1=Depth\ntextBox2=12\nbutton1\nmMustMatch=false\nmCustomGrid[menu 0,2]=lastValueToolStripMenuItem\nmOkBtn\n");
			Assert.Contains("Invalid or duplicate parameter name: 9bad", output);
			Assert.Contains("Result: True", output);
			var table = Get<BlockPropertiesTable>(door.Table);
			Assert.Equal(new[] { "Width", "Height", "MAKER", "Depth" }, Enumerable.Range(0, 4).Select(c => table.Columns[c].Parameter.Name));
			Assert.Equal(12.0, ((BlockUserParameter)table.Columns[3].Parameter.ParameterObject).Value);
			// the text column's value for unmatched rows can be set (here to the last value)
			Assert.Empty(table.Columns[2].UnmatchedValue);
		}

		/// <summary>
		/// Setting row 1 to 30/76 makes it a copy of row 0, which the audit reports. OK is then
		/// pressed twice, each time bringing up the error-on-closing dialog. At the end only rows
		/// 30 and 42 remain, so one of the two copies was deleted.
		/// </summary>
		[Fact]
		public void AuditFindsDuplicateRowsAndDeletesThemAndClosingWithErrorsAsks()
		{
			var door = MakeDrawing();
			var output = Run(door, "INVOKEBTABLEDIALOG " + door.Table + "\nmMainGrid[1,0]=30.0000\nmMainGrid[1,1]=76\nmAuditBtn\n1001\n"
				+ "mOkBtn\n\nmOkBtn\n1004\n");
			Assert.Contains("[task dialog AcAuthEnvironBTableAuditDunplicateRow]", output);
			Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(output, "task dialog AcAuthEnvironBTableErrorClosing").Count);
			var table = Get<BlockPropertiesTable>(door.Table);
			Assert.Equal(new object[] { 30.0, 42.0 }, Enumerable.Range(0, table.Rows.Count).Select(r => Cell(table, r, 0)));
		}

		/// <summary>
		/// Two clicks on header 0 sort column 0 descending, giving 42, 36, 30; moving row 2 up
		/// gives 42, 30, 36, and deleting row 0 leaves 30, 36. Had the second click kept ascending
		/// order, the result would be 42, 36, so the assert also proves that the sort direction
		/// flips.
		/// </summary>
		[Fact]
		public void MenusSortMoveAndDeleteRowsAndMustMatchIsSaved()
		{
			var door = MakeDrawing();
			Run(door, "INVOKEBTABLEDIALOG " + door.Table + "\nmMainGrid[header 0]\nmMainGrid[header 0]\nmMainGrid[select 2,0]\n"
				+ "mMainGrid[menu 2,0]=moveUpToolStripMenuItem\nmMainGrid[select 0,0]\nmMainGrid[menu 0,0]=deleteRowToolStripMenuItem\nmMustMatch=false\nmOkBtn\n");
			var table = Get<BlockPropertiesTable>(door.Table);
			Assert.Equal(new object[] { 30.0, 36.0 }, Enumerable.Range(0, table.Rows.Count).Select(r => Cell(table, r, 0)));
			Assert.False(table.MustMatch);
		}

		/// <summary>
		/// In Height, row 0's 76 is copied onto row 2 in place of 84, and row 1's 80 is cut,
		/// leaving an empty cell that Cell reads as null.
		/// </summary>
		[Fact]
		public void CopyPasteAndCutGoThroughTheClipboardIntoTheTable()
		{
			var door = MakeDrawing();
			Run(door, "INVOKEBTABLEDIALOG " + door.Table + "\nmMainGrid[select 0,1]\nmMainGrid[menu 0,1]=copyToolStripMenuItem\nmMainGrid[select 2,1]\n"
				+ "mMainGrid[menu 2,1]=pasteToolStripMenuItem\nmMainGrid[select 1,1]\nmMainGrid[menu 1,1]=cutToolStripMenuItem\nmMustMatch=false\nmOkBtn\n");
			var table = Get<BlockPropertiesTable>(door.Table);
			Assert.Equal(new object[] { 76.0, null, 76.0 }, Enumerable.Range(0, 3).Select(r => Cell(table, r, 1)));
		}

		/// <summary>
		/// After the double header click sorts descending, grid row 0 is the 42 row, and the result
		/// 2 is that row's index in the table, not in the grid. Cancel gives -1, and so does OK on
		/// the third call, the one given 9.
		/// </summary>
		[Fact]
		public void ChooserReturnsTheChosenRowAndMinusOneWithoutOne()
		{
			var door = MakeDrawing();
			var output = Run(door, "INVOKEBTABLEDIALOG2 " + door.Table + " 0\nmMainGrid[header 0]\nmMainGrid[header 0]\nmMainGrid[select 0,0]\nmOkBtn\n"
				+ "INVOKEBTABLEDIALOG2 " + door.Table + " 1\nmMainGrid[select 1,0]\nmCancelBtn\n"
				+ "INVOKEBTABLEDIALOG2 " + door.Table + " 9\nmOkBtn\n*cancel*\n");
			Assert.Equal(new[] { "2", "-1", "-1" }, System.Text.RegularExpressions.Regex.Matches(output, "Result: (-?\\d+)").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
		}

		/// <summary>
		/// The first BLOOKUPTABLE is refused outside the block editor. Inside it, picking the line
		/// is refused and the prompt comes again until the empty line ends it, so the prompt text
		/// appears twice and no dialog opens.
		/// </summary>
		[Fact]
		public void BlookupTableNeedsTheBlockEditorAndALookupAction()
		{
			var door = MakeDrawing();
			var output = Run(door, "BLOOKUPTABLE\nBEDIT DOOR\nBLOOKUPTABLE\n" + door.Line + "\n\n");
			Assert.Contains("This command works only in the block editor.", output);
			Assert.Contains("That object is not a lookup action.", output);
			Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(output, "Select a lookup action").Count);
			Assert.DoesNotContain("[dialog", output);
		}

		/// <summary>
		/// Length becomes the only input column and Size the output column, and the range [15,25]
		/// is saved as typed text. Column reads inputs at 0 and outputs at 1 because input columns
		/// come first in the flat table.
		/// </summary>
		[Fact]
		public void BlookupTableSavesTheTableFilledInTheEditor()
		{
			var door = MakeDrawing();
			var output = Run(door, "BEDIT DOOR\nBLOOKUPTABLE\n" + door.ActionEntity + "\nAddPropBtn\nAddInputPropBtn=true\nParameterList=Length\nOkBtn\nAddPropBtn\n"
				+ "AddOutputPropBtn=true\nParameterList=Size\nOkBtn\nInputGrid[0,0]=10\nOutputGrid[0,0]=Small\nInputGrid[1,0]=[15,25]\n"
				+ "OutputGrid[1,0]=Large\nOkBtn\n");
			var action = Get<BlockLookupAction>(door.Action);
			Assert.Equal(1, action.NumberOfInputColumns);
			Assert.Equal(new[] { "10", "[15,25]" }, Column(action, 0));
			Assert.Equal(new[] { "Small", "Large" }, Column(action, 1));
		}

		/// <summary>
		/// Starting from 10/Small and 20/Large, two sorts give descending order 20, 10. A row
		/// inserted at 1 and filled with 15/Medium gives 20, 15, 10, and moving row 0 down gives
		/// 15, 20, 10. Had both sorts been ascending, the result would be 15, 10, 20 instead.
		/// </summary>
		[Fact]
		public void LookupEditorMenusSortInsertAndMoveRows()
		{
			var door = MakeDrawing();
			BlookupTableSavesTheTableFilledInTheEditorScript(door);
			Host.Execute("INVOKELOOKUPDIALOG " + door.Action + "\nInputGrid[menu -1,0]=Sort\nInputGrid[menu -1,0]=Sort\nInputGrid[menu 1,0]=Insert row\n"
				+ "InputGrid[1,0]=15\nOutputGrid[1,0]=Medium\nInputGrid[select 0 0]\nInputGrid[menu 0,0]=Move row down\nOkBtn\n");
			var action = Get<BlockLookupAction>(door.Action);
			Assert.Equal(new[] { "15", "20", "10" }, Column(action, 0));
			Assert.Equal(new[] { "Medium", "Large", "Small" }, Column(action, 1));
		}

		/// <summary>
		/// Clearing and then deleting row 0 leaves 20/Large. A row inserted at 0 with 25/Medium
		/// gives 25, 20; one sort makes it 20, 25, and moving row 0 down restores 25, 20.
		/// </summary>
		[Fact]
		public void LookupEditorInsertsSortsAndMovesRowsAfterAClearedRowIsDeleted()
		{
			var door = MakeDrawing();
			BlookupTableSavesTheTableFilledInTheEditorScript(door);
			Host.Execute("INVOKELOOKUPDIALOG " + door.Action + "\nInputGrid[select 0 0]\nInputGrid[menu 0,0]=Clear cell\nInputGrid[menu 0,0]=Delete row\n"
				+ "InputGrid[menu 0,0]=Insert row\nInputGrid[0,0]=25\nOutputGrid[0,0]=Medium\nInputGrid[menu -1,0]=Sort\nInputGrid[select 0 0]\n"
				+ "InputGrid[menu 0,0]=Move row down\nOkBtn\n");
			var action = Get<BlockLookupAction>(door.Action);
			Assert.Equal(new[] { "25", "20" }, Column(action, 0));
			Assert.Equal(new[] { "Medium", "Large" }, Column(action, 1));
		}

		/// <summary>
		/// Only row 1's output changes, from Large to Medium.
		/// </summary>
		[Fact]
		public void InvokeLookupDialogEditsTheSavedTable()
		{
			var door = MakeDrawing();
			BlookupTableSavesTheTableFilledInTheEditorScript(door);
			var output = Host.Execute("INVOKELOOKUPDIALOG " + door.Action + "\nOutputGrid[1,0]=Medium\nOkBtn\n");
			Assert.Contains("Result: True", output);
			Assert.Equal(new[] { "Small", "Medium" }, Column(Get<BlockLookupAction>(door.Action), 1));
		}

		/// <summary>
		/// Starts the host itself and writes the 10/Small, 20/Large table straight into the action,
		/// so the editor tests that follow call Host.Execute without Run. The cells are given in
		/// row order, input before output, matching the order of the two column descriptors, of
		/// which the second is marked as output.
		/// </summary>
		static void BlookupTableSavesTheTableFilledInTheEditorScript(Door door)
		{
			HostFixture.Start(door.File, typeof(LookupDialogApplication).Assembly);
			var db = Application.DocumentManager.MdiActiveDocument.Database;
			using (var t = db.TransactionManager.StartTransaction())
			{
				var action = (BlockLookupAction)t.GetObject(db.GetObjectId(false, new Handle(long.Parse(door.Action, System.Globalization.NumberStyles.HexNumber)), 0), OpenMode.ForWrite);
				var cols = new LookupColumnDescriptorCollection();
				cols.Add(new LookupColumnDescriptor { ConnectableId = 3, ConnectionName = "Value", PropertyType = DwgDataType.DwgReal, PropertyUnits = DynamicBlockReferencePropertyUnitsType.Distance });
				cols.Add(new LookupColumnDescriptor { ConnectableId = 4, ConnectionName = "Lookup", PropertyType = DwgDataType.DwgText, IsOutputColumn = true });
				action.SetLookupTable(new object[] { "10", "Small", "20", "Large" }, cols);
				t.Commit();
			}
		}

		/// <summary>
		/// The messages come in this order. OK with only an input column asks for an output. OK
		/// with row 0's output empty asks for every cell. Two rows both at input 10 are refused,
		/// and the reversed range [25,15] is refused as a bad cell. The final cancel leaves the
		/// action with no rows, so nothing was saved.
		/// </summary>
		[Fact]
		public void LookupEditorRefusesATableWithoutOutputOrWithDuplicateInputs()
		{
			var door = MakeDrawing();
			var output = Run(door, "BEDIT DOOR\nBLOOKUPTABLE\n" + door.ActionEntity + "\nAddPropBtn\nAddInputPropBtn=true\nParameterList=Length\nOkBtn\nInputGrid[0,0]=10\nOkBtn\n"
				+ "AddPropBtn\nAddOutputPropBtn=true\nParameterList=Size\nOkBtn\nOkBtn\nOutputGrid[0,0]=Small\nInputGrid[1,0]=10\nOutputGrid[1,0]=Large\nOkBtn\n"
				+ "InputGrid[1,0]=[25,15]\nOkBtn\n*cancel*\n");
			var messages = System.Text.RegularExpressions.Regex.Matches(output, "\n(Add at least|Every cell|Two rows)").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value);
			Assert.Equal(new[] { "Add at least", "Every cell", "Two rows", "Every cell" }, messages);
			Assert.Equal(0, Get<BlockLookupAction>(door.Action).NumberOfRows);
		}
	}
}
