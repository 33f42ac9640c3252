using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal.DatabaseServices;

using Control = System.Windows.Forms.Control;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    public partial class BlockPropertiesTableDialog : Form
    {
        private static string HIDC_BTABLEDIALOG_LABEL = "HIDC_BTABLEDIALOG_LABEL";
        private static string HIDC_BTABLEDIALOG_ALLOWCUSTOM = "HIDC_BTABLEDIALOG_ALLOWCUSTOM";
        private static string HIDC_BTABLEDIALOG_CUSTOMGRID = "HIDC_BTABLEDIALOG_CUSTOMGRID";
        private static string HIDC_BTABLEDIALOG_MAINGRID = "HIDC_BTABLEDIALOG_MAINGRID";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Label label1;
        private ToolStrip toolStrip1;
        private ToolStripButton mAddPropBtn;
        private ToolStripButton mNewPropBtn;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton mAuditBtn;
        private DataGridView mMainGrid;
        private CheckBox mMustMatch;
        private Label mCustomGridLabel;
        private DataGridView mCustomGrid;
        private Button mOkBtn;
        private FocusableButton mCancelBtn;
        private Button mHelpBtn;
        private ContextMenuStrip mColumnHeaderMenu;
        private ToolStripMenuItem sortColumnToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem maximumAllHeadingsToolStripMenuItem;
        private ToolStripMenuItem maximizeAllToolStripMenuItem;
        private ToolStripMenuItem sizeColumnsEqualllyToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem deleteColumnsToolStripMenuItem;
        private ContextMenuStrip mCellMenu;
        private ToolStripMenuItem insertRowToolStripMenuItem;
        private ToolStripMenuItem deleteRowToolStripMenuItem;
        private ToolStripMenuItem clearRowToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem moveDownToolStripMenuItem;
        private ToolStripMenuItem moveUpToolStripMenuItem;
        private ToolStripMenuItem undoToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem cutToolStripMenuItem;
        private ToolStripMenuItem pasteToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator7;
        private ContextMenuStrip mLastValueMenu;
        private ToolStripMenuItem lastValueToolStripMenuItem;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BlockPropertiesTableDialog));
            this.insertRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.moveUpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moveDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.mAddPropBtn = new System.Windows.Forms.ToolStripButton();
            this.mNewPropBtn = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mAuditBtn = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.mMainGrid = new System.Windows.Forms.DataGridView();
            this.mCustomGrid = new System.Windows.Forms.DataGridView();
            this.mMustMatch = new System.Windows.Forms.CheckBox();
            this.mCustomGridLabel = new System.Windows.Forms.Label();
            this.mOkBtn = new System.Windows.Forms.Button();
            this.mCancelBtn = new FocusableButton();
            this.mHelpBtn = new System.Windows.Forms.Button();
            this.mColumnHeaderMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.sortColumnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.maximumAllHeadingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.maximizeAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sizeColumnsEqualllyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mCellMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.undoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.ToolStripMenuItem rowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mLastValueMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lastValueToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mMainGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mCustomGrid)).BeginInit();
            this.mColumnHeaderMenu.SuspendLayout();
            this.mCellMenu.SuspendLayout();
            this.mLastValueMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // insertRowToolStripMenuItem
            // 
            resources.ApplyResources(this.insertRowToolStripMenuItem, "insertRowToolStripMenuItem");
            this.insertRowToolStripMenuItem.Name = "insertRowToolStripMenuItem";
            this.insertRowToolStripMenuItem.Click += new System.EventHandler(this.insertRowToolStripMenuItem_Click);
            // 
            // deleteRowToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteRowToolStripMenuItem, "deleteRowToolStripMenuItem");
            this.deleteRowToolStripMenuItem.Name = "deleteRowToolStripMenuItem";
            this.deleteRowToolStripMenuItem.Click += new System.EventHandler(this.deleteRowToolStripMenuItem_Click);
            // 
            // clearRowToolStripMenuItem
            // 
            resources.ApplyResources(this.clearRowToolStripMenuItem, "clearRowToolStripMenuItem");
            this.clearRowToolStripMenuItem.Name = "clearRowToolStripMenuItem";
            this.clearRowToolStripMenuItem.Click += new System.EventHandler(this.clearRowToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            // 
            // moveUpToolStripMenuItem
            // 
            resources.ApplyResources(this.moveUpToolStripMenuItem, "moveUpToolStripMenuItem");
            this.moveUpToolStripMenuItem.Name = "moveUpToolStripMenuItem";
            this.moveUpToolStripMenuItem.Click += new System.EventHandler(this.moveUpToolStripMenuItem_Click);
            // 
            // moveDownToolStripMenuItem
            // 
            resources.ApplyResources(this.moveDownToolStripMenuItem, "moveDownToolStripMenuItem");
            this.moveDownToolStripMenuItem.Name = "moveDownToolStripMenuItem";
            this.moveDownToolStripMenuItem.Click += new System.EventHandler(this.moveDownToolStripMenuItem_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mAddPropBtn,
            this.mNewPropBtn,
            this.toolStripSeparator1,
            this.mAuditBtn});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.ShowItemToolTips = false;
            this.toolStrip1.TabStop = true;
            // 
            // mAddPropBtn
            // 
            this.mAddPropBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.mAddPropBtn, "mAddPropBtn");
            this.mAddPropBtn.Name = "mAddPropBtn";
            this.mAddPropBtn.Click += new System.EventHandler(this.mAddPropBtn_Click);
            // 
            // mNewPropBtn
            // 
            this.mNewPropBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.mNewPropBtn, "mNewPropBtn");
            this.mNewPropBtn.Name = "mNewPropBtn";
            this.mNewPropBtn.Click += new System.EventHandler(this.mNewPropBtn_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // mAuditBtn
            // 
            this.mAuditBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.mAuditBtn, "mAuditBtn");
            this.mAuditBtn.Name = "mAuditBtn";
            this.mAuditBtn.Click += new System.EventHandler(this.mAuditBtn_Click);
            // 
            // mMainGrid
            // 
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.mMainGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.mMainGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.mMainGrid.AllowUserToAddRows = false;
            this.mMainGrid.AllowUserToDeleteRows = false;
            this.mMainGrid.AllowUserToOrderColumns = true;
            this.mMainGrid.AllowUserToResizeRows = false;
            resources.ApplyResources(this.mMainGrid, "mMainGrid");
            this.mMainGrid.BackgroundColor = System.Drawing.Color.White;
            this.mMainGrid.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.mMainGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mMainGrid.Name = "mMainGrid";
            this.mMainGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.mMainGrid.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.mMainGrid_CellFormatting);
            this.mMainGrid.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.mMainGrid_RowsAdded);
            this.mMainGrid.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.mMainGrid_RowsRemoved);
            this.mMainGrid.Click += new System.EventHandler(this.mMainGrid_Click);
            this.mMainGrid.ClientSizeChanged += new System.EventHandler(this.mMainGrid_ClientSizeChanged);
            this.mMainGrid.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.mMainGrid_ColumnWidthChanged);
            // 
            // mCustomGrid
            // 
            this.mCustomGrid.AllowUserToAddRows = false;
            this.mCustomGrid.AllowUserToDeleteRows = false;
            this.mCustomGrid.AllowUserToResizeRows = false;
            resources.ApplyResources(this.mCustomGrid, "mCustomGrid");
            this.mCustomGrid.BackgroundColor = System.Drawing.Color.White;
            this.mCustomGrid.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.mCustomGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mCustomGrid.ColumnHeadersVisible = false;
            this.mCustomGrid.MultiSelect = false;
            this.mCustomGrid.Name = "mCustomGrid";
            this.mCustomGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.mCustomGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.mCustomGrid.ShowEditingIcon = false;
            // 
            // mMustMatch
            // 
            resources.ApplyResources(this.mMustMatch, "mMustMatch");
            this.mMustMatch.Checked = false;
            this.mMustMatch.CheckState = System.Windows.Forms.CheckState.Unchecked;
            this.mMustMatch.Name = "mMustMatch";
            this.mMustMatch.UseVisualStyleBackColor = true;
            this.mMustMatch.CheckedChanged += new System.EventHandler(this.mAllowCustom_CheckedChanged);
            // 
            // mCustomGridLabel
            // 
            resources.ApplyResources(this.mCustomGridLabel, "label2");
            this.mCustomGridLabel.Name = "label2";
            // 
            // mOkBtn
            // 
            resources.ApplyResources(this.mOkBtn, "mOkBtn");
            this.mOkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.mOkBtn.Name = "mOkBtn";
            this.mOkBtn.UseVisualStyleBackColor = true;
            // 
            // mCancelBtn
            // 
            resources.ApplyResources(this.mCancelBtn, "mCancelBtn");
            this.mCancelBtn.BecomingActiveButton = false;
            this.mCancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.mCancelBtn.Name = "mCancelBtn";
            this.mCancelBtn.UseVisualStyleBackColor = true;
            // 
            // mHelpBtn
            // 
            resources.ApplyResources(this.mHelpBtn, "mHelpBtn");
            this.mHelpBtn.Name = "mHelpBtn";
            this.mHelpBtn.UseVisualStyleBackColor = true;
            this.mHelpBtn.Click += new System.EventHandler(this.mHelpBtn_Click);
            // 
            // mColumnHeaderMenu
            // 
            this.mColumnHeaderMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortColumnToolStripMenuItem,
            this.toolStripSeparator2,
            this.maximumAllHeadingsToolStripMenuItem,
            this.maximizeAllToolStripMenuItem,
            this.sizeColumnsEqualllyToolStripMenuItem,
            this.toolStripSeparator3,
            this.deleteColumnsToolStripMenuItem});
            this.mColumnHeaderMenu.Name = "mColumnHeaderMenu";
            resources.ApplyResources(this.mColumnHeaderMenu, "mColumnHeaderMenu");
            // 
            // sortColumnToolStripMenuItem
            // 
            resources.ApplyResources(this.sortColumnToolStripMenuItem, "sortColumnToolStripMenuItem");
            this.sortColumnToolStripMenuItem.Name = "sortColumnToolStripMenuItem";
            this.sortColumnToolStripMenuItem.Click += new System.EventHandler(this.sortColumnToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // maximumAllHeadingsToolStripMenuItem
            // 
            resources.ApplyResources(this.maximumAllHeadingsToolStripMenuItem, "maximumAllHeadingsToolStripMenuItem");
            this.maximumAllHeadingsToolStripMenuItem.Name = "maximumAllHeadingsToolStripMenuItem";
            this.maximumAllHeadingsToolStripMenuItem.Click += new System.EventHandler(this.maximumAllHeadingsToolStripMenuItem_Click);
            // 
            // maximizeAllToolStripMenuItem
            // 
            resources.ApplyResources(this.maximizeAllToolStripMenuItem, "maximizeAllToolStripMenuItem");
            this.maximizeAllToolStripMenuItem.Name = "maximizeAllToolStripMenuItem";
            this.maximizeAllToolStripMenuItem.Click += new System.EventHandler(this.maximizeAllToolStripMenuItem_Click);
            // 
            // sizeColumnsEqualllyToolStripMenuItem
            // 
            resources.ApplyResources(this.sizeColumnsEqualllyToolStripMenuItem, "sizeColumnsEqualllyToolStripMenuItem");
            this.sizeColumnsEqualllyToolStripMenuItem.Name = "sizeColumnsEqualllyToolStripMenuItem";
            this.sizeColumnsEqualllyToolStripMenuItem.Click += new System.EventHandler(this.sizeColumnsEqualllyToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // deleteColumnsToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteColumnsToolStripMenuItem, "deleteColumnsToolStripMenuItem");
            this.deleteColumnsToolStripMenuItem.Name = "deleteColumnsToolStripMenuItem";
            this.deleteColumnsToolStripMenuItem.Click += new System.EventHandler(this.deleteColumnsToolStripMenuItem_Click);
            // 
            // mCellMenu
            // 
            this.mCellMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.undoToolStripMenuItem,
            this.toolStripSeparator6,
            this.cutToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.toolStripSeparator5,
            this.deleteToolStripMenuItem,
            this.toolStripSeparator7,
            rowsToolStripMenuItem});
            this.mCellMenu.Name = "mCellMenu";
            resources.ApplyResources(this.mCellMenu, "mCellMenu");
            // 
            // undoToolStripMenuItem
            // 
            resources.ApplyResources(this.undoToolStripMenuItem, "undoToolStripMenuItem");
            this.undoToolStripMenuItem.Name = "undoToolStripMenuItem";
            this.undoToolStripMenuItem.Click += new System.EventHandler(this.undoToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            // 
            // cutToolStripMenuItem
            // 
            resources.ApplyResources(this.cutToolStripMenuItem, "cutToolStripMenuItem");
            this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
            this.cutToolStripMenuItem.Click += new System.EventHandler(this.cutToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            resources.ApplyResources(this.pasteToolStripMenuItem, "pasteToolStripMenuItem");
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            // 
            // deleteToolStripMenuItem
            // 
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            // 
            // rowsToolStripMenuItem
            // 
            rowsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.insertRowToolStripMenuItem,
            this.deleteRowToolStripMenuItem,
            this.clearRowToolStripMenuItem,
            this.toolStripSeparator4,
            this.moveUpToolStripMenuItem,
            this.moveDownToolStripMenuItem});
            rowsToolStripMenuItem.Name = "rowsToolStripMenuItem";
            resources.ApplyResources(rowsToolStripMenuItem, "rowsToolStripMenuItem");
            // 
            // mLastValueMenu
            // 
            this.mLastValueMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lastValueToolStripMenuItem});
            this.mLastValueMenu.Name = "mLastValueMenu";
            resources.ApplyResources(this.mLastValueMenu, "mLastValueMenu");
            // 
            // lastValueToolStripMenuItem
            // 
            resources.ApplyResources(this.lastValueToolStripMenuItem, "lastValueToolStripMenuItem");
            this.lastValueToolStripMenuItem.Name = "lastValueToolStripMenuItem";
            this.lastValueToolStripMenuItem.Click += new System.EventHandler(this.lastValueToolStripMenuItem_Click);
            // 
            // BlockPropertiesTableDialog
            // 
            this.AcceptButton = this.mOkBtn;
            this.CancelButton = this.mCancelBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mHelpBtn);
            this.Controls.Add(this.mCancelBtn);
            this.Controls.Add(this.mOkBtn);
            this.Controls.Add(this.mCustomGrid);
            this.Controls.Add(this.mCustomGridLabel);
            this.Controls.Add(this.mMustMatch);
            this.Controls.Add(this.mMainGrid);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.toolStrip1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.KeyPreview = true;
            this.Name = msRegistryKeyName;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.BlockPropertiesTableDialog_HelpRequested);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mMainGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mCustomGrid)).EndInit();
            this.mColumnHeaderMenu.ResumeLayout(false);
            this.mCellMenu.ResumeLayout(false);
            this.mLastValueMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
