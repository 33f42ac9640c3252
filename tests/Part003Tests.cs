// Part 003: the action recorder's UI model following the recorder stand-in (ACTRECORD, ACTSTOP, ACTPLAY,
// ACTRENAME, ACTCLEAR), the documents and the unit variables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.MacroRecorderUi;
using Hosting;
using Xunit;

namespace Tests
{
	public class Part003Tests : IDisposable
	{
		readonly UiServices ui;
		/// <summary>
		/// Every StateChanged event raised while this test instance is subscribed is appended here
		/// in arrival order; the tests mostly read the last entry to see which state the model
		/// switched to most recently.
		/// </summary>
		readonly List<UiStateChangeEventArgs> states = new List<UiStateChangeEventArgs>();

		public Part003Tests()
		{
			// The host starts without a drawing file and loads the recorder UI assembly, which
			// must happen before UiServices.Instance() below so that there is a model to subscribe
			// to.
			HostFixture.Start(null, typeof(MacroRecorderUiApp).Assembly);
			ui = UiServices.Instance();
			ui.StateChanged += OnState;
		}

		/// <summary>
		/// The NoRecorder test asserts that Instance() afterwards returns this same object, so the
		/// handler is removed here to keep it from appending to this instance's list after the test
		/// ends.
		/// </summary>
		public void Dispose() => ui.StateChanged -= OnState;
		void OnState(object sender, UiStateChangeEventArgs e) => states.Add(e);

