/*
 * The import launcher's closing dialog (written for the build; defined nowhere else): it shows where
 * the log is, or that the import failed, and offers to show the log.
 */
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.ValraTro;

namespace Autodesk.AutoCAD.ImportExportSettings
{
    public class ImportDialog : Form
    {
        private Label message;

        /// <summary>True when the user chose to view the log.</summary>
        public bool displayLog;

        public string labelLogText
        {
            set { message.Text = value; }
        }

        public string successMsg
        {
            set { message.Text = value; }
        }

        public ImportDialog()
        {
            Text = LocalResources.GetString("IMPORT_TITLE");
            ClientSize = new Size(380, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            message = new Label { Location = new Point(12, 12), Size = new Size(356, 60) };
            var viewLog = new Button { Name = "viewLog", Text = LocalResources.GetString("IMPORT_VIEW_LOG"), Location = new Point(196, 84), Size = new Size(80, 24) };
            viewLog.Click += (s, e) => { displayLog = true; DialogResult = DialogResult.OK; };
            var ok = new Button { Name = "ok", Text = LocalResources.GetString("OK"), DialogResult = DialogResult.OK, Location = new Point(284, 84) };
            Controls.AddRange(new Control[] { message, viewLog, ok });
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
