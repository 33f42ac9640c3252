// Stand-in for the CAD program's internal helpers (modes, debug checks, the ids of its task dialogs, help)
// and for the maker's task dialog, which prints its id and texts and reads the chosen button id from the script.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Hosting;

namespace Autodesk.AutoCAD.Internal
{
	public static partial class Utils
	{
		internal static bool RecoverAll, RecoverRequested;
		public static void SetRecoverAllMode(bool on) => RecoverAll = on;
		public static void SetRecoverRequestedMode(bool on) => RecoverRequested = on;
	}

	public static partial class DebugUtil
	{
		public static void Assert(bool condition) { if (!condition) Script.WriteLine("[assert] failed"); }
		public static void Assert(bool condition, string message) { if (!condition) Script.WriteLine("[assert] " + message); }
	}

	/// <summary>The host's task dialogs: each id names one dialog of the host's own dialog file.</summary>
	public static partial class AcadTaskDialogs
	{
		public static Uri Source() => new Uri("file:///host/Taskdialogs.xaml");
		public const string RecoverAllWarning = "RecoverAllWarning";
	}
}

namespace Autodesk.AutoCAD.Internal.Forms
{
	/// <summary>Help: records and prints the topic it is asked to show.</summary>
	public partial class HelpProvider
	{
		public static string LastTopic;
		public string HelpTopic { get; set; }
		public string HelpNamespace { get; set; }
		public void InvokeHelp() { LastTopic = HelpTopic; Script.WriteLine("[help] " + HelpTopic); }
	}
}

namespace Autodesk.Windows
{
	public enum TaskDialogNotification
	{
		Created = 0, Navigated = 1, ButtonClicked = 2, HyperlinkClicked = 3, Timer = 4, Destroyed = 5, RadioButtonClicked = 6,
		DialogConstructed = 7, VerificationClicked = 8, Help = 9, ExpandoButtonClicked = 10,
	}

	public partial class TaskDialogCallbackArgs
	{
		public TaskDialogNotification Notification { get; set; }
		public int ButtonId { get; set; }
		public bool VerificationFlagChecked { get; set; }
		public string Hyperlink { get; set; }
	}

	public delegate bool TaskDialogCallback(ActiveTaskDialog taskDialog, TaskDialogCallbackArgs args, object callbackData);

	/// <summary>The dialog while it is shown: remembers which buttons are enabled.</summary>
	public partial class ActiveTaskDialog
	{
		internal readonly Dictionary<int, bool> enabled = new Dictionary<int, bool>();
		public void EnableButton(int buttonId, bool enable) => enabled[buttonId] = enable;
		public void ClickButton(int buttonId) { }
		public void ClickVerification(bool check, bool setFocus) { }
	}

	public partial class TaskDialogButton
	{
		public TaskDialogButton() { }
		public TaskDialogButton(int id, string text) { Id = id; Text = text; }
		public int Id { get; set; }
		public string Text { get; set; }
	}

	public partial class TaskDialog
	{
		public string Id { get; set; }
		public Dictionary<string, string> Arguments { get; set; }
		public string WindowTitle { get; set; }
		public string MainInstruction { get; set; }
		public string ContentText { get; set; }
		public string FooterText { get; set; }
		public string ExpandedText { get; set; }
		public string VerificationText { get; set; }
		public List<TaskDialogButton> Buttons { get; } = new List<TaskDialogButton>();
		public TaskDialogCallback Callback { get; set; }
		public object CallbackData { get; set; }

		/// <summary>A dialog of the host's dialog file, by its id, with its argument values.</summary>
		public static TaskDialog CreateFromFile(Uri source, string key, Dictionary<string, string> args)
			=> new TaskDialog { Id = key, Arguments = args };

		public int Show() => Show(IntPtr.Zero);
		public int Show(IWin32Window owner) => Show(IntPtr.Zero);
		/// <summary>Prints the id and texts, then reads the chosen button id; Enter or the end of the script gives 2 (cancel).</summary>
		public int Show(IntPtr owner)
		{
			var texts = new[] { WindowTitle, MainInstruction, ContentText, ExpandedText, FooterText }.Where(t => !string.IsNullOrEmpty(t));
			var args = Arguments == null ? "" : " " + string.Join(" ", Arguments.Select(a => a.Key + "=" + a.Value));
			var buttons = Buttons.Count == 0 ? "" : " buttons: " + string.Join(", ", Buttons.Select(b => b.Id + " " + b.Text));
			Callback?.Invoke(new ActiveTaskDialog(), new TaskDialogCallbackArgs { Notification = TaskDialogNotification.Created }, CallbackData);
			var answer = Script.Ask("[task dialog " + (Id ?? "") + "]" + args + (texts.Any() ? " " + string.Join(" | ", texts) : "") + buttons + "\nButton id: ");
			if (answer != null && int.TryParse(answer.Trim(), out var id))
			{
				Callback?.Invoke(new ActiveTaskDialog(), new TaskDialogCallbackArgs { Notification = TaskDialogNotification.ButtonClicked, ButtonId = id }, CallbackData);
				return id;
			}
			return 2;
		}
	}
}
