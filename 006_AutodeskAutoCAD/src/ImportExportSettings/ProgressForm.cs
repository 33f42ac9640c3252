/*
 * The window shown while an export or import works (written for the build; defined nowhere else).
 */
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.ValraTro;

namespace Autodesk.AutoCAD.ImportExportSettings
{
    public class ProgressForm : Form
    {
        public ProgressForm()
        {
            Text = LocalResources.GetString("UI_TITLE");
            ClientSize = new Size(300, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = LocalResources.GetString("PROGRESS_MESSAGE"), Location = new Point(12, 12), Size = new Size(276, 20) });
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Location = new Point(12, 34), Size = new Size(276, 16) });
        }
    }
}
