/*
 * The migration launcher's question box (written for the build; defined nowhere else): a message under a
 * heading, answered with OK or Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.ValraTro
{
    /// <summary>
    /// A fixed-size modal dialog. Its constructor is private, so callers go through Show, which
    /// disposes the box once it has closed.
    /// </summary>
    public class MigratorMessageBox : Form
    {
        private MigratorMessageBox(string message, string heading, string title)
        {
            Text = title;
            ClientSize = new Size(380, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // The heading's bold font is built from the form's own font, so it keeps that font's
            // family and size.
            Controls.Add(new Label { Text = heading, Font = new Font(Font, FontStyle.Bold), Location = new Point(12, 12), Size = new Size(356, 20) });
            Controls.Add(new Label { Text = message, Location = new Point(12, 36), Size = new Size(356, 48) });
            // Both buttons set DialogResult, so either one closes the modal box and its value
            // becomes ShowDialog's result. AcceptButton and CancelButton bind Enter and Esc to
            // them.
            var ok = new Button { Name = "ok", Text = LocalResources.GetString("OK"), DialogResult = DialogResult.OK, Location = new Point(196, 94) };
            var cancel = new Button { Name = "cancel", Text = LocalResources.GetString("CANCEL"), DialogResult = DialogResult.Cancel, Location = new Point(284, 94) };
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Returns OK or Cancel. Closing through the title bar also returns Cancel.
        /// </summary>
        public static DialogResult Show(string message, string heading, string title)
        {
            using (var box = new MigratorMessageBox(message, heading, title))
                return box.ShowDialog();
        }
    }
}
