using System.Windows.Forms;
using System.Drawing;


namespace Autodesk.AutoCAD.CustomMigrator
{
    public class LaunchDialog : System.Windows.Forms.Form
    {
/// <summary>
/// Required designer variable.
/// </summary>
        private System.ComponentModel.IContainer components;

        public LaunchDialog()
        {
            InitializeComponent();
        }

        public string dlgName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

        public string messageBody
        {
            get { return this.MessageBody.Text; }
            set { this.MessageBody.Text = value; }
        }


        //Clean up any resources being used.
protected override void Dispose( bool disposing )
{
if( disposing )
{
if (components != null)
{
components.Dispose();
}
}
base.Dispose( disposing );
}


#region Windows Form Designer generated code
/// <summary>
/// Required method for Designer support - do not modify
/// the contents of this method with the code editor.
/// </summary>
private void InitializeComponent()
{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LaunchDialog));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnLaunch = new System.Windows.Forms.Button();
            this.MessageBody = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnLaunch
            // 
            resources.ApplyResources(this.btnLaunch, "btnLaunch");
            this.btnLaunch.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnLaunch.Name = "btnLaunch";
            this.btnLaunch.UseVisualStyleBackColor = true;
            // 
            // MessageBody
            // 
            resources.ApplyResources(this.MessageBody, "MessageBody");
            this.MessageBody.Name = "MessageBody";
            // 
            // LaunchDialog
            // 
            this.AcceptButton = this.btnLaunch;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.MessageBody);
            this.Controls.Add(this.btnLaunch);
            this.Controls.Add(this.btnCancel);
            this.Name = "LaunchDialog";
            this.ResumeLayout(false);

        }
        #endregion

        private Button btnCancel;
        private Button btnLaunch;
        private Label MessageBody;
    }
}
