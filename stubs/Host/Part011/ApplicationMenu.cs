// Stand-in for the maker's application menu (the menu of the CAD program's application button) and for the native
// functions part 011 calls through its global-function class Module1 (the current document and its state).
// Console: host command APPMENU lists the menu's entries and reads one (number, Id or text); opening an entry raises
// SubMenuOpening with the entry as sender, then its sub-items are listed (disabled ones marked) and the chosen one
// (number, Id or text) is run through its command handler. An empty answer closes the menu. Example:
//   APPMENU Workflows 1
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Hosting;

namespace Autodesk.Windows
{
	public static partial class ComponentManager
	{
		public static ApplicationMenu ApplicationMenu { get; } = new ApplicationMenu();
	}

	public partial class ApplicationMenu
	{
		public List<ApplicationMenuItem> Items { get; } = new List<ApplicationMenuItem>();
		/// <summary>Raised before an entry's submenu is shown; the sender is the entry.</summary>
		public event EventHandler SubMenuOpening;
		public void OpenSubMenu(ApplicationMenuItem item) => SubMenuOpening?.Invoke(item, EventArgs.Empty);
	}

	public partial class ApplicationMenuItem
	{
		public string Id { get; set; }
		public string Text { get; set; }
		public List<ApplicationMenuItem> Items { get; } = new List<ApplicationMenuItem>();
		public object CommandParameter { get; set; }
		/// <summary>Runs the entry; the menu passes the entry itself to CanExecute and Execute.</summary>
		public ICommand CommandHandler { get; set; }
		public bool IsEnabled => CommandHandler == null || CommandHandler.CanExecute(this);
		public override string ToString() => Text ?? Id;
	}

	public static class ApplicationMenuCommands
	{
		static ApplicationMenuItem Choose(List<ApplicationMenuItem> items, string prompt)
		{
			for (int i = 0; i < items.Count; i++)
				Script.WriteLine("  " + (i + 1) + " " + items[i] + (items[i].IsEnabled ? "" : " (disabled)"));
			var answer = Script.Ask(prompt);
			if (string.IsNullOrEmpty(answer)) return null;
			var item = int.TryParse(answer, out var n) && n >= 1 && n <= items.Count ? items[n - 1]
				: items.FirstOrDefault(x => string.Equals(x.Id, answer, StringComparison.OrdinalIgnoreCase) || string.Equals(x.Text, answer, StringComparison.OrdinalIgnoreCase));
			if (item == null) Script.WriteLine("No menu entry \"" + answer + "\".");
			return item;
		}

		/// <summary>The application menu on the command line (a transparent command: it does not make the document busy).</summary>
		[CommandMethod("HOST", "APPMENU", CommandFlags.Transparent)]
		public static void ShowApplicationMenu()
		{
			var menu = ComponentManager.ApplicationMenu;
			var entry = Choose(menu.Items, "Application menu entry: ");
			if (entry == null) return;
			menu.OpenSubMenu(entry);
			if (entry.Items.Count == 0) { entry.CommandHandler?.Execute(entry); return; }
			var item = Choose(entry.Items, entry + ": ");
			if (item == null) return;
			if (!item.IsEnabled) { Script.WriteLine("\"" + item + "\" is disabled."); return; }
			item.CommandHandler?.Execute(item);
		}
	}
}

public static partial class Module1
{
	/// <summary>Set once part 011 has hooked the application menu's SubMenuOpening.</summary>
	public static bool mbAppMenuEventHandlerAdded;

	public static Document GetCurrentDocument() => Application.DocumentManager.MdiActiveDocument;

	/// <summary>The document's state: bit 1 while a command runs in it. With ignoreTransparent, a transparent command
	/// (such as the application menu itself) does not count.</summary>
	public static int GetDocumentState(Document doc, bool ignoreTransparent)
	{
		if (doc == null || string.IsNullOrEmpty(doc.CommandInProgress)) return 0;
		if (ignoreTransparent && Host.InProgressHas(doc, CommandFlags.Transparent))
			return 0;
		return 1;
	}

	public static bool IsBusy(int state) => (state & 1) != 0;
}
