/*
 * Dialog that asks for a new user parameter's name, value and type, and whether it shows in
 * properties, then creates the parameter when closed with OK. The constructor fills in a unique
 * default name, a default value of one distance unit, the type list and the help topics. On an OK
 * close, AcAeNetServices.CreateParameter runs with the current entries. A null id cancels the
 * close so the user can correct the input, while success leaves the new id in ParameterId.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.Forms;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    /// <summary>
    /// Summary description for NewParameterDialog.
    /// </summary>
    public class NewParameterDialog : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox mTypeComboBox;
        /// <summary>
        /// Null until a close with OK creates the parameter.
        /// </summary>
        private ObjectId mParamId;

        /// <summary>
        /// Help topic ids attached to the input controls in the constructor.
        /// </summary>
        private static string HIDC_NEWPARAMDIALOG_NAME   = "HIDC_NEWPARAMDIALOG_NAME";
        private static string HIDC_NEWPARAMDIALOG_VALUE = "HIDC_NEWPARAMDIALOG_VALUE";
        private static string HIDC_NEWPARAMDIALOG_TYPE    = "HIDC_NEWPARAMDIALOG_TYPE";
        private static string HID_NEWPARAMDIALOG_DISPLAYINPROPERTIES    = "HID_NEWPARAMDIALOG_DISPLAYINPROPERTIES";

        /// <summary>
        /// Help provider object to add in all the Help topic handlers for the user interface controls.
        /// </summary>
        private Autodesk.AutoCAD.Internal.Forms.HelpProvider mHelpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();

        public NewParameterDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Generate a unique parameter name and set as default.
            textBox1.Text = AcAeNetServices.GenerateUniqueVariableName("user");
            
            // Formatted with Converter.DistanceToString to suit Distance, the type selected by
            // default.
            textBox2.Text = Converter.DistanceToString(1.0);
            textBox2.SelectAll();
            textBox2.Focus();

            // populate the list box
            mTypeComboBox.Items.Add(AcAeNetServices.UserParameterType.Distance);
            mTypeComboBox.Items.Add(AcAeNetServices.UserParameterType.Angle);
            mTypeComboBox.Items.Add(AcAeNetServices.UserParameterType.Real);
            mTypeComboBox.Items.Add(AcAeNetServices.UserParameterType.Integer);
            mTypeComboBox.Items.Add(AcAeNetServices.UserParameterType.FlipState);
            mTypeComboBox.Items.Add(AcAeNetServices.UserParameterType.VisibilityState);
            // Items are enum values, not text: TypeComboBox_Format supplies the shown label, and
            // SelectedItem is cast back to the enum on close; index 0 is Distance.
            mTypeComboBox.SelectedIndex = 0;

            // Set up help handlers for buttons
            mHelpProvider.HelpTopic = "NewParameterDialog";
            mHelpProvider.Add(textBox1, HIDC_NEWPARAMDIALOG_NAME);
            mHelpProvider.Add(textBox2, HIDC_NEWPARAMDIALOG_VALUE);
            mHelpProvider.Add(checkBox1, HID_NEWPARAMDIALOG_DISPLAYINPROPERTIES);
            mHelpProvider.Add(mTypeComboBox, HIDC_NEWPARAMDIALOG_TYPE);
        }

        private void TypeComboBox_Format(object sender, System.Windows.Forms.ListControlConvertEventArgs e)
        {
            try
            {
                // E.g. Angle looks up "UserParameterType.Angle"; if the lookup throws, the value
                // is left unchanged and the enum name is shown.
                string sString = LocalResources.GetString( "UserParameterType." + e.Value.ToString() );
                e.Value = sString;
            }
            catch {}
        }

        private void NewParameterDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the OK button, or Enter through AcceptButton, sets OK; Cancel and Escape close
            // without creating anything.
            if (DialogResult == DialogResult.OK)
            {
                mParamId = AcAeNetServices.CreateParameter(ParameterName, 
                    ParameterValue, 
                    (AcAeNetServices.UserParameterType)mTypeComboBox.SelectedItem,
                    checkBox1.Checked);
                // Cancelling the close keeps the dialog open with its entries, so the user can
                // change the name or value and try again.
                if (mParamId.IsNull)
                {
                    // The parameter had issue.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Wired to the third button in InitializeComponent.
        /// </summary>
        private void mHelpBtn_Click(object sender, System.EventArgs e)
        {
            // Bring up the context sensitive help file using the help provider.
            mHelpProvider.InvokeHelp();
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewParameterDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.mTypeComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // textBox2
            // 
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.Name = "textBox2";
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            resources.ApplyResources(this.button3, "button3");
            this.button3.Name = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.mHelpBtn_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // mTypeComboBox
            // 
            this.mTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mTypeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.mTypeComboBox, "mTypeComboBox");
            this.mTypeComboBox.Name = "mTypeComboBox";
            this.mTypeComboBox.Format += new System.Windows.Forms.ListControlConvertEventHandler(TypeComboBox_Format);
            // 
            // NewParameterDialog
            // 
            this.AcceptButton = this.button1;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.Controls.Add(this.mTypeComboBox);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewParameterDialog";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewParameterDialog_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        public string ParameterName
        {
            get { return textBox1.Text; }
        }

        public string ParameterValue
        {
            get { return textBox2.Text; }
        }

        public ObjectId ParameterId
        {
            get { return mParamId; }
        }

        /// <summary>
        /// Same checkbox state that was passed to CreateParameter.
        /// </summary>
        public bool ShowInPalatte
        {
            get { return checkBox1.Checked; }
        }
    }
}
