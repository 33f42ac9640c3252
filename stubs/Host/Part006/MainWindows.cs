// Stand-in for the person at the settings program's (part 006) migration window: that window is the
// program's main window, not a modal dialog, so the host's dialog driver leaves it alone. DriveWindows lets the
// script act on such windows too: while no modal dialog is open, each line acts on the last visible window the
// filter accepts (same line syntax as for dialogs); the end of the input closes it.
using System;
using System.Linq;
using System.Windows.Forms;

namespace Hosting
{
	public static partial class DialogDriver
	{
		[ThreadStatic] static Timer windowTimer;
		static Func<Form, bool> windowFilter;

		public static void DriveWindows(Func<Form, bool> which)
		{
			windowFilter = which;
			if (windowTimer != null || Environment.GetEnvironmentVariable("DISPLAY") == null) return;
			windowTimer = new Timer { Interval = 50 };
			windowTimer.Tick += (s, e) => TickWindow();
			windowTimer.Start();
		}

		static void TickWindow()
		{
			var forms = Application.OpenForms.Cast<Form>().ToList();
			if (busy || forms.Any(f => f.Modal && f.Visible)) return;
			var form = forms.LastOrDefault(f => f.Visible && windowFilter(f));
			if (form == null) return;
			busy = true;
			try
			{
				if (announced.Add(form))
					Script.WriteLine("[window " + form.Text + "] " + string.Join(" ", All(form).Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => c.Name)));
				var line = Script.ReadLine();
				if (line == null || line.Trim().Equals("*cancel*", StringComparison.OrdinalIgnoreCase))
				{
					Script.WriteLine("[window] *Close*");
					form.Close();
					return;
				}
				Script.WriteLine("[window] " + line);
				// Applied after this tick, as the dialog driver does, so that a dialog the line opens gets ticks.
				form.BeginInvoke((Action)(() => { try { Apply(form, line.Trim()); } catch (Exception e) { Script.WriteLine("[window] " + e.Message); } }));
			}
			finally { busy = false; }
		}
	}
}
