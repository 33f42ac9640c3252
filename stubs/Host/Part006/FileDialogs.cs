// Stand-in for the person at the settings program's (part 006) file dialogs: the framework's open and save
// dialogs name no controls, so a script line "File name:=PATH" types PATH into the file-name box beside that
// label (then "Save" or "Open" clicks the button).
using System;
using System.Linq;
using System.Windows.Forms;

namespace Hosting
{
	public static partial class DialogDriver
	{
		/// <summary>Adds the file-name setter (once).</summary>
		public static void AddFileNameSetter()
		{
			if (!Setters.Contains(FileNameSetter)) Setters.Add(FileNameSetter);
		}

		static readonly Func<Control, string, string, bool> FileNameSetter = (control, index, value) =>
		{
			if (!(control is Label) || value == null || control.Parent == null
				|| !string.Equals(Plain(control.Text).TrimEnd(':'), "File name", StringComparison.OrdinalIgnoreCase))
				return false;
			var box = control.Parent.Controls.OfType<ComboBox>().OrderBy(c => Math.Abs(c.Top - control.Top)).FirstOrDefault();
			if (box == null) return false;
			box.Text = value;
			return true;
		};
	}
}
