/*
 * Prompts for a replacement underlay key. The constructor fills the designer-loaded label and
 * title format strings with the display name and file path, then seeds the text box. Each edit
 * re-checks the trimmed text to decide whether OK is enabled, and the caller reads Key once the
 * dialog closes with OK.
 */
using System;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Underlay
{
    /// <summary>
    /// Asks for another name when the proposed underlay name is taken by a definition of another
    /// file. OK hands back the edited name in Key; the caller tests it again.
    /// </summary>
    internal class AttachNewKeyDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.TextBox textBoxKey;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        public AttachNewKeyDialog(string suggestedKey, string filePath, string displayName)
        {
            InitializeComponent();
            // The label text loaded by InitializeComponent is a format string, so
            // InitializeComponent must run first; {0} takes the display name and {1} the file
            // path.
            labelMessage.Text = string.Format(labelMessage.Text, displayName, filePath);
            Text = string.Format(Text, displayName);
            textBoxKey.Text = suggestedKey;
        }

        /// <summary>
        /// The name entered, without surrounding blanks.
        /// </summary>
        public string Key
        {
            get { return textBoxKey.Text.Trim(); }
        }

        private void textBoxKey_TextChanged(object sender, EventArgs e)
        {
            // A blank name cannot become a dictionary key, nor can a name holding the sheet key separator.
            buttonOK.Enabled = Key.Length > 0 && Key.IndexOf(LocalResources.GetString("IDS_SHEETKEYSEPARATOR")) < 0;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttachNewKeyDialog));
            this.labelMessage = new System.Windows.Forms.Label();
            this.textBoxKey = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            resources.ApplyResources(this.labelMessage, "labelMessage");
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.UseMnemonic = false;
            resources.ApplyResources(this.textBoxKey, "textBoxKey");
            this.textBoxKey.Name = "textBoxKey";
            this.textBoxKey.TextChanged += new System.EventHandler(this.textBoxKey_TextChanged);
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.textBoxKey);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AttachNewKeyDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
