// Tests of part 008 (layer tools): each job runs through its registered command with a scripted editor.
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.LayerTools;
using Xunit;

namespace Tests
{
	/// <summary>A drawing made in code: layers 0, A and B, and lines on A and B.</summary>
	public class Drawing008
	{
		/// <summary>
		/// Document started by HostFixture.Start in the constructor; Db and every helper below read
		/// through it.
		/// </summary>
		public Document Doc;
		public Database Db => Doc.Database;
		/// <summary>
		/// ObjectIds of layers A and B and of three lines: LineA at y=0 and LineA2 at y=5 on layer
		/// A, and LineB at y=10 on layer B.
		/// </summary>
		public ObjectId A, B, LineA, LineA2, LineB;
		/// <summary>
		/// Handles as text, because the scripts pick objects by typing their handles at selection
		/// prompts.
		/// </summary>
		public string HA => LineA.Handle.ToString();
		public string HA2 => LineA2.Handle.ToString();
		public string HB => LineB.Handle.ToString();

		/// <summary>
		/// The order matters. Profile values are written before the host starts and before any
		/// command runs. The layers are then created before the lines, whose layers are set by
		/// name.
		/// </summary>
		public Drawing008()
		{
			// The layer tools keep their settings in the profile: start each test from the commands' defaults.
			using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\CadStandIn\R1\Profiles\Default\Dialogs\LayerTools"))
				foreach (var (n, v) in new[] { ("ISO_Vpfreeze", 2), ("OFF_Vpfreeze", 0), ("OFF_BlockNesting", 1), ("FRZ_Vpfreeze", 1), ("FRZ_BlockNesting", 1), ("VPI_Layout", 1), ("VPI_BlockNesting", 1) })
					k.SetValue(n, v);
			// Loads the assembly that holds Commands, so its registered commands can be run
			// through Run.
			Doc = HostFixture.Start(null, typeof(Commands).Assembly);
			A = AddLayer("A"); B = AddLayer("B");
			LineA = AddLine("A", 0); LineA2 = AddLine("A", 5); LineB = AddLine("B", 10);
		}

