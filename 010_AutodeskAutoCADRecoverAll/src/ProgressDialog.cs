/*
 * Modeless, always-on-top progress window that RecoverEngine drives while it recovers xrefs. It
 * shows "drawing i of j" with the current file name. Its Cancel button sets the shared
 * RecoverEngine.isCancel flag and closes the window, and the recovery loop checks that flag before
 * each drawing. F1 or the Help button opens the RECOVERALL help topic.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Autodesk.AutoCAD.Internal.Forms;
using HelpProvider = Autodesk.AutoCAD.Internal.Forms.HelpProvider;

#pragma warning disable 0618  // disable "x is obsolete" warnings
namespace Autodesk.AutoCAD.RecoverAll
{
	/// <summary>
	/// Summary description for ProgressDialog.
	/// </summary>
	public class ProgressDialog: System.Windows.Forms.Form
	{
		HelpProvider helpProvider_ = null;


		private System.ComponentModel.IContainer components;
		
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label recoverDrawing;
		private System.Windows.Forms.Label recoverProgress;
		private System.Windows.Forms.Label drawingProgress;
		private System.Windows.Forms.Label fileName;
        private System.Windows.Forms.Button help;
        private System.Windows.Forms.Button cancel;
		#region Construction

		/// <summary>
		/// Constructor.  Initializes the controls and the help topic.
		/// </summary>
		public ProgressDialog()
		{
			// The controls must exist before UpdateProgress can write to them.
			InitializeComponent();

			helpProvider_ = new HelpProvider();
			helpProvider_.HelpTopic = "RECOVERALL";
		}

		#endregion
		#region Progress Indication

		/// <summary>
		/// Update the progress display with the drawing count and the current file name.
		/// </summary>
		/// <param name="i">Number of the current drawing</param>
		/// <param name="j">Total number of drawings</param>
		/// <param name="str">Path of the current drawing</param>
		public void UpdateProgress(int i, int j, string str)
		{
			// Called through RecoverEngine.progressEvent once for each xref table entry, with i
			// counting from 1 up to j.
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof(ProgressDialog));
			string unscaledProgressFormatText  = LocalResources.ProgressFormatText;

			drawingProgress.Text = String.Format(unscaledProgressFormatText, i, j);
			// Keeps only the text after the last backslash, for example "C:\dwg\site.dwg" becomes
			// "site.dwg". With no backslash, LastIndexOf gives -1, so the whole string is kept.
			fileName.Text = str.Substring(str.LastIndexOf("\\")+1);

            progressBar.Minimum = 0;
            progressBar.Maximum = j;
            // The maximum is set before the value, because ProgressBar rejects a value outside
            // Minimum..Maximum.
            progressBar.Value = i;

            Show();

			// Refresh paints the window at once, so it updates while recovery keeps the thread
			// busy.
			this.Refresh();
			this.BringToFront();
        }

        #endregion

        private void cancel_Click(object sender, System.EventArgs e)
        {
            // isCancel is static, so the engine sees it without a reference to this form. The form
            // is then closed; the engine's Dispose checks IsDisposed before closing it again.
            RecoverEngine.isCancel = true;
            this.Close();
        }

        private void help_Click(object sender, System.EventArgs e)
        {
            helpProvider_.InvokeHelp();
        }

        private void ProgressDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // F1 is handled on the form's own KeyDown as well as through the Help button.
            if (e.KeyCode == Keys.F1)
                helpProvider_.InvokeHelp();
        }
			
		#region Dispose

		protected override void Dispose( bool disposing ) 
		{
			// If disposing equals true, dispose all managed 
			// and unmanaged resources.
			if( disposing )
			{
				// Release the managed components.
				if (components != null)
				{
					components.Dispose();
				}
			}
			// Call base class implementation and release unmanaged resources. 
			base.Dispose( disposing );
		}

		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// CancelButton is bound to the cancel button, so Esc runs cancel_Click. With ControlBox
		/// off there is no title-bar close, and TopMost keeps the window above the drawing windows.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressDialog));
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.recoverDrawing = new System.Windows.Forms.Label();
			this.recoverProgress = new System.Windows.Forms.Label();
			this.drawingProgress = new System.Windows.Forms.Label();
			this.fileName = new System.Windows.Forms.Label();
			this.help = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// progressBar
			// 
			resources.ApplyResources(this.progressBar, "progressBar");
			this.progressBar.Name = "progressBar";
            // 
            // recoverDrawing
            // 
            resources.ApplyResources(this.recoverDrawing, "recoverDrawing");
            this.recoverDrawing.Name = "recoverDrawing";
            // 
            // recoverProgress
            // 
            resources.ApplyResources(this.recoverProgress, "recoverProgress");
            this.recoverProgress.Name = "recoverProgress";
            // 
            // drawingProgress
            // 
            resources.ApplyResources(this.drawingProgress, "drawingProgress");
            this.drawingProgress.Name = "drawingProgress";
            // 
            // fileName
            // 
            resources.ApplyResources(this.fileName, "fileName");
            this.fileName.Name = "fileName";
            // 
            // help
            // 
            this.help.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.help, "help");
            this.help.Name = "help";
            this.help.UseVisualStyleBackColor = true;
            this.help.Click += new System.EventHandler(this.help_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancel, "cancel");
            this.cancel.Name = "cancel";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new System.EventHandler(this.cancel_Click);
            // 
			// ProgressDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.CausesValidation = false;
			this.ControlBox = false;
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.help);
			this.Controls.Add(this.recoverDrawing);
			this.Controls.Add(this.fileName);
			this.Controls.Add(this.drawingProgress);
			this.Controls.Add(this.recoverProgress);
			this.Controls.Add(this.progressBar);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Name = "ProgressDialog";
			this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.KeyPreview = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ProgressDialog_KeyDown);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
