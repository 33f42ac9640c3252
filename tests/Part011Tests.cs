// Part 011: the workflow entry of the application menu, opened and chosen through the host's APPMENU command,
// with workflows read from a folder of the workflow library stand-in.
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using Hosting;
using WorkflowMgd;
using Xunit;

namespace Tests
{
	/// <summary>A plain (not transparent) command that looks at the workflow entries while it runs.</summary>
	public static class Part011BusyCommand
	{
		/// <summary>
		/// The entries are checked while this command runs, since the document is then busy with
		/// it; each item is printed as text=CanExecute.
		/// </summary>
		[CommandMethod("T011BUSY")]
		public static void ShowEnabledEntries()
		{
			var entry = ComponentManager.ApplicationMenu.Items.First(i => i.Id == "AcSuitesWorkflows");
			ComponentManager.ApplicationMenu.OpenSubMenu(entry);
			foreach (var item in entry.Items) Script.WriteLine(item.Text + "=" + item.CommandHandler.CanExecute(item));
		}
	}

	public class Part011Tests
	{
		/// <summary>Two workflows in a fresh folder: "Units" sets LUPREC and AUPREC, "Angles" sets ANGDIR.</summary>
		static void Start()
		{
			// Each file's first line is the workflow name, and the other lines are commands. The
			// folder is set in WORKFLOW_FOLDER before the host starts.
			var dir = HostFixture.TempDir();
			File.WriteAllLines(Path.Combine(dir, "1.workflow"), new[] { "Units", "SETVAR LUPREC 2", "SETVAR AUPREC 3" });
			File.WriteAllLines(Path.Combine(dir, "2.workflow"), new[] { "Angles", "SETVAR ANGDIR 1" });
			Environment.SetEnvironmentVariable("WORKFLOW_FOLDER", dir);
			HostFixture.Start(null, typeof(WorkflowMenuServices).Assembly, typeof(Part011BusyCommand).Assembly);
		}

		static ApplicationMenuItem Item(string text)
		{
			var entry = ComponentManager.ApplicationMenu.Items.Single(i => i.Id == "AcSuitesWorkflows");
			// The submenu items are filled by WorkflowMenuOpening before an item is looked up by
			// its text.
			WorkflowMenuServices.WorkflowMenuOpening(entry);
			return entry.Items.Single(i => i.Text == text);
		}

		[Fact]
		public void SubmenuListsTheWorkflowsAndTheBrowser()
		{
			Start();
			// Choosing Workflows lists the items numbered in order with the browser last, and the
			// empty line closes the menu.
			var output = Host.Execute("APPMENU\nWorkflows\n\n");
			Assert.Contains("1 Units", output);
			Assert.Contains("2 Angles", output);
			Assert.Contains("3 Workflow Browser...", output);
			Assert.DoesNotContain("disabled", output);
		}

		[Fact]
		public void ChoosingAWorkflowRunsItsCommands()
		{
			Start();
			// Only Units runs, so ANGDIR keeps 0.
			var output = Host.Execute("APPMENU Workflows Units\n");
			Assert.Contains("Command: SETVAR LUPREC 2", output);
			Assert.Equal((short)2, Application.GetSystemVariable("LUPREC"));
			Assert.Equal((short)3, Application.GetSystemVariable("AUPREC"));
			Assert.Equal((short)0, Application.GetSystemVariable("ANGDIR"));
		}

		[Fact]
		public void BrowserEntryOpensTheBrowserWhichRunsTheChosenWorkflow()
		{
			Start();
			// Item 3 opens the browser, and its answers pick Angles and run it.
			var output = Host.Execute("APPMENU Workflows 3\nworkflows=Angles\nrun\n");
			Assert.Contains("[dialog Workflows]", output);
			Assert.Equal((short)1, Application.GetSystemVariable("ANGDIR"));
		}

		[Fact]
		public void BusyDocumentDisablesTheWorkflowEntriesButNotTheBrowser()
		{
			Start();
			var output = Host.Execute("T011BUSY\n");
			Assert.Contains("Units=False", output);
			Assert.Contains("Angles=False", output);
			Assert.Contains("Workflow Browser...=True", output);
			// Once T011BUSY has ended, the handler reports the Units entry enabled again.
			Assert.True(new WorkflowCommandHandler().CanExecute(Item("Units")));
		}

		[Fact]
		public void NullItemsAndItemsWithoutWorkflowDoNothing()
		{
			Start();
			var handler = new WorkflowCommandHandler();
			// Null yields false from both calls.
			Assert.False(handler.CanExecute(null));
			Assert.False(WorkflowMenuServices.ExecuteWorkflowMenuItem(null));
			var bare = new ApplicationMenuItem { Id = "bare", Text = "bare" };
			Assert.False(handler.CanExecute(bare));
			// An item with no workflow cannot execute, yet ExecuteWorkflowMenuItem still returns
			// true for it.
			Assert.True(WorkflowMenuServices.ExecuteWorkflowMenuItem(bare));
			// A non-item argument throws InvalidCastException instead of returning false.
			Assert.Throws<InvalidCastException>(() => handler.CanExecute("Units"));
		}
	}
}
