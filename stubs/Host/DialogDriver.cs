// Stand-in for the person at the CAD program's dialogs: while a modal WinForms dialog (or message box) is open,
// each script line acts on it (under Xvfb; it needs a display):
//   NAME            clicks the control (button, check box, menu or tool strip item) of that Name or Text, when it
//                   is visible and enabled
//   NAME=VALUE      sets it: text boxes and editable combo boxes take the text; check and radio boxes true/false;
//                   list and combo boxes select the item with that text (or index #N) alone; numeric boxes the number
//   NAME+=ITEM      adds the item to a multi-select list's selection
//   GRID[R,C]=VALUE sets a DataGridView cell
//   *cancel*, or the end of the input, closes the dialog with Cancel.
// When a dialog first appears its title and the names of its controls are printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Hosting
{
	public static partial class DialogDriver
	{
		[ThreadStatic] static Timer timer;
		[ThreadStatic] static bool busy;
		static readonly HashSet<Form> announced = new HashSet<Form>();
		/// <summary>Forms left open by an earlier script (Mono may keep a closed dialog listed): never driven.</summary>
		static readonly HashSet<Form> stale = new HashSet<Form>();
		internal static void ForgetOpenForms() { foreach (Form f in Application.OpenForms) stale.Add(f); }
		/// <summary>Setters a part may add for its own controls: (control, index text or null, value) → handled.</summary>
		public static readonly List<Func<Control, string, string, bool>> Setters = new List<Func<Control, string, string, bool>>();

		/// <summary>Starts the driver on this thread when there is a display.</summary>
		public static void Ensure()
		{
			if (timer != null || Environment.GetEnvironmentVariable("DISPLAY") == null) return;
			timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) => Tick();
			timer.Start();
		}

		static void Tick()
		{
			if (busy) return;
			var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !f.IsDisposed && !stale.Contains(f));
			if (form == null) return;
			busy = true;
			bool posted = false;
			try
			{
				if (announced.Add(form))
				{
					// A message box (Mono's own form) draws its text itself.
					var text = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(form);
					Script.WriteLine("[dialog " + form.Text + "] " + ((text != null ? text + " " : "") + string.Join(" ", All(form).Where(c => !string.IsNullOrEmpty(c.Name)).Select(c => c.Name))).TrimEnd());
				}
				var line = Script.ReadLine();
				if (line == null || line.Trim().Equals("*cancel*", StringComparison.OrdinalIgnoreCase))
				{
					Script.WriteLine("[dialog] *Cancel*");
					form.DialogResult = DialogResult.Cancel;
					form.Close();
					return;
				}
				Script.WriteLine("[dialog] " + line);
				// Applied once this tick has returned, so that a dialog the line opens gets ticks (Mono's timer never
				// ticks inside its own handler); no line is read until then.
				form.BeginInvoke((Action)(() => { busy = false; try { Apply(form, line.Trim()); } catch (Exception e) { Script.WriteLine("[dialog] " + e.Message); } }));
				posted = true;
			}
			finally { if (!posted) busy = false; }
		}

		static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

		static IEnumerable<ToolStripItem> Items(Control c) => All(c).OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>())
			.Concat(c is Form f && f.ContextMenuStrip != null ? f.ContextMenuStrip.Items.Cast<ToolStripItem>() : Enumerable.Empty<ToolStripItem>());

		static string Plain(string s) => (s ?? "").Replace("&", "").Trim();

		static bool Named(Control c, string name) => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Plain(c.Text), name, StringComparison.OrdinalIgnoreCase);

		public static void Apply(Form form, string line)
		{
			var m = Regex.Match(line, @"^([^=\[]+)(?:\[([^\]]*)\])?(?:=(.*))?$");
			string name = m.Groups[1].Value.Trim().TrimEnd('+'), index = m.Groups[2].Success ? m.Groups[2].Value : null, value = m.Groups[3].Success ? m.Groups[3].Value : null;
			bool add = m.Groups[1].Value.Trim().EndsWith("+");
			// A hidden or disabled control or item is one a person cannot reach.
			var control = All(form).FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase) && c.Visible && c.Enabled)
				?? All(form).FirstOrDefault(c => Named(c, name) && c.Visible && c.Enabled);
			if (control == null)
			{
				var item = Items(form).FirstOrDefault(i => (string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Plain(i.Text), name, StringComparison.OrdinalIgnoreCase)) && i.Available && i.Enabled);
				if (item == null) throw new ArgumentException("no control " + name);
				item.PerformClick();
				return;
			}
			if (value == null && index == null) { Click(control); return; }
			foreach (var s in Setters) if (s(control, index, value)) return;
			switch (control)
			{
				case DataGridView g when index != null:
					{
						var rc = index.Split(',').Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
						g.CurrentCell = g[rc[1], rc[0]];
						g.BeginEdit(true);
						if (g.EditingControl != null) g.EditingControl.Text = value; else g.CurrentCell.Value = value;
						g.EndEdit();
						break;
					}
				case CheckBox cb: cb.Checked = bool.Parse(value); break;
				case RadioButton rb: rb.Checked = bool.Parse(value); break;
				case NumericUpDown n: n.Value = decimal.Parse(value, CultureInfo.InvariantCulture); break;
				case ListView lv:
					{
						if (!add) lv.SelectedItems.Clear();
						foreach (ListViewItem i in lv.Items) if (string.Equals(i.Text, value, StringComparison.OrdinalIgnoreCase)) { i.Selected = true; i.Focused = true; }
						break;
					}
				case ListControl lc when !(control is ComboBox cbx && cbx.DropDownStyle != ComboBoxStyle.DropDownList):
					{
						int at = value.StartsWith("#") ? int.Parse(value.Substring(1), CultureInfo.InvariantCulture) : -1;
						if (at < 0)
						{
							System.Collections.IList items = lc is ComboBox c1 ? (System.Collections.IList)c1.Items : ((ListBox)lc).Items;
							for (int i = 0; i < items.Count; i++) if (string.Equals(lc.GetItemText(items[i]), value, StringComparison.OrdinalIgnoreCase)) { at = i; break; }
						}
						if (at < 0) throw new ArgumentException("no item " + value);
						if (lc is ListBox lb && !add) lb.ClearSelected();
						lc.SelectedIndex = at;
						break;
					}
				default: control.Text = value; break;
			}
		}

		static void Click(Control c)
		{
			switch (c)
			{
				case Button b: b.PerformClick(); break;
				case CheckBox cb: cb.Checked = !cb.Checked; break;
				case RadioButton rb: rb.PerformClick(); break;
				default: typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty }); break;
			}
		}
	}
}