		/// <summary>
		/// Runs f inside one transaction and commits only after f returns. If f throws, the using
		/// block disposes the uncommitted transaction. Callers that only change objects return 0 to
		/// satisfy the result type.
		/// </summary>
		public T With<T>(Func<Transaction, T> f)
		{
			using (var t = Db.TransactionManager.StartTransaction()) { var r = f(t); t.Commit(); return r; }
		}
		/// <summary>
		/// Opens the layer table for write, adds a new record with the given name and returns the
		/// id that Add gives back.
		/// </summary>
		public ObjectId AddLayer(string name) => With(t =>
		{
			var lt = (LayerTable)t.GetObject(Db.LayerTableId, OpenMode.ForWrite);
			return lt.Add(new LayerTableRecord { Name = name });
		});
		/// <summary>
		/// Appends the entity to the named space's block table record (model space by default),
		/// then sets its layer by name inside the same transaction.
		/// </summary>
		public ObjectId Add(Entity e, string layer, string space = BlockTableRecord.ModelSpace) => With(t =>
		{
			var bt = (BlockTable)t.GetObject(Db.BlockTableId, OpenMode.ForRead);
			var id = ((BlockTableRecord)t.GetObject(bt[space], OpenMode.ForWrite)).AppendEntity(e);
			e.Layer = layer;
			return id;
		});
		/// <summary>
		/// Each line runs from (0,y) to (10,y), so the fixture's lines at y 0, 5 and 10 are
		/// parallel and 10 units long.
		/// </summary>
		public ObjectId AddLine(string layer, double y) => Add(new Line(new Point3d(0, y, 0), new Point3d(10, y, 0)), layer);
		/// <summary>
		/// Layer(ObjectId) opens the record directly by id. Layer(string) resolves the name through
		/// the layer table inside With.
		/// </summary>
		public LayerTableRecord Layer(ObjectId id) => (LayerTableRecord)id.GetObject(OpenMode.ForRead);
		public LayerTableRecord Layer(string name) => With(t => (LayerTableRecord)t.GetObject(((LayerTable)t.GetObject(Db.LayerTableId, OpenMode.ForRead))[name], OpenMode.ForRead));
		/// <summary>
		/// Opens with openErased set to true, so the tests can still read an erased entity and
		/// check IsErased after LAYDEL or LAYMRG.
		/// </summary>
		public Entity Ent(ObjectId id) => (Entity)id.GetObject(OpenMode.ForRead, true);
		/// <summary>
		/// Reads every object owned by the space and keeps only those of type T. For example,
		/// InSpace&lt;Line&gt;() lists the fixture's three lines plus any copies.
		/// </summary>
		public T[] InSpace<T>(string space = BlockTableRecord.ModelSpace) where T : Entity => With(t =>
		{
			var bt = (BlockTable)t.GetObject(Db.BlockTableId, OpenMode.ForRead);
			return ((BlockTableRecord)t.GetObject(bt[space], OpenMode.ForRead)).Cast<ObjectId>().Select(i => t.GetObject(i, OpenMode.ForRead)).OfType<T>().ToArray();
		});
		/// <summary>Block BLK holding a line on lineLayer, and a reference to it on refLayer in model space; returns the line.</summary>
		public ObjectId Block(string lineLayer, string refLayer) => With(t =>
		{
			var bt = (BlockTable)t.GetObject(Db.BlockTableId, OpenMode.ForWrite);
			var btr = new BlockTableRecord { Name = "BLK" };
			var id = bt.Add(btr);
			var l = new Line(Point3d.Origin, new Point3d(1, 1, 0));
			// The line gets its layer after it is appended to the new block record.
			btr.AppendEntity(l); l.Layer = lineLayer;
			var r = new BlockReference(new Point3d(20, 20, 0), id);
			((BlockTableRecord)t.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite)).AppendEntity(r); r.Layer = refLayer;
			return l.ObjectId;
		});
		public string Clayer => (string)Application.GetSystemVariable("CLAYER");
		/// <summary>
		/// Passes the whole script to the host and returns its text output. Each newline ends one
		/// answer, and an empty line answers with Enter.
		/// </summary>
		public string Run(string script) => Hosting.Host.Execute(script);
		/// <summary>Layout1 with its own viewport and floating viewports at the given scales; the layout becomes current.</summary>
		public ObjectId[] Viewports(params double[] scales)
		{
			// A scale of 1.0 is prepended for the layout's own viewport, and viewport i is centred
			// at x = 50·i, all on layer 0 in paper space. For example, Viewports(1, 0.5) yields
			// three viewports at x 0, 50 and 100 with scales 1, 1 and 0.5; index 0 is the layout's
			// own.
			var ids = new[] { 1.0 }.Concat(scales).Select((s, i) => Add(new Viewport { CenterPoint = new Point3d(50 * i, 0, 0), CustomScale = s }, "0", BlockTableRecord.PaperSpace)).ToArray();
			// TILEMODE 0 is set after the viewports exist, making the layout current for the
			// layout-only commands.
			Application.SetSystemVariable("TILEMODE", (short)0);
			return ids;
		}
	}

	/// <summary>Part 008, LAYISO ... LAYMCH.</summary>
	public class Part008LayerStateTests
	{
		[Fact]
		public void Layiso_LocksTheOtherLayers_MakesThePickedLayerCurrent_SavesTheState()
		{
			var d = new Drawing008();
			// Picks LineA by its handle, and the empty line ends the selection.
			var o = d.Run("LAYISO\n" + d.HA + "\n\n");
			// With the profile values from Drawing008, isolation locks the other layers instead of
			// turning them off. The output is passed as the failure message.
			Assert.True(d.Layer("0").IsLocked && d.Layer(d.B).IsLocked && !d.Layer(d.A).IsLocked, o);
			Assert.Equal("A", d.Clayer);
			Assert.True(d.Db.LayerStateManager.HasLayerState("_LAYISO_STATE"));
		}

		[Fact]
		public void Layiso_OffSetting_TurnsTheOtherLayersOff()
		{
			var d = new Drawing008();
			// S opens the settings, where the Off answers switch isolation to turning layers off
			// before LineA is picked.
			var o = d.Run("LAYISO\nS\nOff\nOff\n" + d.HA + "\n\n");
			Assert.True(d.Layer(d.B).IsOff && !d.Layer(d.B).IsLocked && !d.Layer(d.A).IsOff, o);
		}

		[Fact]
		public void Layiso_LockIn3dViewport_TaskDialogSwitchesTo2d_ThenAsksTheFade()
		{
			var d = new Drawing008();
			// vps[1] is the first floating viewport, which is given a realistic visual style
			// below.
			var vps = d.Viewports(1);
			d.With(t =>
			{
				var styles = (DBDictionary)t.GetObject(d.Db.VisualStyleDictionaryId, OpenMode.ForWrite);
				var id = styles.SetAt("Realistic", new DBVisualStyle { Name = "Realistic", Type = VisualStyleType.Realistic });
				((Viewport)t.GetObject(vps[1], OpenMode.ForWrite)).VisualStyleId = id;
				return 0;
			});
			// The script answers the task dialog, gives 30 as the fade value and then picks LineA.
			var o = d.Run("LAYISO\nS\nLock\n1001\n30\n" + d.HA + "\n\n");
			Assert.Contains("[task dialog LayerToolsIncompatibleVisualStyle]", o);
			// The viewport's visual style is read back, expected to be 2D wireframe after the
			// dialog answer.
			var style = (DBVisualStyle)((Viewport)d.Ent(vps[1])).VisualStyleId.GetObject(OpenMode.ForRead);
			Assert.Equal(VisualStyleType.Wireframe2D, style.Type);
			Assert.Equal((short)30, Application.GetSystemVariable("LAYLOCKFADECTL"));
			Assert.True(d.Layer(d.B).IsLocked);
		}

		[Fact]
		public void Layuniso_RestoresTheIsolatedLayers_ASecondRunFails()
		{
			var d = new Drawing008();
			d.Run("LAYISO\n" + d.HA + "\n\n");
			// The second LAYUNISO finds no isolated state to restore and reports it.
			var o = d.Run("LAYUNISO\n");
			Assert.Contains("have been restored", o);
			Assert.False(d.Layer("0").IsLocked || d.Layer(d.B).IsLocked);
			Assert.Contains("no layers were isolated", d.Run("LAYUNISO\n"));
		}

		[Fact]
		public void Layon_TurnsEveryLayerOn_Laythw_ThawsEveryLayer()
		{
			var d = new Drawing008();
			// A is turned off and frozen, and B only off. LAYON turns both on but leaves A frozen
			// and reports it; LAYTHW then thaws A.
			d.With(t => { var a = (LayerTableRecord)t.GetObject(d.A, OpenMode.ForWrite); a.IsOff = true; a.IsFrozen = true; ((LayerTableRecord)t.GetObject(d.B, OpenMode.ForWrite)).IsOff = true; return 0; });
			var o = d.Run("LAYON\n");
			Assert.False(d.Layer(d.A).IsOff || d.Layer(d.B).IsOff);
			Assert.Contains("\"A\" is frozen", o);
			d.Run("LAYTHW\n");
			Assert.False(d.Layer(d.A).IsFrozen);
		}

		[Fact]
		public void Layoff_TurnsThePickedLayerOff_UndoTurnsItBackOn()
		{
			var d = new Drawing008();
			// LAYOFF keeps asking for objects until *cancel* ends it.
			d.Run("LAYOFF\n" + d.HB + "\n*cancel*\n");
			Assert.True(d.Layer(d.B).IsOff);
			// LAYON first turns B back on. Inside the same LAYOFF run, U then undoes the pick of
			// B.
			d.Run("LAYON\nLAYOFF\n" + d.HB + "\nU\n*cancel*\n");
			Assert.False(d.Layer(d.B).IsOff);
			// U with no earlier pick in the run has nothing to undo.
			Assert.Contains("Nothing to undo", d.Run("LAYOFF\nU\n*cancel*\n"));
		}

		[Fact]
		public void Layoff_OnTheCurrentLayer_AsksFirst_Layfrz_Refuses()
		{
			var d = new Drawing008();
			// A becomes current, so LAYOFF asks before turning it off. N keeps it on and Y turns
			// it off.
			Application.SetSystemVariable("CLAYER", "A");
			Assert.Contains("\"A\" is the current layer. Turn it off?", d.Run("LAYOFF\n" + d.HA + "\nN\n*cancel*\n"));
			Assert.False(d.Layer(d.A).IsOff);
			d.Run("LAYOFF\n" + d.HA + "\nY\n*cancel*\n");
			Assert.True(d.Layer(d.A).IsOff);
			// LAYFRZ refuses the current layer A, yet the same run goes on and freezes B.
			var o = d.Run("LAYFRZ\n" + d.HA + "\n" + d.HB + "\n*cancel*\n");
			Assert.Contains("\"A\" is the current layer and cannot be frozen", o);
			Assert.False(d.Layer(d.A).IsFrozen);
			Assert.True(d.Layer(d.B).IsFrozen);
		}

		[Fact]
		public void Layoff_ObjectOnAHiddenLayer_IsRefused()
		{
			var d = new Drawing008();
			// B is hidden, and LAYOFF refuses objects on it without turning the layer off.
			d.With(t => { ((LayerTableRecord)t.GetObject(d.B, OpenMode.ForWrite)).IsHidden = true; return 0; });
			var o = d.Run("LAYOFF\n" + d.HB + "\n*cancel*\n");
			Assert.Contains("hidden layer", o);
			Assert.False(d.Layer(d.B).IsOff);
		}

		[Fact]
		public void Laycur_MovesTheSelectedObjectsToTheCurrentLayer()
		{
			var d = new Drawing008();
			// Two handles on one line, separated by a space, select both lines. They move to the
			// current layer, which is 0 here, so the report counts 2.
			var o = d.Run("LAYCUR\n" + d.HA + " " + d.HB + "\n\n");
			Assert.Equal("0", d.Ent(d.LineA).Layer);
			Assert.Equal("0", d.Ent(d.LineB).Layer);
			Assert.Contains("2 objects changed", o);
		}

		[Fact]
		public void Laylck_LocksThePickedLayer_Layulk_UnlocksIt_AnEmptyPickAsksAgain()
		{
			var d = new Drawing008();
			// The first empty answer selects nothing; the command reports this and asks again, and
			// the pick of LineB follows.
			var o = d.Run("LAYLCK\n\n" + d.HB + "\n");
			Assert.Contains("No object was selected", o);
			Assert.True(d.Layer(d.B).IsLocked);
			d.Run("LAYULK\n" + d.HB + "\n");
			Assert.False(d.Layer(d.B).IsLocked);
		}

		[Fact]
		public void Layvpi_FreezesThePickedLayerInTheOtherViewports_RefusedInModelSpace()
		{
			var d = new Drawing008();
			// Before Viewports runs, TILEMODE still shows model space, so LAYVPI is refused.
			Assert.Contains("works only in a layout", d.Run("LAYVPI\n"));
			var vps = d.Viewports(1, 0.5);
			d.Run("LAYVPI\n" + d.HB + "\n*cancel*\n");
			// The expected result is that only the viewport at index 2 (scale 0.5) freezes B,
			// while the layout's own viewport and the viewport at index 1 stay thawed.
			Assert.Equal(new[] { false, false, true }, vps.Select(v => ((Viewport)d.Ent(v)).IsLayerFrozenInViewport(d.B)).ToArray());
		}

		[Fact]
		public void Laymch_MovesTheSelectionToAPickedObjectsLayer()
		{
			var d = new Drawing008();
			// Both A lines are selected, the empty line ends the selection, and the pick of LineB
			// supplies the target layer B.
			var o = d.Run("LAYMCH\n" + d.HA + " " + d.HA2 + "\n\n" + d.HB + "\n");
			Assert.Equal("B", d.Ent(d.LineA).Layer);
			Assert.Equal("B", d.Ent(d.LineA2).Layer);
			Assert.Contains("2 objects changed to layer \"B\"", o);
		}

		[Fact]
		public void DashLaymch_TypedNewLayer_IsCreatedAfterYes_AnInvalidNameIsAskedAgain()
		{
			var d = new Drawing008();
			// N switches to typing a name. "a<b" is refused and asked again, then NEW is created
			// after the Y answer.
			var o = d.Run("-LAYMCH\n" + d.HA + "\n\nN\na<b\nNEW\nY\n");
			Assert.Contains("invalid characters", o);
			Assert.Equal("NEW", d.Ent(d.LineA).Layer);
		}

		[Fact]
		public void Laymch_Dialog_PickerCreatesATypedLayer_ButNotAnInvalidOne()
		{
			var d = new Drawing008();
			// In the picker, the invalid text fails at Button_NewLayer, NEWL is created by the
			// second press, and OK applies it.
			d.Run("LAYMCH\n" + d.HA + "\n\nN\nTextBox_NewLayer=a<b\nButton_NewLayer\nTextBox_NewLayer=NEWL\nButton_NewLayer\nButton_OK\n");
			Assert.Equal("NEWL", d.Ent(d.LineA).Layer);
			// Shows that no layer was made from the refused name.
			Assert.False(d.With(t => ((LayerTable)t.GetObject(d.Db.LayerTableId, OpenMode.ForRead)).Has("a<b")));
		}

		[Fact]
		public void LispForms_AreRegistered_AndRunTheCommands()
		{
			var d = new Drawing008();
			// Each command, including the dash forms, must also be registered under a "(C:" key
			// for its LISP form.
			foreach (var n in new[] { "LAYISO", "LAYUNISO", "LAYON", "LAYOFF", "LAYCUR", "LAYFRZ", "LAYTHW", "LAYLCK", "LAYULK", "LAYVPI", "LAYMCH", "-LAYMCH", "LAYDEL", "-LAYDEL", "LAYMRG", "-LAYMRG", "COPYTOLAYER", "-COPYTOLAYER", "CHSPACE" })
				Assert.True(Hosting.Host.Commands.ContainsKey("(C:" + n), n);
			d.Run("(C:LAYLCK)\n" + d.HB + "\n");
			Assert.True(d.Layer(d.B).IsLocked);
			// LAYISO and LAYUNISO run through their LISP forms in one script; layer 0 ends
			// unlocked.
			d.Run("(C:LAYISO)\n" + d.HA + "\n\n(C:LAYUNISO)\n");
			Assert.False(d.Layer("0").IsLocked);
		}
	}

	/// <summary>Part 008, LAYDEL, LAYMRG, COPYTOLAYER, CHSPACE and SETBYLAYER.</summary>
	public class Part008DeleteCopyTests
	{
		[Fact]
		public void DashLaydel_ErasesTheLayersObjects_AlsoInBlocks_AndDeletesTheLayer()
		{
			var d = new Drawing008();
			// The line inside BLK is on A, while the reference to BLK is on B.
			var inBlock = d.Block("A", "B");
			// Picks LineA, ends the picks with the empty line, and confirms with Y.
			var o = d.Run("-LAYDEL\n" + d.HA + "\n\nY\n");
			// All objects on A, including the line inside BLK, are erased, and so is the layer
			// itself.
			Assert.True(d.Ent(d.LineA).IsErased && d.Ent(d.LineA2).IsErased && d.Ent(inBlock).IsErased && d.A.IsErased, o);
			Assert.False(d.Ent(d.LineB).IsErased);
		}

		[Fact]
		public void DashLaydel_TypedName_QuestionMarkListsTheLayers()
		{
			var d = new Drawing008();
			// N switches to typed names. "?" with "*" lists every layer, lowercase "b" still names
			// B, the empty line ends, and Y confirms.
			var o = d.Run("-LAYDEL\nN\n?\n*\nb\n\nY\n");
			Assert.Contains("0\nA\nB\n", o);
			Assert.True(d.B.IsErased && d.Ent(d.LineB).IsErased);
		}

		[Fact]
		public void Laydel_RefusesLockedCurrentZeroAndHiddenLayers_AndPartlyOpenDrawings()
		{
			var d = new Drawing008();
			var h = d.AddLayer("H");
			// Adds objects on layer 0 and on hidden layer H, so that every refusal case below can
			// be picked.
			var on0 = d.AddLine("0", 20).Handle; var onH = d.AddLine("H", 30).Handle;
			d.With(t => { ((LayerTableRecord)t.GetObject(d.B, OpenMode.ForWrite)).IsLocked = true; ((LayerTableRecord)t.GetObject(h, OpenMode.ForWrite)).IsHidden = true; return 0; });
			Application.SetSystemVariable("CLAYER", "A");
			// Each of the four picks is refused with its own message within the same run; *cancel*
			// ends it, and no layer is deleted.
			var o = d.Run("-LAYDEL\n" + d.HA + "\n" + d.HB + "\n" + on0 + "\n" + onH + "\n*cancel*\n");
			foreach (var m in new[] { "current layer cannot be deleted", "\"B\" is locked", "Layer 0 cannot be deleted", "hidden layer cannot be deleted" })
				Assert.Contains(m, o);
			Assert.False(d.A.IsErased || d.B.IsErased || h.IsErased);
			// FULLOPEN 0 makes -LAYMRG refuse to start at all.
			Application.SetSystemVariable("FULLOPEN", 0);
			Assert.Contains("partially opened", d.Run("-LAYMRG\n"));
		}

		[Fact]
		public void Laydel_NoAbortsEverything_UndoDropsTheLastPick()
		{
			var d = new Drawing008();
			// N at the final confirmation cancels the whole command, keeping both A and LineA.
			Assert.Contains("Operation cancelled", d.Run("-LAYDEL\n" + d.HA + "\n\nN\n"));
			Assert.False(d.A.IsErased || d.Ent(d.LineA).IsErased);
			// U drops the pick of B, so only A is deleted after Y.
			d.Run("-LAYDEL\n" + d.HA + "\n" + d.HB + "\nU\n\nY\n");
			Assert.True(d.A.IsErased);
			Assert.False(d.B.IsErased || d.Ent(d.LineB).IsErased);
		}

		[Fact]
		public void Laydel_UndoAfterAnEmptyTypedName_DropsTheLastRealPick()
		{
			var d = new Drawing008();
			// After A is picked, N switches to typing a name and the empty name adds nothing. U
			// then drops A, the last real pick, and B is picked and deleted.
			var o = d.Run("-LAYDEL\n" + d.HA + "\nN\n\nU\n" + d.HB + "\n\nY\n");
			Assert.True(d.B.IsErased, o);
			Assert.False(d.A.IsErased || d.Ent(d.LineA).IsErased, o);
		}

		[Fact]
		public void DashLaymrg_UndoneLayer_KeepsItsObjects()
		{
			var d = new Drawing008();
			var c = d.AddLayer("C"); var onC = d.AddLine("C", 20);
			// A and C are picked, and U drops C. After the empty line, LineB names the target B
			// and Y confirms, so only A is merged.
			var o = d.Run("-LAYMRG\n" + d.HA + "\n" + onC.Handle + "\nU\n\n" + d.HB + "\nY\n");
			Assert.Equal("B", d.Ent(d.LineA).Layer);
			Assert.Equal("C", d.Ent(onC).Layer);
			Assert.True(d.A.IsErased && !c.IsErased, o);
		}

		[Fact]
		public void Laydel_Dialog_DeletesTheLayersChosenInThePicker_WhichBarsLockedAndHiddenLayers()
		{
			var d = new Drawing008();
			var h = d.AddLayer("H"); var onH = d.AddLine("H", 30);
			d.With(t => { ((LayerTableRecord)t.GetObject(d.B, OpenMode.ForWrite)).IsLocked = true; ((LayerTableRecord)t.GetObject(h, OpenMode.ForWrite)).IsHidden = true; return 0; });
			// The picker leaves out locked B and hidden H, so selecting them prints "no item".
			// Only A is chosen before OK.
			var o = d.Run("LAYDEL\nN\nListBox_Layers=B\nListBox_Layers=H\nListBox_Layers=A\nButton_OK\n");
			Assert.Contains("[dialog] no item B", o);
			Assert.Contains("[dialog] no item H", o);
			Assert.True(d.A.IsErased && d.Ent(d.LineA).IsErased);
			Assert.False(d.B.IsErased || d.Ent(onH).IsErased);
		}

		[Fact]
		public void Laydel_Dialog_WithNoLayerToOffer_ShowsAMessageBox()
		{
			var d = new Drawing008();
			// With A and B locked, and 0 also being the current layer, the picker has nothing to
			// offer, so a message box is shown and answered with OK.
			d.With(t => { ((LayerTableRecord)t.GetObject(d.A, OpenMode.ForWrite)).IsLocked = true; ((LayerTableRecord)t.GetObject(d.B, OpenMode.ForWrite)).IsLocked = true; return 0; });
			var o = d.Run("LAYDEL\nN\nOK\n");
			Assert.Contains("[dialog Delete Layers]", o);
			Assert.DoesNotContain("ListBox_Layers", o);
			Assert.False(d.A.IsErased);
		}

		[Fact]
		public void DashLaymrg_MovesTheObjectsToTheTarget_AndDeletesTheLayer_ATargetAmongTheChosenIsRefused()
		{
			var d = new Drawing008();
			// LineA2 lies on A, a layer already chosen to merge, so it is refused as the target;
			// LineB then makes B the target.
			var o = d.Run("-LAYMRG\n" + d.HA + "\n\n" + d.HA2 + "\n" + d.HB + "\nY\n");
			Assert.Contains("\"A\" is among the layers to merge", o);
			Assert.Equal("B", d.Ent(d.LineA).Layer);
			Assert.Equal("B", d.Ent(d.LineA2).Layer);
			Assert.True(d.A.IsErased);
		}

		[Fact]
		public void Laymrg_Dialog_PickerOffersNoChosenLayerAsTarget()
		{
			var d = new Drawing008();
			// The target picker leaves out chosen layer A and accepts B.
			var o = d.Run("LAYMRG\n" + d.HA + "\n\nN\nListBox_Layers=A\nListBox_Layers=B\nButton_OK\n");
			Assert.Contains("[dialog] no item A", o);
			Assert.Equal("B", d.Ent(d.LineA).Layer);
			Assert.True(d.A.IsErased);
		}

		[Fact]
		public void DashCopyToLayer_CopiesOntoTheTypedLayer_MovedByTheDisplacement()
		{
			var d = new Drawing008();
			// The displacement from (1,1) to (4,5) is (3,4). LineA's start (0,0) becomes (3,4),
			// and LineA2's start (0,5) becomes (3,9).
			d.Run("-COPYTOLAYER\n" + d.HA + " " + d.HA2 + "\n\nb\n1,1\n4,5\n");
			var onB = d.InSpace<Line>().Where(l => l.Layer == "B").Select(l => l.StartPoint).ToList();
			Assert.Contains(new Point3d(3, 4, 0), onB);
			Assert.Contains(new Point3d(3, 9, 0), onB);
			// The originals stay on A, so this is a copy and not a move.
			Assert.Equal("A", d.Ent(d.LineA).Layer);
		}

		[Fact]
		public void DashCopyToLayer_EqualsPicksTheLayer_AnInvalidNameIsRefused_ANewNameIsCreatedAfterYes_GroupsAreCopied()
		{
			var d = new Drawing008();
			d.With(t =>
			{
				var groups = (DBDictionary)t.GetObject(d.Db.GroupDictionaryId, OpenMode.ForWrite);
				// Group g holds LineA and LineA2.
				var g = new Group("g", true);
				groups.SetAt("G", g); g.Append(d.LineA); g.Append(d.LineA2);
				return 0;
			});
			// Only LineA is selected. "=" then lets LineB's pick name layer B, so B ends with 2
			// lines: LineB and one copy.
			d.Run("-COPYTOLAYER\n" + d.HA + "\n\n=\n" + d.HB + "\n\n");
			Assert.Equal(2, d.InSpace<Line>().Count(l => l.Layer == "B"));
			// "a<b" is refused, NEWL is created after Y, and both lines are copied onto it.
			var o = d.Run("-COPYTOLAYER\n" + d.HA + " " + d.HA2 + "\n\na<b\nNEWL\nY\n\n");
			Assert.Contains("characters that are not allowed", o);
			var copies = d.InSpace<Line>().Where(l => l.Layer == "NEWL").ToList();
			Assert.Equal(2, copies.Count);
			var groups2 = d.With(t => ((DBDictionary)t.GetObject(d.Db.GroupDictionaryId, OpenMode.ForRead)).Cast<DBDictionaryEntry>().Select(e => (Group)t.GetObject(e.Value, OpenMode.ForRead)).ToList());
			// The two copies must share an anonymous group, mirroring group g.
			Assert.Contains(groups2, g => g.IsAnonymous && copies.All(g.Has));
		}

		[Fact]
		public void CopyToLayer_Dialog_TakesTheLayerFromThePicker()
		{
			var d = new Drawing008();
			// The third answer is empty, and the layer comes from the picker. B then holds LineB
			// plus the copy of LineA.
			d.Run("COPYTOLAYER\n" + d.HA + "\n\n\nListBox_Layers=B\nButton_OK\n\n");
			Assert.Equal(2, d.InSpace<Line>().Count(l => l.Layer == "B"));
		}

		[Fact]
		public void Chspace_MovesObjectsBetweenSpaces_ScaledByTheViewport()
		{
			var d = new Drawing008();
			var vps = d.Viewports(1, 0.5);
			var c = d.Add(new Circle(new Point3d(10, 10, 0), Vector3d.ZAxis, 10), "A");
			var dim = d.Add(new AlignedDimension(Point3d.Origin, new Point3d(20, 0, 0), new Point3d(0, 5, 0), "", ObjectId.Null), "A");
			// A non-empty REFEDITNAME makes CHSPACE refuse to run.
			Application.SetSystemVariable("REFEDITNAME", "X");
			Assert.Contains("reference is being edited", d.Run("CHSPACE\n"));
			Application.SetSystemVariable("REFEDITNAME", "");
			// With CVPORT set as scripted, the circle and dimension move into paper space through
			// the viewport of scale 0.5.
			d.Run("SETVAR\nCVPORT\n3\nCHSPACE\n" + c.Handle + " " + dim.Handle + "\n\n\n");
			var paper = d.With(t => ((BlockTable)t.GetObject(d.Db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.PaperSpace]);
			Assert.Equal(paper, d.Ent(c).OwnerId);
			// The radius is traced as 10 × 0.5 = 5.
			Assert.Equal(5, ((Circle)d.Ent(c)).Radius, 9);
			var ad = (AlignedDimension)d.Ent(dim);
			// The dimension's Dimscale takes the viewport's scale of 0.5, while its measured value
			// stays 20.
			Assert.Equal(0.5, ad.Dimscale, 9);
			Assert.Equal(20, ad.Measurement, 9);
			// Running CHSPACE from the layout moves the circle back, and the values are restored:
			// radius 10 and centre (10,10).
			d.Run("CHSPACE\n" + c.Handle + "\n\n\n");
			Assert.Equal(10, ((Circle)d.Ent(c)).Radius, 9);
			Assert.Equal(new Point3d(10, 10, 0), ((Circle)d.Ent(c)).Center);
		}

		[Fact]
		public void Setbylayer_PropertiesBecomeByLayer_AlsoInsideBlocks()
		{
			var d = new Drawing008();
			var inBlock = d.Block("A", "B");
			var bref = d.InSpace<BlockReference>()[0].ObjectId;
			// PlotStyleMode is turned off before the plot style name is set on LineA.
			d.Db.PlotStyleMode = false;
			d.With(t =>
			{
				var e = (Entity)t.GetObject(d.LineA, OpenMode.ForWrite);
				e.ColorIndex = 1; e.Linetype = "Continuous"; e.Material = "Global"; e.PlotStyleName = "Style1"; e.Transparency = new Autodesk.AutoCAD.Colors.Transparency((byte)100);
				((Entity)t.GetObject(inBlock, OpenMode.ForWrite)).LineWeight = LineWeight.LineWeight050;
				return 0;
			});
			// Selects LineA and the reference to BLK. Afterwards, the line inside BLK also has its
			// lineweight set to ByLayer.
			var o = d.Run("SETBYLAYER\n" + d.HA + " " + bref.Handle + "\n\n\nY\n");
			var a = d.Ent(d.LineA);
			Assert.True(a.Color.IsByLayer && a.LinetypeId == d.Db.ByLayerLinetype && a.Material == "ByLayer" && a.PlotStyleName == "ByLayer" && a.Transparency.IsByLayer, o);
			Assert.Equal(LineWeight.ByLayer, d.Ent(inBlock).LineWeight);
		}

		[Fact]
		public void Setbylayer_SettingsDialogChoicesAreStored_NothingFlaggedChangesNothing()
		{
			var d = new Drawing008();
			d.With(t => { ((Entity)t.GetObject(d.LineA, OpenMode.ForWrite)).ColorIndex = 1; return 0; });
			// S opens the settings, where colour is switched off and OK stores the choice. The
			// colour of LineA then stays 1.
			d.Run("SETBYLAYER\nS\nToggleCtrl_Color=false\nButton_OK\n" + d.HA + "\n\n\n\n");
			// The stored mode after clearing colour reads back as 254.
			Assert.Equal(254, Convert.ToInt32(Application.GetSystemVariable("SETBYLAYERMODE")));
			Assert.Equal(1, d.Ent(d.LineA).ColorIndex);
			// With SETBYLAYERMODE 0, no property is flagged and the command refuses to run.
			Application.SetSystemVariable("SETBYLAYERMODE", 0);
			Assert.Contains("No property is set to change", d.Run("SETBYLAYER\n" + d.HA + "\n\n"));
		}

		[Fact]
		public void LispDashForms_RunTheDialogForms_AsWired()
		{
			var d = new Drawing008();
			// The LISP form of -LAYDEL brings up the Delete Layers dialog, and choosing A deletes
			// it.
			var o = d.Run("(C:-LAYDEL)\nN\nListBox_Layers=A\nButton_OK\n");
			Assert.Contains("[dialog Delete Layers]", o);
			Assert.True(d.A.IsErased);
			// The LISP form of -COPYTOLAYER copies LineB onto B, leaving B with 2 lines.
			d.Run("(C:-COPYTOLAYER)\n" + d.HB + "\n\n" + d.HB + "\n\n");
			Assert.Equal(2, d.InSpace<Line>().Count(l => l.Layer == "B"));
		}
	}
}