		static UiMacroNode Tree(UIDisplayState s) => s.UiMacroNode;
		/// <summary>
		/// Returns the labels of the top-level children of a state's macro tree; a macro recorded
		/// with only GETVAR LUNITS gives { "GETVAR LUNITS" }.
		/// </summary>
		static string[] Labels(UIDisplayState s) => s.UiMacroNode.Children.Select(c => c.Label).ToArray();
		/// <summary>
		/// Reads the private m_idleDisplayStates field by reflection, a dictionary from macro name
		/// to its idle display state; if the field is renamed, GetField yields null and every
		/// caller fails.
		/// </summary>
		Dictionary<string, UIDisplayState> IdleStates()
			=> (Dictionary<string, UIDisplayState>)typeof(UiServices).GetField("m_idleDisplayStates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ui);

		[Fact]
		public void Recording_CreatesCurrentStateThenStoresItAsIdleStateUnderTheName()
		{
			// Starting a recording raises a Reset change whose new state is the document's record
			// state, and the ribbon animation switches to Recording.
			Host.Execute("ACTRECORD\nGETVAR LUNITS\n");
			var docData = ui.GetDocData();
			Assert.Equal(RecordingMode.Recording, docData.Mode);
			var rec = docData.RecordDisplayState;
			Assert.NotSame(UIDisplayState.NullState, rec);
			Assert.Same(rec, states.Last().NewState);
			Assert.Equal(StateChangeEvent.Reset, states.Last().Id);
			Assert.Equal(RecordingMode.Recording, AcMrUiUtil.AnimationMode);

			// ACTSTOP prompts for the macro name; the record state object itself, not a new one,
			// is then filed as the idle state under that name and becomes current, while the
			// document's record slot returns to NullState.
			var output = Host.Execute("ACTSTOP\nrec1\n");
			Assert.Contains("[action recorder: idle] rec1", output);
			Assert.Same(rec, IdleStates()["rec1"]);
			Assert.Same(rec, ui.CurrentIdleDisplayState);
			Assert.Same(UIDisplayState.NullState, docData.RecordDisplayState);
			Assert.Equal(new[] { "GETVAR LUNITS" }, Labels(rec));
		}

		[Fact]
		public void Playback_SetsCursorAndPlayState_EndRestoresTheMacrosIdleState()
		{
			// A second, empty macro other1 is saved after play1 so that other1's state is current;
			// after playing play1 the current idle state can only be play1's if playback restored
			// it.
			Host.Execute("ACTRECORD\nSETVAR ANGBASE 0.25\nACTSTOP\nplay1\nACTRECORD\nACTSTOP\nother1\n");
			var idle = IdleStates()["play1"];
			// Expanding the idle tree lets the test check that the playback state takes over the
			// expansion of the macro's idle tree.
			Tree(idle).Expanded = true;
			bool cursor = false; UIDisplayState played = null;
			// Only the first change seen while the document is in Playback mode is captured,
			// together with whether the playback cursor was showing at that moment.
			UiStateChangeEventHandler during = (s, e) => { if (played == null && ui.GetDocData().Mode == RecordingMode.Playback) { cursor = Commands.PlaybackCursorShown; played = e.NewState; } };
			ui.StateChanged += during;
			try { Host.Execute("ACTPLAY play1\n"); }
			finally { ui.StateChanged -= during; }

			Assert.True(cursor);
			Assert.NotNull(played);
			Assert.NotSame(idle, played);
			Assert.True(Tree(played).Expanded);
			// The stored value 0.25 is shown with four decimals here; the unit-variable test shows
			// how the label format follows LUPREC and LUNITS.
			Assert.Equal(new[] { "SETVAR ANGBASE 0.2500" }, Labels(played));
			Assert.False(Commands.PlaybackCursorShown);
			Assert.Same(idle, states.Last().NewState);
			Assert.Same(idle, ui.CurrentIdleDisplayState);
			Assert.Same(UIDisplayState.NullState, ui.GetDocData().PlayDisplayState);
		}

		[Fact]
		public void DocumentSwitchAndClose_DocumentsStateBecomesCurrent_ClosingDropsItsData()
		{
			var doc1 = Application.DocumentManager.MdiActiveDocument;
			Host.Execute("ACTRECORD\n");
			var rec = ui.GetDocData().RecordDisplayState;
			// Adding a document makes it active; it is not recording, so its current display state
			// is simply the current idle state.
			var doc2 = Application.DocumentManager.Add(null);
			Assert.Same(ui.CurrentIdleDisplayState, ui.GetCurrentDisplayState());
			var data2 = ui.GetDocData(doc2);

			// CLOSE closes the active doc2, so doc1 becomes active again and its record state is
			// raised as the new state; doc2's data is discarded, so asking for it again yields a
			// different object.
			Host.Execute("CLOSE\n");
			Assert.Same(doc1, Application.DocumentManager.MdiActiveDocument);
			Assert.Same(rec, states.Last().NewState);
			Assert.NotSame(data2, ui.GetDocData(doc2));
			// Ends the recording started in doc1 so that it is saved under a name.
			Host.Execute("ACTSTOP\nswitch1\n");
		}

		[Fact]
		public void UnitVariables_ChangeUpdatesCacheAndCurrentState()
		{
			Host.Execute("ACTRECORD\nSETVAR ANGBASE 1.5\nACTSTOP\nunits1\n");
			var state = IdleStates()["units1"];
			Assert.Equal(new[] { "SETVAR ANGBASE 1.5000" }, Labels(state));

			// Changing LUPREC updates the cached unit variables and relabels an already stored
			// state: 1.5000 becomes 1.50 at precision 2, and LUNITS 1 then gives 1.50E+000.
			Host.Execute("SETVAR LUPREC 2\n");
			Assert.Equal("2", ui.GetDocData().UnitVars.LuPrec);
			Assert.Equal(new[] { "SETVAR ANGBASE 1.50" }, Labels(state));
			Host.Execute("SETVAR LUNITS 1\n");
			Assert.Equal(new[] { "SETVAR ANGBASE 1.50E+000" }, Labels(state));
		}

		[Fact]
		public void UnitVariables_EachListedVariableIsCached()
		{
			var vars = ui.GetDocData().UnitVars;
			// The seven variables are set in the same order as the properties compared below; each
			// cached value is the text form of what was set.
			Host.Execute("SETVAR ANGBASE 0.5\nSETVAR AUNITS 1\nSETVAR AUPREC 3\nSETVAR ANGDIR 1\nSETVAR UNITMODE 1\nSETVAR LUNITS 4\nSETVAR LUPREC 5\n");
			Assert.Equal(new[] { "0.5", "1", "3", "1", "1", "4", "5" },
				new[] { vars.AngBase, vars.AUnits, vars.AuPrec, vars.AngDir, vars.UnitMode, vars.LUnits, vars.LuPrec });
		}

		[Fact]
		public void MacroListEvents_AddRenameClearAndMru_UpdateIdleStatesAndAreRaisedAgain()
		{
			var names = new List<MacroProxyModifiedEventArgs.EventId>();
			int mru = 0;
			MacroNameCollectionEventHandler onName = (s, e) => names.Add(e.Id);
			MacroMRUListEventHandler onMru = (s, e) => mru++;
			ui.MacroNameCollectionChanged += onName;
			ui.MacroMRUListChanged += onMru;
			try
			{
				// Saving a second macro under the existing name list1 replaces its idle state and
				// raises Element_Added again, which is why two adds are expected before the rename
				// and the clear.
				Host.Execute("ACTRECORD\nACTSTOP\nlist1\n");
				var first = IdleStates()["list1"];
				Host.Execute("ACTRECORD\nGETVAR LUNITS\nACTSTOP\nlist1\n");
				var second = IdleStates()["list1"];
				Assert.NotSame(first, second);
				Assert.Same(second, ui.CurrentIdleDisplayState);

				Host.Execute("ACTRENAME list1 list2\n");
				Assert.False(IdleStates().ContainsKey("list1"));
				Assert.Same(second, IdleStates()["list2"]);

				Host.Execute("ACTCLEAR\n");
				Assert.Empty(IdleStates());
				Assert.Equal(new[] { MacroProxyModifiedEventArgs.EventId.Element_Added, MacroProxyModifiedEventArgs.EventId.Element_Added,
					MacroProxyModifiedEventArgs.EventId.Element_Renamed, MacroProxyModifiedEventArgs.EventId.CollectionCleared }, names.ToArray());
				// Four MRU notifications come from the two saves, the rename and the clear.
				Assert.Equal(4, mru);
			}
			finally
			{
				ui.MacroNameCollectionChanged -= onName;
				ui.MacroMRUListChanged -= onMru;
			}
		}

		[Fact]
		public void NoRecorder_PartStartsWithoutModelAndRecorderCommandsRefuse()
		{
			// Terminating the recorder engine leaves no UI model, so a newly initialized UI app
			// must refuse ACTRECORD; the finally block reinitializes the engine, after which
			// Instance() must return the original model.
			var engine = new RecorderEngine();
			engine.Terminate();
			try
			{
				Assert.Null(UiServices.Instance());
				new MacroRecorderUiApp().Initialize();
				Assert.Contains("The action recorder is not available.", Host.Execute("ACTRECORD\n"));
			}
			finally { engine.Initialize(); }
			Assert.Same(ui, UiServices.Instance());
		}

		[Fact]
		public void NoDocument_SystemVariablesAndRibbonTabsAreIgnored()
		{
			// Closing the only drawing leaves no active document, so there is no document data;
			// SETVAR and the ribbon tab switches must pass without an error, and ACTRECORD reports
			// that no drawing is open.
			Application.DocumentManager.MdiActiveDocument.CloseAndDiscard();
			var output = Host.Execute("SETVAR LUPREC 1\nRIBBONTAB MANAGE\nRIBBONTAB HOME\nACTRECORD\n");
			Assert.Null(ui.GetDocData());
			Assert.DoesNotContain("error", output);
			Assert.Contains("No drawing is open.", output);
		}

		[Fact]
		public void NonMacroNodes_AreRejected()
		{
			var before = states.Count;
			var command = new CommandNode(null, "LINE");
			// The node-modified handler is called directly with a plain command node rather than a
			// macro; it must neither set a playback state nor show the cursor.
			ui.recServices_NodeModified(command, new NodeModifiedEventArgs(NodeModifiedEventArgs.EventId.NodePlayed, command));
			Assert.Same(UIDisplayState.NullState, ui.GetDocData().PlayDisplayState);
			Assert.False(Commands.PlaybackCursorShown);
			var outWriter = new System.IO.StringWriter();
			// Script.Out is swapped for a StringWriter to capture the "[verify] failed" line that
			// SetDisplayState prints for a non-macro node, and restored in finally.
			var old = Script.Out; Script.Out = outWriter;
			try { ui.SetDisplayState((INode)command); }
			finally { Script.Out = old; }
			Assert.Contains("[verify] failed", outWriter.ToString());
			// No state change may have been raised by either rejected call.
			Assert.Equal(before, states.Count);
		}

		[Fact]
		public void RecorderTab_ActivationShowsAndUnlocksPanel_DeactivationStopsAnimation()
		{
			var panel = AcMrUiUtil.GetActionRecorderPanel();
			Host.Execute("RIBBONTAB HOME\n");
			// The panel is disabled while HOME is shown so that its re-enabling on activating
			// MANAGE can be observed.
			panel.IsEnabled = false;
			Host.Execute("ACTRECORD\nRIBBONTAB MANAGE\n");
			Assert.True(panel.IsEnabled);
			Assert.Equal(RecordingMode.Recording, AcMrUiUtil.AnimationMode);
			// Leaving the recorder tab sets the animation to Idle even though recording continues;
			// ACTSTOP below ends it.
			Host.Execute("RIBBONTAB HOME\n");
			Assert.Equal(RecordingMode.Idle, AcMrUiUtil.AnimationMode);
			Host.Execute("ACTSTOP\ntab1\n");
		}
	}
}
