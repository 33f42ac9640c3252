/*
 * The export launcher's first question (written for the build; defined nowhere else): the message, and
 * whether files on network drives go into the package. OK goes on, Cancel ends the export.
 */
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.ValraTro;

namespace Autodesk.AutoCAD.ImportExportSettings
{
    public class ExportDialog : Form
    {
        public Label BodyMessage;
        private CheckBox includeNetworked;

        public bool IncludeNetworkedFiles
        {
            get { return includeNetworked.Checked; }
        }

        public ExportDialog(ImportExportSettingsStartupEnvironment env)
        {
            Text = LocalResources.GetString("EXPORT_TITLE");
            ClientSize = new Size(380, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            BodyMessage = new Label { Name = "BodyMessage", Location = new Point(12, 12), Size = new Size(356, 48) };
            includeNetworked = new CheckBox { Name = "includeNetworked", Text = LocalResources.GetString("EXPORT_INCLUDE_NETWORK"), Location = new Point(12, 64), Size = new Size(356, 24) };
            var ok = new Button { Name = "ok", Text = LocalResources.GetString("OK"), DialogResult = DialogResult.OK, Location = new Point(196, 100) };
            var cancel = new Button { Name = "cancel", Text = LocalResources.GetString("CANCEL"), DialogResult = DialogResult.Cancel, Location = new Point(284, 100) };
            Controls.AddRange(new Control[] { BodyMessage, includeNetworked, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
