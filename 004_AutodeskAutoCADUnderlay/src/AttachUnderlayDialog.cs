/*
 * Runs the modal dialog that attaches a DWF, PDF or DGN underlay file to the active drawing. The
 * user picks a file entry and its sheets or models, a path type, and the insertion, scale and
 * rotation settings. OnLoad adds a temporary definition for the incoming file to the per-type
 * definition dictionary and binds it, together with the loaded definitions of the same type, to
 * the name combo. Browsing, changing the selection or changing the path type rewrites that
 * dictionary and the bound list. On OK, one definition is created per selected sheet, and the
 * temporary one is unloaded and removed. All database work runs inside the caller's top
 * transaction.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Text;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.Forms;


namespace Autodesk.AutoCAD.Underlay
{
    /// <summary>
    /// Summary description for AttachUnderlaydialog.
    /// </summary>
    internal partial class AttachUnderlayDialog : System.Windows.Forms.Form
    {
        #region UI controls definition
        /// <summary>
        /// Help identifiers, each paired with its matching control through m_helpProvider.Add in
        /// the constructor.
        /// </summary>
        private const string HIDC_UNDERLAYATTACH_NAMECOMBOBOX = "HIDC_UNDERLAYATTACH_NAMECOMBOBOX";
        private const string HIDC_UNDERLAYATTACH_PATHTYPECOMBOBOX = "HIDC_UNDERLAYATTACH_PATHTYPECOMBOBOX";
        private const string HIDC_UNDERLAYATTACH_ITEMSLISTBOX = "HIDC_UNDERLAYATTACH_ITEMSLISTBOX";
        private const string HIDC_UNDERLAYATTACH_SAVEDPATHLABEL = "HIDC_UNDERLAYATTACH_SAVEDPATHLABEL";
        private const string HIDC_UNDERLAYATTACH_FOUNDINPATHLABEL = "HIDC_UNDERLAYATTACH_FOUNDINPATHLABEL";
        private const string HIDC_UNDERLAYATTACH_POSITIONGROUP = "HIDC_UNDERLAYATTACH_POSITIONGROUP";
        private const string HIDC_UNDERLAYATTACH_SCALEGROUP = "HIDC_UNDERLAYATTACH_SCALEGROUP";
        private const string HIDC_UNDERLAYATTACH_ROTATIONGROUP = "HIDC_UNDERLAYATTACH_ROTATIONGROUP";
        private const string HIDC_UNDERLAYATTACH_POSITIONXTEXT = "HIDC_UNDERLAYATTACH_POSITIONXTEXT";
        private const string HIDC_UNDERLAYATTACH_POSITIONYTEXT = "HIDC_UNDERLAYATTACH_POSITIONYTEXT";
        private const string HIDC_UNDERLAYATTACH_POSITIONZTEXT = "HIDC_UNDERLAYATTACH_POSITIONZTEXT";
        private const string HIDC_UNDERLAYATTACH_PATHTYPEGROUP = "HIDC_UNDERLAYATTACH_PATHTYPEGROUP";
        private const string HIDC_UNDERLAYATTACH_SCALECHECKBOX = "HIDC_UNDERLAYATTACH_SCALECHECKBOX";
        private const string HIDC_UNDERLAYATTACH_POSITIONCHECKBOX = "HIDC_UNDERLAYATTACH_POSITIONCHECKBOX";
        private const string HIDC_UNDERLAYATTACH_ROTATIONCHECKBOX = "HIDC_UNDERLAYATTACH_ROTATIONCHECKBOX";
        private const string HIDC_UNDERLAYATTACH_BTNBROWSE = "HIDC_UNDERLAYATTACH_BTNBROWSE";
        private const string HIDC_UNDERLAYATTACH_MASTERUNITS = "HIDC_UNDERLAYATTACH_MASTERUNITS";
        private const string HIDC_UNDERLAYATTACH_SUBUNITS = "HIDC_UNDERLAYATTACH_SUBUNITS";
        private const string HIDC_UNDERLAYATTACH_ROTAITONTEXT = "HIDC_UNDERLAYATTACH_ROTAITONTEXT";
        private const string HIDC_UNDERLAYATTACH_SCALETEXT = "HIDC_UNDERLAYATTACH_SCALETEXT";

        /// <summary>
        /// Owns the two tooltips created in InitializeComponent and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panelNameandBrowse;
        private System.Windows.Forms.Panel panelInsertionInfo;
        private System.Windows.Forms.Panel panelDetailsInfo;

        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Button btn_detail;
        private System.Windows.Forms.Button btn_ok;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_help;

        /// <summary>
        /// Shows the sheets or models of the selected entry, as thumbnails for DWF and PDF and as
        /// text for DGN; btn_ok_Click reads its SheetsSelectionStates array to decide which
        /// definitions to create.
        /// </summary>
        private SheetsListBox sheetListBox;
        private System.Windows.Forms.GroupBox groupBoxPathType;
        private System.Windows.Forms.GroupBox groupBoxScale;
        private System.Windows.Forms.GroupBox groupBoxInsertionPoint;
        private System.Windows.Forms.GroupBox groupBoxRotation;
        /// <summary>
        /// Made visible for DGN files the first time UpdateSheetListBox fills the list; its radio
        /// choice sets UseMasterUnits on each new DGN definition in btn_ok_Click.
        /// </summary>
        private System.Windows.Forms.GroupBox ConversionUnitsGroup;

        /// <summary>
        /// Bound in OnLoad to an ArrayList of UnderlayFileInfo with Key as display member;
        /// updatePathToType switches its ValueMember between FullPath, RelPath and NoPath, so
        /// SelectedValue is the path in the chosen form.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxName;
        /// <summary>
        /// Its selected index is cast to PathTypes and back, so the order of its three resource
        /// items must match that enum.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBoxPathType;
        private System.Windows.Forms.TextBox textBoxXpos;
        private System.Windows.Forms.TextBox textBoxYpos;
        private System.Windows.Forms.TextBox textBoxZpos;
        private System.Windows.Forms.TextBox textBoxScale;
        private System.Windows.Forms.TextBox textBoxRotation;
        /// <summary>
        /// Insertion point and scale start checked and rotation unchecked; the checked states are
        /// read back through the Settings property.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxSpecifyInsertionPt;
        private System.Windows.Forms.CheckBox checkBoxSpecifyScale;
        private System.Windows.Forms.CheckBox checkBoxSpecifyRotation;

        /// <summary>
        /// Only this button has a CheckedChanged handler; it still runs when SubUnitsBtn is picked,
        /// because both share one group box and checking one unchecks the other, which raises the
        /// event.
        /// </summary>
        private System.Windows.Forms.RadioButton MasterUnitsBtn;
        private System.Windows.Forms.RadioButton SubUnitsBtn;
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Label labelListBox;
        private System.Windows.Forms.Label labelY;
        private System.Windows.Forms.Label labelZ;
        private System.Windows.Forms.Label labelX;
        private System.Windows.Forms.Label labelAngle;
        private System.Windows.Forms.Label labelFoundIn;
        /// <summary>
        /// This label and labelSavedPathText are filled by UpdateFilePathLabels with the found-in
        /// and saved paths; labelFoundIn and labelSavedPath are their captions.
        /// </summary>
        private System.Windows.Forms.Label labelFoundInText;
        private System.Windows.Forms.Label labelSavedPath;
        private System.Windows.Forms.Label labelSavedPathText;

        /// <summary>
        /// Created before InitializeComponent so its topic and prefix can come from the file type's
        /// display name; controls are registered with it afterwards.
        /// </summary>
        private Autodesk.AutoCAD.Internal.Forms.HelpProvider m_helpProvider;

        /// <summary>
        /// Shown, with the sheet list shortened to end above it, when the selected DGN sheet uses
        /// partial content; hidden, with the list extended over its space, otherwise.
        /// </summary>
        private System.Windows.Forms.Label labelContentMessage;
        /// <summary>
        /// These tooltips are activated only when AddEllipsedText shortened the matching label, so
        /// the full path can still be read.
        /// </summary>
        private System.Windows.Forms.ToolTip FoundInToolTip;
        private System.Windows.Forms.ToolTip SavedPathToolTip;

        // display messages, when user select an invalid path type. 
        private bool m_bDisplayMessages;
        // unit info 
        private bool m_bOldUseMasterUnits;

        // is user currently show the details part in this dialog.
        private bool m_bShowDetails;
        // if user disable file related controls 
        private bool m_bDisableFileCtrls;
        // file type
        private ValidateFileType.FileType m_FileType = ValidateFileType.FileType.ekUnknow;
        // is this the first to show sheet list box
        private bool m_bSheetListBoxFirstShow = true;

        // we cache the last selected index in order to avoid some grid to grid update
        private int m_lastSelectedIndex = -1;

        // The Incoming File Details
        private string m_IncomingFile;
        /// <summary>
        /// Key of the temporary definition added for the incoming file; it stays null when the user
        /// cancels the key dialog, and btn_ok_Click then removes nothing.
        /// </summary>
        private string m_IncomingKey;
        /// <summary>
        /// Opens underlay files for GetSheets when the user browses for another file.
        /// </summary>
        private UnderlayHost m_host;
        /// <summary>
        /// Sheets of the incoming file, handed to its UnderlayFileInfo in OnLoad.
        /// </summary>
        private UnderlaySheets m_IncomingSheets;
        private UnderlayFileDescriptor m_underlayFileDesc;
        /// <summary>
        /// The concrete definition class: it sets m_FileType, filters existing definitions, selects
        /// the dictionary, and is instantiated through Activator for every new definition.
        /// </summary>
        private Type m_underlayDefType;
        // The Outgoing Details
        private List<string> m_existingUnderlayDefs;
        /// <summary>
        /// Filled by btn_ok_Click with the dictionary key of each selected sheet, whether its
        /// definition was created there or already existed.
        /// </summary>
        private List<string> m_SelectedSheetsKeys;

        #region override methodes
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The sheet list box and each UnderlayFileInfo bound to the name combo are disposed
            // only on explicit disposal; the combo does not dispose the items it lists.
            if (disposing)
            {
                sheetListBox.Dispose();

                // dispose datasource for comboBoxName
                foreach (object o in comboBoxName.Items)
                {
                    UnderlayFileInfo o2 = o as UnderlayFileInfo;
                    if (null != o2)
                        o2.Dispose();
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
            
            // force finalization immediately
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }
        
        #endregion
        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. OK and Cancel carry DialogResult values, so the form closes with OK
        /// after btn_ok_Click returns. The insertion and scale boxes start read-only under checked
        /// boxes, while rotation starts editable and unchecked. Sizes, positions and texts come
        /// from the form's resources through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttachUnderlayDialog));
            this.labelSavedPathText = new System.Windows.Forms.Label();
            this.labelFoundInText = new System.Windows.Forms.Label();
            this.labelSavedPath = new System.Windows.Forms.Label();
            this.labelFoundIn = new System.Windows.Forms.Label();
            this.btn_detail = new System.Windows.Forms.Button();
            this.btn_ok = new System.Windows.Forms.Button();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_help = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.sheetListBox = new Autodesk.AutoCAD.Underlay.SheetsListBox();
            this.groupBoxInsertionPoint = new System.Windows.Forms.GroupBox();
            this.textBoxZpos = new System.Windows.Forms.TextBox();
            this.textBoxYpos = new System.Windows.Forms.TextBox();
            this.textBoxXpos = new System.Windows.Forms.TextBox();
            this.labelY = new System.Windows.Forms.Label();
            this.labelZ = new System.Windows.Forms.Label();
            this.labelX = new System.Windows.Forms.Label();
            this.checkBoxSpecifyInsertionPt = new System.Windows.Forms.CheckBox();
            this.groupBoxRotation = new System.Windows.Forms.GroupBox();
            this.textBoxRotation = new System.Windows.Forms.TextBox();
            this.checkBoxSpecifyRotation = new System.Windows.Forms.CheckBox();
            this.labelAngle = new System.Windows.Forms.Label();
            this.groupBoxScale = new System.Windows.Forms.GroupBox();
            this.textBoxScale = new System.Windows.Forms.TextBox();
            this.checkBoxSpecifyScale = new System.Windows.Forms.CheckBox();
            this.groupBoxPathType = new System.Windows.Forms.GroupBox();
            this.comboBoxPathType = new System.Windows.Forms.ComboBox();
            this.labelListBox = new System.Windows.Forms.Label();
            this.comboBoxName = new System.Windows.Forms.ComboBox();
            this.labelName = new System.Windows.Forms.Label();
            this.panelInsertionInfo = new System.Windows.Forms.Panel();
            this.panelNameandBrowse = new System.Windows.Forms.Panel();
            this.SavedPathToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.FoundInToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.labelContentMessage = new System.Windows.Forms.Label();
            this.MasterUnitsBtn = new System.Windows.Forms.RadioButton();
            this.SubUnitsBtn = new System.Windows.Forms.RadioButton();
            this.ConversionUnitsGroup = new System.Windows.Forms.GroupBox();
            this.panelDetailsInfo = new System.Windows.Forms.Panel();
            this.groupBoxInsertionPoint.SuspendLayout();
            this.groupBoxRotation.SuspendLayout();
            this.groupBoxScale.SuspendLayout();
            this.groupBoxPathType.SuspendLayout();
            this.panelInsertionInfo.SuspendLayout();
            this.panelNameandBrowse.SuspendLayout();
            this.ConversionUnitsGroup.SuspendLayout();
            this.panelDetailsInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelSavedPathText
            // 
            this.labelSavedPathText.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelSavedPathText, "labelSavedPathText");
            this.labelSavedPathText.Name = "labelSavedPathText";
            // 
            // labelFoundInText
            // 
            this.labelFoundInText.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelFoundInText, "labelFoundInText");
            this.labelFoundInText.Name = "labelFoundInText";
            // 
            // labelSavedPath
            // 
            resources.ApplyResources(this.labelSavedPath, "labelSavedPath");
            this.labelSavedPath.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelSavedPath.Name = "labelSavedPath";
            // 
            // labelFoundIn
            // 
            resources.ApplyResources(this.labelFoundIn, "labelFoundIn");
            this.labelFoundIn.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelFoundIn.Name = "labelFoundIn";
            // 
            // btn_detail
            // 
            resources.ApplyResources(this.btn_detail, "btn_detail");
            this.btn_detail.Name = "btn_detail";
            this.btn_detail.Click += new System.EventHandler(this.btn_detail_Click);
            // 
            // btn_ok
            // 
            resources.ApplyResources(this.btn_ok, "btn_ok");
            this.btn_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Click += new System.EventHandler(this.btn_ok_Click);
            // 
            // btn_cancel
            // 
            resources.ApplyResources(this.btn_cancel, "btn_cancel");
            this.btn_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_cancel.Name = "btn_cancel";
            // 
            // btn_help
            // 
            resources.ApplyResources(this.btn_help, "btn_help");
            this.btn_help.Name = "btn_help";
            this.btn_help.Click += new System.EventHandler(this.btn_help_Click);
            // 
            // buttonBrowse
            // 
            resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // sheetListBox
            // 
            this.sheetListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.sheetListBox, "sheetListBox");
            this.sheetListBox.Name = "sheetListBox";
            this.sheetListBox.SelectedIndexChanged += new System.EventHandler(this.SheetListBox_SelectedIndexChanged);
            // 
            // groupBoxInsertionPoint
            // 
            this.groupBoxInsertionPoint.Controls.Add(this.textBoxZpos);
            this.groupBoxInsertionPoint.Controls.Add(this.textBoxYpos);
            this.groupBoxInsertionPoint.Controls.Add(this.textBoxXpos);
            this.groupBoxInsertionPoint.Controls.Add(this.labelY);
            this.groupBoxInsertionPoint.Controls.Add(this.labelZ);
            this.groupBoxInsertionPoint.Controls.Add(this.labelX);
            this.groupBoxInsertionPoint.Controls.Add(this.checkBoxSpecifyInsertionPt);
            this.groupBoxInsertionPoint.Cursor = System.Windows.Forms.Cursors.Default;
            this.groupBoxInsertionPoint.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxInsertionPoint.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.groupBoxInsertionPoint, "groupBoxInsertionPoint");
            this.groupBoxInsertionPoint.Name = "groupBoxInsertionPoint";
            this.groupBoxInsertionPoint.TabStop = false;
            // 
            // textBoxZpos
            // 
            resources.ApplyResources(this.textBoxZpos, "textBoxZpos");
            this.textBoxZpos.Name = "textBoxZpos";
            this.textBoxZpos.ReadOnly = true;
            this.textBoxZpos.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // textBoxYpos
            // 
            resources.ApplyResources(this.textBoxYpos, "textBoxYpos");
            this.textBoxYpos.Name = "textBoxYpos";
            this.textBoxYpos.ReadOnly = true;
            this.textBoxYpos.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // textBoxXpos
            // 
            resources.ApplyResources(this.textBoxXpos, "textBoxXpos");
            this.textBoxXpos.Name = "textBoxXpos";
            this.textBoxXpos.ReadOnly = true;
            this.textBoxXpos.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // labelY
            // 
            this.labelY.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelY, "labelY");
            this.labelY.Name = "labelY";
            // 
            // labelZ
            // 
            this.labelZ.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelZ, "labelZ");
            this.labelZ.Name = "labelZ";
            // 
            // labelX
            // 
            this.labelX.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelX, "labelX");
            this.labelX.Name = "labelX";
            // 
            // checkBoxSpecifyInsertionPt
            // 
            resources.ApplyResources(this.checkBoxSpecifyInsertionPt, "checkBoxSpecifyInsertionPt");
            this.checkBoxSpecifyInsertionPt.Checked = true;
            this.checkBoxSpecifyInsertionPt.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpecifyInsertionPt.ForeColor = System.Drawing.SystemColors.ControlText;
            this.checkBoxSpecifyInsertionPt.Name = "checkBoxSpecifyInsertionPt";
            this.checkBoxSpecifyInsertionPt.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // groupBoxRotation
            // 
            this.groupBoxRotation.BackColor = System.Drawing.SystemColors.Control;
            this.groupBoxRotation.Controls.Add(this.textBoxRotation);
            this.groupBoxRotation.Controls.Add(this.checkBoxSpecifyRotation);
            this.groupBoxRotation.Controls.Add(this.labelAngle);
            this.groupBoxRotation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxRotation.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.groupBoxRotation, "groupBoxRotation");
            this.groupBoxRotation.Name = "groupBoxRotation";
            this.groupBoxRotation.TabStop = false;
            // 
            // textBoxRotation
            // 
            resources.ApplyResources(this.textBoxRotation, "textBoxRotation");
            this.textBoxRotation.Name = "textBoxRotation";
            this.textBoxRotation.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // checkBoxSpecifyRotation
            // 
            resources.ApplyResources(this.checkBoxSpecifyRotation, "checkBoxSpecifyRotation");
            this.checkBoxSpecifyRotation.ForeColor = System.Drawing.SystemColors.ControlText;
            this.checkBoxSpecifyRotation.Name = "checkBoxSpecifyRotation";
            this.checkBoxSpecifyRotation.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // labelAngle
            // 
            resources.ApplyResources(this.labelAngle, "labelAngle");
            this.labelAngle.BackColor = System.Drawing.SystemColors.Control;
            this.labelAngle.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelAngle.Name = "labelAngle";
            // 
            // groupBoxScale
            // 
            this.groupBoxScale.Controls.Add(this.textBoxScale);
            this.groupBoxScale.Controls.Add(this.checkBoxSpecifyScale);
            this.groupBoxScale.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxScale.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.groupBoxScale, "groupBoxScale");
            this.groupBoxScale.Name = "groupBoxScale";
            this.groupBoxScale.TabStop = false;
            // 
            // textBoxScale
            // 
            resources.ApplyResources(this.textBoxScale, "textBoxScale");
            this.textBoxScale.Name = "textBoxScale";
            this.textBoxScale.ReadOnly = true;
            this.textBoxScale.Leave += new System.EventHandler(this.textBox_Leave);
            // 
            // checkBoxSpecifyScale
            // 
            resources.ApplyResources(this.checkBoxSpecifyScale, "checkBoxSpecifyScale");
            this.checkBoxSpecifyScale.Checked = true;
            this.checkBoxSpecifyScale.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSpecifyScale.ForeColor = System.Drawing.SystemColors.ControlText;
            this.checkBoxSpecifyScale.Name = "checkBoxSpecifyScale";
            this.checkBoxSpecifyScale.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // groupBoxPathType
            // 
            this.groupBoxPathType.Controls.Add(this.comboBoxPathType);
            this.groupBoxPathType.Cursor = System.Windows.Forms.Cursors.Default;
            this.groupBoxPathType.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBoxPathType.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.groupBoxPathType, "groupBoxPathType");
            this.groupBoxPathType.Name = "groupBoxPathType";
            this.groupBoxPathType.TabStop = false;
            // 
            // comboBoxPathType
            // 
            this.comboBoxPathType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxPathType, "comboBoxPathType");
            this.comboBoxPathType.Items.AddRange(new object[] {
            resources.GetString("comboBoxPathType.Items"),
            resources.GetString("comboBoxPathType.Items1"),
            resources.GetString("comboBoxPathType.Items2")});
            this.comboBoxPathType.Name = "comboBoxPathType";
            this.comboBoxPathType.SelectedIndexChanged += new System.EventHandler(this.comboBoxPathType_SelectedIndexChanged);
            // 
            // labelListBox
            // 
            resources.ApplyResources(this.labelListBox, "labelListBox");
            this.labelListBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelListBox.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelListBox.Name = "labelListBox";
            // 
            // comboBoxName
            // 
            this.comboBoxName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBoxName, "comboBoxName");
            this.comboBoxName.Name = "comboBoxName";
            this.comboBoxName.SelectedIndexChanged += new System.EventHandler(this.comboBoxName_SelectedIndexChanged);
            // 
            // labelName
            // 
            this.labelName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelName, "labelName");
            this.labelName.Name = "labelName";
            // 
            // panelInsertionInfo
            // 
            resources.ApplyResources(this.panelInsertionInfo, "panelInsertionInfo");
            this.panelInsertionInfo.Controls.Add(this.groupBoxScale);
            this.panelInsertionInfo.Controls.Add(this.groupBoxPathType);
            this.panelInsertionInfo.Controls.Add(this.groupBoxInsertionPoint);
            this.panelInsertionInfo.Controls.Add(this.groupBoxRotation);
            this.panelInsertionInfo.Name = "panelInsertionInfo";
            // 
            // panelNameandBrowse
            // 
            resources.ApplyResources(this.panelNameandBrowse, "panelNameandBrowse");
            this.panelNameandBrowse.Controls.Add(this.comboBoxName);
            this.panelNameandBrowse.Controls.Add(this.buttonBrowse);
            this.panelNameandBrowse.Controls.Add(this.labelName);
            this.panelNameandBrowse.Name = "panelNameandBrowse";
            // 
            // SavedPathToolTip
            // 
            this.SavedPathToolTip.AutoPopDelay = 10000;
            this.SavedPathToolTip.InitialDelay = 500;
            this.SavedPathToolTip.ReshowDelay = 100;
            // 
            // FoundInToolTip
            // 
            this.FoundInToolTip.AutoPopDelay = 10000;
            this.FoundInToolTip.InitialDelay = 500;
            this.FoundInToolTip.ReshowDelay = 100;
            // 
            // labelContentMessage
            // 
            this.labelContentMessage.CausesValidation = false;
            this.labelContentMessage.FlatStyle = System.Windows.Forms.FlatStyle.System;
            resources.ApplyResources(this.labelContentMessage, "labelContentMessage");
            this.labelContentMessage.Name = "labelContentMessage";
            this.labelContentMessage.UseMnemonic = false;
            // 
            // MasterUnitsBtn
            // 
            resources.ApplyResources(this.MasterUnitsBtn, "MasterUnitsBtn");
            this.MasterUnitsBtn.Checked = true;
            this.MasterUnitsBtn.Name = "MasterUnitsBtn";
            this.MasterUnitsBtn.TabStop = true;
            this.MasterUnitsBtn.UseVisualStyleBackColor = true;
            this.MasterUnitsBtn.CheckedChanged += new System.EventHandler(this.MasterUnitsBtn_CheckedChanged);
            // 
            // SubUnitsBtn
            // 
            resources.ApplyResources(this.SubUnitsBtn, "SubUnitsBtn");
            this.SubUnitsBtn.Name = "SubUnitsBtn";
            this.SubUnitsBtn.TabStop = true;
            this.SubUnitsBtn.UseVisualStyleBackColor = true;
            // 
            // ConversionUnitsGroup
            // 
            this.ConversionUnitsGroup.Controls.Add(this.SubUnitsBtn);
            this.ConversionUnitsGroup.Controls.Add(this.MasterUnitsBtn);
            resources.ApplyResources(this.ConversionUnitsGroup, "ConversionUnitsGroup");
            this.ConversionUnitsGroup.Name = "ConversionUnitsGroup";
            this.ConversionUnitsGroup.TabStop = false;
            // 
            // panelDetailsInfo
            // 
            this.panelDetailsInfo.Controls.Add(this.labelSavedPath);
            this.panelDetailsInfo.Controls.Add(this.labelSavedPathText);
            this.panelDetailsInfo.Controls.Add(this.labelFoundIn);
            this.panelDetailsInfo.Controls.Add(this.labelFoundInText);
            resources.ApplyResources(this.panelDetailsInfo, "panelDetailsInfo");
            this.panelDetailsInfo.Name = "panelDetailsInfo";
            // 
            // AttachUnderlayDialog
            // 
            this.AcceptButton = this.btn_ok;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.btn_cancel;
            this.Controls.Add(this.panelDetailsInfo);
            this.Controls.Add(this.btn_detail);
            this.Controls.Add(this.labelContentMessage);
            this.Controls.Add(this.panelNameandBrowse);
            this.Controls.Add(this.sheetListBox);
            this.Controls.Add(this.btn_help);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.panelInsertionInfo);
            this.Controls.Add(this.labelListBox);
            this.Controls.Add(this.ConversionUnitsGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AttachUnderlayDialog";
            this.ShowInTaskbar = false;
            this.groupBoxInsertionPoint.ResumeLayout(false);
            this.groupBoxInsertionPoint.PerformLayout();
            this.groupBoxRotation.ResumeLayout(false);
            this.groupBoxRotation.PerformLayout();
            this.groupBoxScale.ResumeLayout(false);
            this.groupBoxScale.PerformLayout();
            this.groupBoxPathType.ResumeLayout(false);
            this.panelInsertionInfo.ResumeLayout(false);
            this.panelNameandBrowse.ResumeLayout(false);
            this.ConversionUnitsGroup.ResumeLayout(false);
            this.ConversionUnitsGroup.PerformLayout();
            this.panelDetailsInfo.ResumeLayout(false);
            this.panelDetailsInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Open the underlay file and collect its sheets (or models), reporting failures
        /// either in a message box or on the command line.
        /// </summary>
        public static UnderlaySheets GetSheets(string path, UnderlayHost host, UnderlayFileDescriptor desc, bool bThrowException, bool bDisplayMessageBox)
        {
            // Returns the sheets on success. On failure it reports the error and returns null,
            // unless bThrowException is set; in that case the original exception is rethrown after
            // the report.
            try
            {
                // The kind is judged from desc.DisplayName, not from path, so it reflects the
                // underlay kind being attached rather than the chosen file's extension.
                ValidateFileType.FileType fileType = ValidateFileType.GetFileTypeFromExt(desc.DisplayName);
                if (fileType == ValidateFileType.FileType.ekPdf || fileType == ValidateFileType.FileType.ekDwf)
                {
                    // the sheets keep the file open
                    UnderlayFile underlayFile = host.GetFile(path, null);
                    // A file with no items is turned into InvalidInput so it goes through the same
                    // reporting path as a file that cannot be opened.
                    if (null == underlayFile || 0 == underlayFile.Items.Count)
                        throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput);

                    // The UnderlayFile is handed over with its items and is not disposed here,
                    // because these sheets keep using it.
                    return new UnderlaySheets(underlayFile, underlayFile.Items);
                }

                // For other kinds the items are copied into an array before the using block
                // disposes the file, and the returned sheets are built from that copy alone.
                using (UnderlayFile itemsFile = host.GetFile(path, null))
                {
                    UnderlayItem[] items = new UnderlayItem[itemsFile.Items.Count];
                    itemsFile.Items.CopyTo(items, 0);
                    if (0 == items.Length)
                        throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput);

                    return new UnderlaySheets(items);
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions that are not runtime exceptions of the host leave acadEx null and are
                // treated as unknown errors below.
                Autodesk.AutoCAD.Runtime.Exception acadEx = ex as Autodesk.AutoCAD.Runtime.Exception;
                bool bShowInvalidFileDlg = false;
                string message = null;
                bool bKnownError = false;

                if (null != acadEx)
                {
                    // A status matched by number rather than by an ErrorStatus name gets a message
                    // made of the path, a blank line, then two strings loaded from the host's
                    // unmanaged resources.
                    if ((int)acadEx.ErrorStatus == 1203)
                    {
                        int secondLineId = 25726;
                        int firstLineId = 25728;
                        message = path + "\n\n"
                            + UnmanagedResource.LoadString(UnmanagedResource.AcadResourceHandle, firstLineId) + "\n"
                            + UnmanagedResource.LoadString(UnmanagedResource.AcadResourceHandle, secondLineId);
                        bKnownError = true;
                    }
                    else if (acadEx.ErrorStatus == ErrorStatus.FileNotFound)
                    {
                        // ERR_FILENOTFOUND is a format string that takes the path as argument 0.
                        message = string.Format(LocalResources.GetString("ERR_FILENOTFOUND"), path);
                        bKnownError = true;
                    }
                    else if (acadEx.ErrorStatus == ErrorStatus.InvalidDwgVersion)
                    {
                        message = LocalResources.GetString("ERR_DGNVERSION");
                        bKnownError = true;
                    }
                    else if (acadEx.ErrorStatus == ErrorStatus.FileAccessErr)
                    {
                        message = LocalResources.GetString("ERR_FILEACCESS");
                        bKnownError = true;
                    }
                }

                // Unknown errors show the generic invalid file task dialog in message box mode, or
                // a generic command line message otherwise.
                if (!bKnownError)
                {
                    if (bDisplayMessageBox)
                        bShowInvalidFileDlg = true;
                    else
                        message = LocalResources.GetString("ERR_CANTOPENUNDERLAY_CMDLINE");
                }

                // In message box mode the title is IDS_ATTACHDIALOGTITLE formatted with the
                // display name; otherwise the message goes to the active document's command line
                // with a trailing newline.
                if (bDisplayMessageBox)
                {
                    if (bShowInvalidFileDlg)
                        Commands.ShowInvalidFileTaskDlg(Commands.CurrentCmdFileType);
                    else
                        MessageBox.Show(message,
                            string.Format(LocalResources.GetString("IDS_ATTACHDIALOGTITLE"), desc.DisplayName),
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(message + "\n");
                }

                // A bare throw keeps the original exception and its stack trace.
                if (bThrowException)
                    throw;
            }

            // Reached only when an exception was caught and not rethrown.
            return null;
        }

        /// <summary>
        /// Expects the caller to hold a transaction open on the active document while the dialog is
        /// shown. Every database read and write in this class goes through it, so whether the
        /// definitions added here persist depends on whether the caller commits that transaction.
        /// </summary>
        private Autodesk.AutoCAD.DatabaseServices.Transaction TopTransaction
        {
            get
            {
                Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application
                    .DocumentManager.MdiActiveDocument.Database;
                return db.TransactionManager.TopTransaction;
            }
        }

        #region constructor
        /// <summary>
        /// constructor used when add underlay
        /// </summary>
        public AttachUnderlayDialog(string file, UnderlayHost host, UnderlaySheets sheets, UnderlayFileDescriptor desc)
        {
            m_IncomingFile = file;
            m_host = host;
            m_IncomingSheets = sheets;
            m_underlayFileDesc = desc;
            // A definition type other than the three checked below leaves m_FileType at ekUnknow,
            // and UpdateSheetListBox then shows an empty list.
            m_underlayDefType = desc.DefinitionType;

            if (m_underlayDefType == typeof(DwfDefinition))
                m_FileType = ValidateFileType.FileType.ekDwf;
            else if (m_underlayDefType == typeof(PdfDefinition))
                m_FileType = ValidateFileType.FileType.ekPdf;
            else if (m_underlayDefType == typeof(DgnDefinition))
                m_FileType = ValidateFileType.FileType.ekDgn;

            m_existingUnderlayDefs = new List<string>();
            m_SelectedSheetsKeys = new List<string>();

            m_bOldUseMasterUnits = true;
            
            m_helpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
            // Topic and prefix derive from the display name; for example, a display name of DGN
            // gives the topic DGNATTACHDIALOG and the prefix DGNA.
            m_helpProvider.HelpTopic = desc.DisplayName + "ATTACHDIALOG";
            m_helpProvider.HelpPrefix = desc.DisplayName + "A";

            InitializeComponent();

            // Registration must follow InitializeComponent, because the controls are created
            // there.
            m_helpProvider.Add(comboBoxName, HIDC_UNDERLAYATTACH_NAMECOMBOBOX);
            m_helpProvider.Add(comboBoxPathType, HIDC_UNDERLAYATTACH_PATHTYPECOMBOBOX);
            m_helpProvider.Add(sheetListBox, HIDC_UNDERLAYATTACH_ITEMSLISTBOX);
            m_helpProvider.Add(labelFoundIn, HIDC_UNDERLAYATTACH_FOUNDINPATHLABEL);
            m_helpProvider.Add(labelSavedPath, HIDC_UNDERLAYATTACH_SAVEDPATHLABEL);
            m_helpProvider.Add(groupBoxInsertionPoint, HIDC_UNDERLAYATTACH_POSITIONGROUP);
            m_helpProvider.Add(groupBoxScale, HIDC_UNDERLAYATTACH_SCALEGROUP);
            m_helpProvider.Add(groupBoxRotation, HIDC_UNDERLAYATTACH_ROTATIONGROUP);
            m_helpProvider.Add(textBoxXpos, HIDC_UNDERLAYATTACH_POSITIONXTEXT);
            m_helpProvider.Add(textBoxYpos, HIDC_UNDERLAYATTACH_POSITIONYTEXT);
            m_helpProvider.Add(textBoxZpos, HIDC_UNDERLAYATTACH_POSITIONZTEXT);
            m_helpProvider.Add(groupBoxPathType, HIDC_UNDERLAYATTACH_PATHTYPEGROUP);
            m_helpProvider.Add(checkBoxSpecifyScale, HIDC_UNDERLAYATTACH_SCALECHECKBOX);
            m_helpProvider.Add(checkBoxSpecifyInsertionPt, HIDC_UNDERLAYATTACH_POSITIONCHECKBOX);
            m_helpProvider.Add(checkBoxSpecifyRotation, HIDC_UNDERLAYATTACH_ROTATIONCHECKBOX);
            m_helpProvider.Add(buttonBrowse, HIDC_UNDERLAYATTACH_BTNBROWSE);
            m_helpProvider.Add(textBoxScale, HIDC_UNDERLAYATTACH_SCALETEXT);
            m_helpProvider.Add(textBoxRotation, HIDC_UNDERLAYATTACH_ROTAITONTEXT);
            m_helpProvider.Add(MasterUnitsBtn, HIDC_UNDERLAYATTACH_MASTERUNITS);
            m_helpProvider.Add(SubUnitsBtn, HIDC_UNDERLAYATTACH_SUBUNITS);
            m_helpProvider.Add(btn_ok, Autodesk.AutoCAD.Internal.Forms.HelpProvider.HIDOK);
            m_helpProvider.Add(btn_cancel, Autodesk.AutoCAD.Internal.Forms.HelpProvider.HIDCANCEL);
            m_helpProvider.Add(btn_help, Autodesk.AutoCAD.Internal.Forms.HelpProvider.HIDHELP);

            // Only DWF lists get per-sheet tooltips, which share the help provider's ToolTip.
            if (ValidateFileType.FileType.ekDwf == m_FileType)
            {
                sheetListBox.ToolTipEnable = true;
                sheetListBox.Tooltip = m_helpProvider.ToolTip;
            }

            Text = string.Format(LocalResources.GetString("IDS_ATTACHDIALOGTITLE"), desc.DisplayName);
            // The resource key is built from the display name, for example IDS_PDFLISTBOXLABEL for
            // a display name of PDF.
            labelListBox.Text = LocalResources.GetString(string.Format("IDS_{0}LISTBOXLABEL", desc.DisplayName));
            labelContentMessage.Text = LocalResources.GetString("IDS_MIXEDCONTENT");
        }
        #endregion
        
        protected override void OnLoad(EventArgs e)
        {
            // though we will set initial state in OnLoad(), we still need to temporarily set this dalog to no message state
            // otherwise conflicts with command line due to UpdateFilePathLabels() can not find their matching file
            m_bDisplayMessages = false;

            // fill data into Name/Path combobox

            ArrayList fileInfoList = new ArrayList();

            // Every object read or added below belongs to the caller's transaction.
            Autodesk.AutoCAD.DatabaseServices.Transaction tr = TopTransaction;

            // Not created here, so a drawing without definitions of this type gets the dictionary
            // only once a new key has been granted below.
            DBDictionary dic = GetUnderlayDefDict(false, OpenMode.ForWrite);
            if (null != dic)
            {
                foreach (DBDictionaryEntry de in dic)
                {
                    System.Collections.DictionaryEntry o = (System.Collections.DictionaryEntry)de;
                    UnderlayDefinition underlayDef = (UnderlayDefinition)tr.GetObject((ObjectId)o.Value, OpenMode.ForRead);
                    if (m_underlayDefType.IsAssignableFrom(underlayDef.GetType()))
                    {
                        // Only loaded definitions are offered in the combo, with their resolved
                        // file name, but every matching key, loaded or not, is recorded so the new
                        // key cannot collide with it.
                        if (underlayDef.Loaded)
                        {
                            UnderlayFileInfo fileInfo = new UnderlayFileInfo(underlayDef.ActiveFileName, (string)o.Key, m_FileType);
                            fileInfoList.Add(fileInfo);
                        }

                        string key = (string)o.Key;
                        m_existingUnderlayDefs.Add(key);
                    }
                }
            }

            // add new entry
            UnderlayFileInfo newfileInfo = null;
            // fileInfoList holds only the loaded definitions; GetUniqueKey also tests the new key
            // against the keys of the unloaded ones.
            newfileInfo = new UnderlayFileInfo(m_IncomingFile, 
                GetUniqueKey(m_IncomingFile, fileInfoList), m_FileType, m_IncomingSheets);
            // IncomingPath marks this entry as the newly chosen file; updatePathToType prefers it
            // over the definition's resolved name for the full path.
            newfileInfo.IncomingPath = m_IncomingFile;

            // A null key means the user cancelled the key dialog; no definition is added and the
            // combo lists only existing loaded files.
            if (null != newfileInfo.Key)
            {
                if (null == dic)
                {
                    dic = GetUnderlayDefDict(true, OpenMode.ForWrite);
                }

                // Instantiated from the definition type, so the same code serves each underlay
                // kind.
                UnderlayDefinition newUnderlay = (UnderlayDefinition)Activator.CreateInstance(m_underlayDefType);
                newUnderlay.SourceFileName = m_IncomingFile;

                // The entry is added to the dictionary and loaded before the transaction takes
                // ownership; the new file becomes the combo's first item.
                dic.SetAt(newfileInfo.Key, newUnderlay);
                newUnderlay.Load(null);
                tr.AddNewlyCreatedDBObject(newUnderlay, true);

                // add it to the file list and bind it to combox
                fileInfoList.Insert(0, newfileInfo);
                m_IncomingKey = newfileInfo.Key;
            }

            // This is set before the DataSource, so the resulting updatePathToType call sees no
            // selection and only sets ValueMember to FullPath, changing no definition.
            comboBoxPathType.SelectedIndex = Convert.ToInt32(PathTypes.FullPath);
            // Binding a non-empty list selects its first item and raises
            // comboBoxName_SelectedIndexChanged, which fills the labels and the sheet list.
            comboBoxName.DataSource = fileInfoList;
            comboBoxName.DisplayMember = "Key";

            //Update the inserforn dialog fields
            //with the current values
            comboBoxName.SelectedIndex = 0;
            // Each box's default text from the resources is passed through the leave handler so it
            // appears in the drawing's current angle or distance format before the user edits it.
            textBox_Leave(textBoxRotation, new EventArgs());
            textBox_Leave(textBoxScale, new EventArgs());
            textBox_Leave(textBoxXpos, new EventArgs());
            textBox_Leave(textBoxYpos, new EventArgs());
            textBox_Leave(textBoxZpos, new EventArgs());

            // Enabled only after the programmatic selections above, so a relative path failure
            // while loading falls back without the ERR_RELPATH message box.
            m_bDisplayMessages = true;

            // start with the details collapsed
            m_bShowDetails = true;
            // Because m_bShowDetails is forced to true, the click handler shrinks the form by the
            // details panel height and leaves the flag false.
            btn_detail_Click(null, null);

            base.OnLoad(e);
        }

        public void SetInitialState(UnderlayAttachDlgSettings settings)
        {
            // Setting Checked raises checkBox_CheckedChanged only when the value actually changes,
            // which toggles the matching text boxes.
            checkBoxSpecifyScale.Checked = settings.ScaleCheck;
            checkBoxSpecifyRotation.Checked = settings.RotationCheck;
            checkBoxSpecifyInsertionPt.Checked = settings.InsertionCheck;

            // With file controls disabled, the path type is fixed to relative without the named
            // drawing check below.
            m_bDisableFileCtrls = settings.DisableFileControls;

            // reference type file for detach won't have any file ctrls
            if (m_bDisableFileCtrls)
            {
                comboBoxName.Enabled = false;
                buttonBrowse.Enabled = false;
                comboBoxPathType.Enabled = false;
                comboBoxPathType.SelectedIndex = Convert.ToInt32(PathTypes.RelativePath);
                return;
            }

            // The stored index is reused unless it asks for a relative path in a drawing that has
            // never been named; DWGTITLED is 1 only for a named drawing, so a value of 0 falls
            // back to full path.
            int pathTypeIndex = settings.PathTypeIndex;

            // make sure drawing had been saved first
            if (pathTypeIndex == Convert.ToInt32(PathTypes.RelativePath))
            {
                bool bDrawingSaved = (1 == (Int16)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGTITLED"));
                if (!bDrawingSaved)
                    pathTypeIndex = Convert.ToInt32(PathTypes.FullPath);
            }

            // Changing the index raises updatePathToType, which applies the type to the selected
            // entry.
            comboBoxPathType.SelectedIndex = pathTypeIndex;
        }
        private void comboBoxName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Repeated notifications for the same index are skipped; m_lastSelectedIndex is reset
            // to -1 wherever a refresh must be forced.
            if (m_lastSelectedIndex == comboBoxName.SelectedIndex)
                return;

            // Labels are refreshed first, even when the selected entry later turns out to be
            // invalid.
            UpdateFilePathLabels();

            try
            {
                if (null != comboBoxName.SelectedItem)
                {
                    string fullPath = ((UnderlayFileInfo)comboBoxName.SelectedItem).FullPath;

                    if (null != fullPath)
                    {
                        // Reads the sheets stored on the selected entry; a null result removes
                        // that entry's definition from the dictionary below and leaves the list
                        // box empty.
                        UnderlaySheets sheets = GetCurrentSheets();
                        if (null == sheets)
                        {
                            // remove temporarily added def for incoming sheet
                            DBDictionary dic = GetUnderlayDefDict(false, OpenMode.ForWrite);
                            if (null != dic)
                            {
                                string key = ((UnderlayFileInfo)comboBoxName.SelectedItem).Key;
                                if (dic.Contains(key))
                                    dic.Remove(key);
                            }
                        }

                        // The index is cached only on success, so an entry that failed is
                        // processed again the next time it is selected.
                        m_lastSelectedIndex = comboBoxName.SelectedIndex;

                        UpdateSheetListBox(sheets);
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                // With one entry or none left there is nothing else to show, so the dialog closes.
                if (comboBoxName.Items.Count <= 1)
                {
                    Close();
                    return;
                }

                //reset listbox
                UpdateSheetListBox(null);

                // Reset so that the reselection below is not skipped by the cache check.
                m_lastSelectedIndex = -1;
                //remove the invalid item (from the bound list: a data-bound combo's Items cannot change)
                if (-1 != comboBoxName.SelectedIndex)
                {
                    // Rebinding a copy without the failing entry and then selecting index 0
                    // re-enters this handler for the next entry; a failure there removes that
                    // entry too, until one works or only one remains.
                    ArrayList fileInfoList = new ArrayList((ArrayList)comboBoxName.DataSource);
                    fileInfoList.RemoveAt(comboBoxName.SelectedIndex);
                    comboBoxName.DataSource = fileInfoList;
                }
                comboBoxName.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Update info displayed as "Save In" and "Found In"
        /// </summary>
        private void UpdateFilePathLabels()
        {
            // Does nothing without a selection, so the labels keep their old text while the combo
            // is empty.
            if (comboBoxName.SelectedIndex >= 0)
            {
                // Cleared first because AddEllipsedText appends to the label's existing text.
                labelSavedPathText.Text = "";
                labelFoundInText.Text = "";

                // SelectedValue follows ValueMember, so the saved path shows the full, relative or
                // bare form chosen by the path type.
                bool textTruncated = AddEllipsedText(labelSavedPathText, (string)comboBoxName.SelectedValue);
                if (textTruncated)
                {
                    SavedPathToolTip.SetToolTip(labelSavedPathText, (string)comboBoxName.SelectedValue);
                    SavedPathToolTip.Active = true;
                }
                else
                    SavedPathToolTip.Active = false;

                // Stays empty when the definition is missing or not loaded, which blanks the
                // found-in label.
                string actualFilePath = "";
                string key = ((UnderlayFileInfo)comboBoxName.SelectedItem).Key;

                Autodesk.AutoCAD.DatabaseServices.Transaction tr = TopTransaction;
                DBDictionary dic = GetUnderlayDefDict(false, OpenMode.ForRead);

                if (null != dic && dic.Contains(key))
                {
                    ObjectId underlayDefId = dic.GetAt(key);

                    UnderlayDefinition underlayDef = (UnderlayDefinition)tr.GetObject(underlayDefId, OpenMode.ForRead);

                    if (underlayDef.Loaded)
                    {
                        actualFilePath = underlayDef.ActiveFileName;
                    }
                }

                textTruncated = AddEllipsedText(labelFoundInText, actualFilePath);
                if (textTruncated)
                {
                    FoundInToolTip.SetToolTip(labelFoundInText, actualFilePath);
                    FoundInToolTip.Active = true;
                }
                else
                    FoundInToolTip.Active = false;
            }
        }
        /// <summary>
        /// If sheets is valid, fill the listbox with sub-items, otherwise clear the list box.
        /// </summary>
        private void UpdateSheetListBox(UnderlaySheets sheets)
        {
            if (null != sheets)
            {
                switch (m_FileType)
                {
                    case ValidateFileType.FileType.ekDwf:
                    case ValidateFileType.FileType.ekPdf:
                        {
                            // DWF and PDF lists show thumbnails; the first time, the list grows to
                            // one full thumbnail height plus a scroll bar width.
                            sheetListBox.SetDataSource(SheetsListBox.ShowModes.ekThumbnail, sheets);

                            if (m_bSheetListBoxFirstShow)
                            {
                                sheetListBox.Height = SheetsListBox.LBFullSize.Height
                                    + SheetsListBox.ScrollWidth;
                                m_bSheetListBoxFirstShow = false;
                            }
                        }
                        break;
                    case ValidateFileType.FileType.ekDgn:
                        {
                            // the following section is used to slide dialog at the first time user switch to other file
                            // after the dialog is first popped up.
                            if (m_bSheetListBoxFirstShow)
                            {
                                // This branch runs once per dialog, so the units group stays
                                // visible for later files.
                                ConversionUnitsGroup.Visible = true;

                                // reserve some space for display message for instancing a sub layer
                                // when user select it and restore it to normal when user deselect it
                                labelContentMessage.Visible = false;
                                // The list box is stretched down to the hidden message label's
                                // bottom; SheetListBox_SelectedIndexChanged shrinks it back when
                                // partial content needs the label.
                                sheetListBox.Height = sheetListBox.Height +
                                    (labelContentMessage.Bottom - sheetListBox.Bottom);

                                m_bSheetListBoxFirstShow = false;
                            }

                            sheetListBox.SetDataSource(SheetsListBox.ShowModes.ekText, sheets);
                        }
                        break;
                    // Unknown file types get an empty list even when sheets were passed.
                    default:
                        sheetListBox.SetDataSource(SheetsListBox.ShowModes.ekText, null);
                        break;
                }
            }
            else
            {
                sheetListBox.SetDataSource(SheetsListBox.ShowModes.ekText, null);
            }

            sheetListBox.Refresh();
        }
        private void updatePathToType()
        {
            // Either the definition or the entry can be null, for example while OnLoad sets the
            // path type before binding; then only ValueMember changes.
            UnderlayDefinition underlayDef = GetSelectedUnderlay();

            UnderlayFileInfo fileInfo = comboBoxName.SelectedItem as UnderlayFileInfo;

            string newPath = null;

            switch ((PathTypes)comboBoxPathType.SelectedIndex)
            {
                case PathTypes.FullPath:
                    {
                        // For the incoming entry, the path it was opened from wins over the
                        // definition's resolved file name.
                        comboBoxName.ValueMember = "FullPath";
                        if (null != fileInfo && null != underlayDef)
                        {
                            // check xref path for external reference.
                            if (fileInfo.IncomingPath != null)
                                newPath = fileInfo.IncomingPath;
                            else
                                newPath = underlayDef.ActiveFileName;
                        }
                    }
                    break;
                case PathTypes.RelativePath:
                    {
                        // make sure the drawing had been saved first
                        bool bDrawingSaved = (1 == (Int16)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGTITLED"));
                        if (bDrawingSaved)
                        {
                            comboBoxName.ValueMember = "RelPath";

                            // A null SelectedValue after switching to RelPath means the entry
                            // offers no relative form.
                            if (null == comboBoxName.SelectedValue)
                            {
                                // Setting the index re-enters this method through
                                // comboBoxPathType_SelectedIndexChanged, which applies the full
                                // path, so this call returns right after to avoid a second update.
                                comboBoxPathType.SelectedIndex = Convert.ToInt32(PathTypes.FullPath);
                                if (m_bDisplayMessages)
                                    MessageBox.Show(LocalResources.GetString("ERR_RELPATH"),
                                        string.Format(LocalResources.GetString("IDS_ATTACHDIALOGTITLE"), m_underlayFileDesc.DisplayName),
                                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                return;
                            }

                            if (null != fileInfo)
                                newPath = fileInfo.RelPath;
                        }
                        else
                        {
                            // In an unnamed drawing the previous ValueMember decides the fallback:
                            // full path stays full and any other goes to no path; these warnings
                            // are shown whatever m_bDisplayMessages holds.
                            if (comboBoxName.ValueMember == "FullPath")
                            {
                                comboBoxPathType.SelectedIndex = Convert.ToInt32(PathTypes.FullPath);
                                MessageBox.Show(string.Format(LocalResources.GetString("ERR_DRAWINGNOTSAVE_FULLPATH"), m_underlayFileDesc.DisplayName),
                                    string.Format(LocalResources.GetString("IDS_ATTACHDIALOGTITLE"), m_underlayFileDesc.DisplayName),
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                return;
                            }
                            else
                            {
                                comboBoxPathType.SelectedIndex = Convert.ToInt32(PathTypes.NoPath);
                                MessageBox.Show(string.Format(LocalResources.GetString("ERR_DRAWINGNOTSAVE_NOPATH"), m_underlayFileDesc.DisplayName),
                                    string.Format(LocalResources.GetString("IDS_ATTACHDIALOGTITLE"), m_underlayFileDesc.DisplayName),
                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                return;
                            }
                        }
                    }
                    break;
                case PathTypes.NoPath:
                    {
                        // The bare file form drops the folder from the stored path.
                        comboBoxName.ValueMember = "NoPath";

                        if (null != fileInfo)
                            newPath = fileInfo.NoPath;
                    }
                    break;
            }

            // only modify this underlay definition object if
            // the newPath is different from the old one or
            // if this is a new underlay reference object
            if (null != newPath && null != underlayDef)
                updatePath(underlayDef, newPath);

            // refresh combo data
            comboBoxName.Refresh();
            // The labels read SelectedValue and the definition, so they are refreshed after both
            // have changed.
            UpdateFilePathLabels();
        }
        private static void updatePath(UnderlayDefinition underlayDef, string newPath)
        {
            // Returns without change on a null definition or a null path.
            if (null == underlayDef || null == newPath)
                return;

            // record the original underlayDef states
            bool bOldUpgradestate = false;
            // A definition opened for read is upgraded for the write and downgraded afterwards, so
            // the caller's open mode is kept.
            if (!underlayDef.IsWriteEnabled)
            {
                underlayDef.UpgradeOpen();
                bOldUpgradestate = true;
            }

            UnderlayItem outputItem = underlayDef.UnderlayItem;
            string outputResolvedPath = underlayDef.ActiveFileName;
            // Only the stored path changes; the resolved file name and the underlay item are read
            // back from the definition and passed through unchanged.
            underlayDef.SetUnderlayItem(newPath, outputResolvedPath, outputItem);

            // if changed the state, then change it back 
            if (bOldUpgradestate)
                underlayDef.DowngradeOpen();
        }
        /// <summary>
        /// truncate text and add ellipseis to fit lable
        /// </summary>
        private static bool AddEllipsedText(Label label, string text)
        {
            // DrawText with ModifyString rewrites the string it is given, so a separate copy is
            // made through StringBuilder, leaving text untouched for the comparison at the end.
            StringBuilder tmpString = new StringBuilder(text);

            string labelText = tmpString.ToString();

            // The label's current text is measured, and the drawing rectangle is narrowed by that
            // width on each side to leave room for it when the result is appended.
            Size sizeSeperator = TextRenderer.MeasureText(label.Text, label.Font);

            Rectangle rcTmp = label.ClientRectangle;
            rcTmp.Inflate(-sizeSeperator.Width, 0);

            // PathEllipsis shortens the middle of a path to fit rcTmp; for example,
            // C:\a\b\c\file.dwf may become C:\a\...\file.dwf.
            TextRenderer.DrawText(Graphics.FromHwnd(label.Handle), labelText, 
                label.Font,
                rcTmp, System.Drawing.Color.Black, 
                TextFormatFlags.ModifyString | TextFormatFlags.PathEllipsis);

            // Appended rather than assigned, so any text set before the call stays in front.
            label.Text += labelText;

            // since labelText has been modified as trunced, we still 
            // need to return this value.
            return labelText != text;
        }


        #region Check the data entry in points dialog box.
        /// <summary>
        /// Parses the box text with the drawing's unit settings and writes it back in canonical
        /// form; on a parse error it restores the designer's default text, warns, and puts focus
        /// back in the box.
        /// </summary>
        private void textBox_Leave(object sender, System.EventArgs e)
        {
            // Validate the point entered in any text box.
            TextBox textBox = (TextBox)sender;

            try
            {
                if (textBox == textBoxRotation)
                {
                    // Rotation uses angle conversion; every other box uses distance conversion.
                    double dAngle = Converter.StringToAngle(textBox.Text);
                    textBox.Text = Converter.AngleToString(dAngle);
                }
                else
                {
                    double dDistance = Converter.StringToDistance(textBox.Text);
                    // Negative scales are clamped, so -2 becomes 0.
                    if (textBox == textBoxScale && dDistance < 0.0)
                        dDistance = 0.0;


                    // Scale is always written as a decimal with precision -1, whatever the
                    // drawing's linear unit format; X, Y and Z use the current distance format.
                    if (textBox == textBoxScale)
                        textBox.Text = Converter.DistanceToString(dDistance, DistanceUnitFormat.Decimal, -1);
                    else
                        textBox.Text = Converter.DistanceToString(dDistance);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                // Defaults come from this form's resources, the same ones InitializeComponent
                // applied.
                ResourceManager resourceManager = new ResourceManager(typeof(AttachUnderlayDialog));
                string displayStr = "";
                string resultStr = "";

                if (textBox == textBoxRotation)
                {
                    resultStr = resourceManager.GetString("textBoxRotation.Text");
                    displayStr = LocalResources.GetString("ERR_INVALIDROTATION");
                }
                else if (textBox == textBoxScale)
                {
                    resultStr = resourceManager.GetString("textBoxScale.Text");
                    displayStr = LocalResources.GetString("ERR_INVALIDSCALE");
                }
                else if (textBox == textBoxXpos
                    || textBox == textBoxYpos
                    || textBox == textBoxZpos)
                {
                    // All three coordinate boxes fall back to the X box's default text.
                    resultStr = resourceManager.GetString("textBoxXpos.Text");
                    displayStr = LocalResources.GetString("ERR_INVALIDINSERTION");
                }

                MessageBox.Show(this, displayStr, HostApplicationServices.Current.Product, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                textBox.Text = resultStr;
                // Focus returns to the box so the user corrects the value before moving on.
                textBox.Focus();
            }
        }
        #endregion
        // This function is called when user presses F1.
        private void AttachUnderlayDialog_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F1)
                m_helpProvider.InvokeHelp();
        }
        /// <summary>
        /// Builds a dictionary key from the file name and returns it when it is free; otherwise it
        /// proposes a numbered variant through a dialog, and it returns null when the user cancels.
        /// </summary>
        private string GetUniqueKey(string file, ArrayList undInfos)
        {
            bool bFound = false;
            // The sheet key separator is removed so a main key cannot contain it; btn_ok_Click
            // later cuts keys at that separator.
            string key = Path.GetFileNameWithoutExtension(file).Replace // get rid of separator charactor
                (LocalResources.GetString("IDS_SHEETKEYSEPARATOR"), "");
            // RepairSymbolName turns the text into a valid symbol name before any comparison.
            key = SymbolUtilityServices.RepairSymbolName(key, false);
            while (!bFound)
            {
                UnderlayFileInfo fileInfo = new UnderlayFileInfo
                    (file, key, m_FileType);
                // Relies on UnderlayFileInfo equality and on the keys of all existing definitions.
                // Whatever they compare decides what counts as a duplicate.
                if (!undInfos.Contains(fileInfo) && !m_existingUnderlayDefs.Contains(key))
                    return key;

                // Suffixes count up from 1 on the current key: with plan and plan_1 taken, plan_2
                // is proposed.
                int nIndex = 0;
                string baseKey = key;

                do
                {
                    nIndex += 1;

                    key = baseKey + "_" + nIndex;
                    fileInfo = new UnderlayFileInfo
                        (file, key, m_FileType);
                }
                while (undInfos.Contains(fileInfo) || m_existingUnderlayDefs.Contains(key));

                // OK takes the user's key, which the loop checks again; any result other than OK
                // or Cancel keeps the free proposed key, which the next pass accepts.
                using (AttachNewKeyDialog dlg = new AttachNewKeyDialog(key, file, m_underlayFileDesc.DisplayName))
                {
                    DialogResult result = ApplicationServices.Application.ShowModalDialog(this, dlg);
                    if (DialogResult.Cancel == result)
                        return null;
                    if (DialogResult.OK == result)
                        key = dlg.Key;
                }
            }
            return null;
        }

        private void comboBoxPathType_SelectedIndexChanged(object sender, EventArgs e)
        {
            updatePathToType();
        }

        private void checkBox_CheckedChanged(object sender, System.EventArgs e)
        {
            // Boxes are told apart by Name. Each change flips ReadOnly and Enabled of the matching
            // text boxes instead of deriving them from Checked, so they stay in step only while
            // every check change goes through this handler.
            CheckBox box = (CheckBox)sender;
            if (box.Name == checkBoxSpecifyInsertionPt.Name)
            {
                textBoxXpos.ReadOnly = !textBoxXpos.ReadOnly;
                textBoxYpos.ReadOnly = !textBoxYpos.ReadOnly;
                textBoxZpos.ReadOnly = !textBoxZpos.ReadOnly;
                textBoxXpos.Enabled = !textBoxXpos.Enabled;
                textBoxYpos.Enabled = !textBoxYpos.Enabled;
                textBoxZpos.Enabled = !textBoxZpos.Enabled;
            }
            else if (box.Name == checkBoxSpecifyRotation.Name)
            {
                textBoxRotation.ReadOnly = !textBoxRotation.ReadOnly;
                textBoxRotation.Enabled = !textBoxRotation.Enabled;
            }
            else if (box.Name == checkBoxSpecifyScale.Name)
            {
                textBoxScale.ReadOnly = !textBoxScale.ReadOnly;
                textBoxScale.Enabled = !textBoxScale.Enabled;
            }
        }
        private void SheetListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Acts only on a real selection in text mode, which only DGN lists use.
            if (sheetListBox.ShowMode != SheetsListBox.ShowModes.ekText
                || -1 == sheetListBox.SelectedIndex
                || null == sheetListBox.SelectedItem)
                return;

            if (ValidateFileType.FileType.ekDgn != m_FileType)
                return;

            // The drawing's INSUNITS value is the target unit for the scale.
            UnitsValue defaultUnit = Autodesk.AutoCAD.ApplicationServices.Core.Application.
                    DocumentManager.MdiActiveDocument.Database.Insunits;
            UnderlaySheets sheets = GetCurrentSheets();
            if (null == sheets)
                return;

            // DgnItemChangeHelper runs before the new sheet's scale and message are applied.
            DgnItemChangeHelper();

            UnderlayItem newSheet = sheets[sheetListBox.SelectedIndex];
            UnitsValue sheetUnit = newSheet.Units;
            // A sheet without units takes the drawing's unit, which gives a factor of 1.
            if (sheetUnit == UnitsValue.Undefined)
                sheetUnit = defaultUnit;

            // For example, a sheet in millimeters inserted into a drawing in meters gives 0.001;
            // an undefined drawing unit always gives 1.
            double scale = defaultUnit == UnitsValue.Undefined ? 1.0 :
                Autodesk.AutoCAD.DatabaseServices.UnitsConverter.GetConversionFactor(
                    sheetUnit, defaultUnit);

            textBoxScale.Text = Converter.DistanceToString(scale, DistanceUnitFormat.Decimal, -1);

            // The content message is shown only for a sheet that uses partial content, and the
            // list height is adjusted only when visibility actually changes.
            if (newSheet.UsingPartialContent)
            {
                if (!labelContentMessage.Visible)
                {
                    labelContentMessage.Visible = true;

                    // from labelContentMessage's top to sheetListBox's top
                    sheetListBox.Height = labelContentMessage.Top -
                        sheetListBox.Top;
                }
            }
            else
            {
                if (labelContentMessage.Visible)
                {
                    labelContentMessage.Visible = false;

                    // Grows back by the distance to the label's bottom, less 10 pixels.
                    sheetListBox.Height = sheetListBox.Height +
                        (labelContentMessage.Bottom - sheetListBox.Bottom - 10);
                }
            }

            // only one is selected
            for (int i = 0; i < sheetListBox.SheetsSelectionStates.Length; i++)
                sheetListBox.SheetsSelectionStates[i] = false;
            // Only the clicked sheet stays marked, because btn_ok_Click creates a definition for
            // every marked entry.
            sheetListBox.SheetsSelectionStates[sheetListBox.SelectedIndex] = true;
        }
        private void MasterUnitsBtn_CheckedChanged(object sender, System.EventArgs e)
        {
            // Ignored while the units group is disabled.
            if (ConversionUnitsGroup.Enabled)
            {
                UnderlaySheets sheets = GetCurrentSheets();
                if (null == sheets)
                    return;

                // SetUnitsInCurrentDefAndItem runs before the scale is recomputed.
                SetUnitsInCurrentDefAndItem();

                UnitsValue defaultUnit = Autodesk.AutoCAD.ApplicationServices.Core.Application.
                    DocumentManager.MdiActiveDocument.Database.Insunits;
                // With undefined drawing units the scale box is left as it is, unlike
                // SheetListBox_SelectedIndexChanged, which writes 1 in that case.
                if (defaultUnit != UnitsValue.Undefined)
                {
                    // Uses the list's current selection, and computes the scale factor by the same
                    // rule as a sheet change.
                    UnitsValue sheetUnit = sheets[sheetListBox.SelectedIndex].Units;
                    if (sheetUnit == UnitsValue.Undefined)
                        sheetUnit = defaultUnit;
                    double scale = Autodesk.AutoCAD.DatabaseServices.UnitsConverter.GetConversionFactor(
                        sheetUnit, defaultUnit);
                    textBoxScale.Text = Converter.DistanceToString(scale, DistanceUnitFormat.Decimal, -1);

                }
            }
        }
        private void buttonBrowse_Click(object sender, System.EventArgs e)
        {
            try
            {
                short nFileDiaSetting;
                // FILEDIA is forced to 1 so a file dialog opens instead of a command line prompt;
                // the saved value is restored afterwards.
                nFileDiaSetting = (short)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("FILEDIA");
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("FILEDIA", (short)1);

                UnderlaySheets sheets = null;
                string newPath = null;

                // Copied locally because SelectFileDialog takes it by ref.
                ValidateFileType.FileType fileType = m_FileType;

                // ask again until a valid file is chosen or the user cancels
                while (null == sheets)
                {
                    string[] fileList = Commands.SelectFileDialog(false, ref fileType);
                    // An empty or cancelled choice ends the loop with sheets still null, so
                    // nothing changes.
                    if (null == fileList || 0 >= fileList.Length)
                        break;

                    newPath = fileList[0];

                    // Picking the file that is already attached also ends the loop without change.
                    if (null == newPath || newPath == m_IncomingFile)
                        break;

                    // Message box mode without rethrow: a bad file is reported and the file dialog
                    // opens again.
                    sheets = GetSheets(newPath, m_host, m_underlayFileDesc, false, true);
                }

                if (null != sheets)
                    ReplaceCurrentUnderlayWith(newPath, sheets);

                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("FILEDIA", nFileDiaSetting);
            }
            catch (System.Exception)
            {
            }
        }
        void ReplaceCurrentUnderlayWith(string replace, UnderlaySheets sheets)
        {
            // if no change, nothing to do
            if (replace == m_IncomingFile)
                return;

            // save current items
            string oldPath = m_IncomingFile;
            // The old entry is matched on both path and key, so existing definitions of the same
            // file stay listed.
            string oldKey = m_IncomingKey;

            // add items to bind with ComboBox
            m_IncomingFile = replace;
            ArrayList fileInfoList = new ArrayList();
            foreach (UnderlayFileInfo fileInfo in comboBoxName.Items)
            {
                // we will add it to the new item list if it is not 
                // the original item
                if (fileInfo.FullPath != oldPath || fileInfo.Key != oldKey)
                {
                    fileInfoList.Add(fileInfo);
                }
            }

            // add new entry
            if (null != m_IncomingFile)
            {
                UnderlayFileInfo newfileInfo = null;
                // The new key is checked against the remaining list and m_existingUnderlayDefs, so
                // the old incoming key is free to be reused.
                newfileInfo = new UnderlayFileInfo(
                    m_IncomingFile,
                    GetUniqueKey(m_IncomingFile, fileInfoList),
                    m_FileType,
                    sheets);
                newfileInfo.IncomingPath = m_IncomingFile;

                if (null != newfileInfo.Key)
                {
                    Autodesk.AutoCAD.DatabaseServices.Transaction tr = TopTransaction;

                    UnderlayDefinition newUnderlay = (UnderlayDefinition)Activator.CreateInstance(m_underlayDefType);
                    newUnderlay.SourceFileName = m_IncomingFile;

                    // Created here if missing, since OnLoad may have had no key to add.
                    DBDictionary dic = GetUnderlayDefDict(true, OpenMode.ForWrite);
                    // add it to the new definition
                    dic.SetAt(newfileInfo.Key, newUnderlay);
                    newUnderlay.Load(null);

                    // The old temporary definition is removed only when its key differs; with the
                    // same key, SetAt has already replaced it.
                    if (null != oldKey && oldKey != newfileInfo.Key)
                        dic.Remove(oldKey);

                    tr.AddNewlyCreatedDBObject(newUnderlay, true);
                    // add it to the file list and bind it to combox
                    fileInfoList.Insert(0, newfileInfo);

                    m_IncomingKey = newfileInfo.Key;
                }
            }

            // Reset so that selecting index 0 below refreshes the labels and sheets even if the
            // index is unchanged.
            m_lastSelectedIndex = -1;
            comboBoxName.DataSource = fileInfoList;
            comboBoxName.SelectedIndex = 0;

            // update info in UI
            updatePathToType();
        }
        private void btn_detail_Click(object sender, System.EventArgs e)
        {
            // The form height changes by the details panel height; a 60 pixel panel shrinks the
            // form by 60 when hiding and grows it by 60 when showing.
            int nDisp = m_bShowDetails ? -(panelDetailsInfo.Height) : panelDetailsInfo.Height;
            this.Height += nDisp;

            if (m_bShowDetails)
            {
                btn_detail.Text = LocalResources.GetString("IDS_SHOWDETAILS");
                panelDetailsInfo.Hide();
            }
            else
            {
                btn_detail.Text = LocalResources.GetString("IDS_HIDEDETAILS");
                panelDetailsInfo.Show();
            }

            m_bShowDetails = !m_bShowDetails;
        }
        private void btn_ok_Click(object sender, System.EventArgs e)
        {
            // Runs before the form closes with DialogResult.OK and writes into the caller's
            // transaction, so the definitions made here persist only if that transaction commits.
            Autodesk.AutoCAD.DatabaseServices.Transaction tr = TopTransaction;

            DBDictionary dic = GetUnderlayDefDict(true, OpenMode.ForWrite);

            // Selection states follow the file's item order, so index i stands for item i.
            bool[] sheetsSelected = sheetListBox.SheetsSelectionStates;
            ValidateFileType.FileType filetype = m_FileType;
            string SheetKeySeparator = LocalResources.GetString("IDS_SHEETKEYSEPARATOR");
            // The selected entry may be an existing loaded definition or the incoming file.
            UnderlayFileInfo fileInfo = (UnderlayFileInfo)comboBoxName.SelectedItem;

            string mainKey = fileInfo.Key;

            ObjectId mainUnderlayDefId = dic.GetAt(mainKey);

            UnderlayDefinition mainUnderlayDef = (UnderlayDefinition)tr.GetObject(mainUnderlayDefId,
                OpenMode.ForRead);

            // check if we need to remove incoming underlay from dictionary later
            bool bRemoveMainKey = true;

            UnderlaySheets sheets = GetCurrentSheets();

            for (int i = 0; i < sheetsSelected.Length; i++)
            {
                if (sheetsSelected[i])
                {
                    UnderlayItem currItem = null;
                    if (filetype == ValidateFileType.FileType.ekDwf
                        || filetype == ValidateFileType.FileType.ekPdf)
                    {
                        // here we open underlay file temporarily to get current underlay item
                        UnderlayFile file = fileInfo.GetUnderlayFile();

                        // If the file cannot be reopened or has no item i, the method stops at
                        // once, keeping definitions already created and leaving the incoming
                        // definition in place.
                        if (null == file || i >= file.Items.Count)
                            return;

                        currItem = file.Items[i];
                    }
                    else
                    {
                        // DGN items come from the sheets cached on the entry.
                        if (null != sheets && i < sheets.Length)
                            currItem = sheets[i];
                    }

                    if (null == currItem)
                        continue;

                    string underlayName = null;
                    // The name is the main key up to its first separator, then the separator and
                    // the item name; main key plan and item Model give plan, the separator, then
                    // Model. A separator at position 0 is not cut.
                    int sepLloc = mainKey.IndexOf(SheetKeySeparator);
                    if (sepLloc > 0)
                        underlayName = mainKey.Substring(0, sepLloc) + SheetKeySeparator + currItem.Name;
                    else
                        underlayName = mainKey + SheetKeySeparator + currItem.Name;
                    underlayName = SymbolUtilityServices.RepairSymbolName(underlayName, false);

                    if (dic.Contains(underlayName) || mainKey != m_IncomingKey)
                        bRemoveMainKey = true;

                    // A sheet whose name equals the main key reuses the main definition, which is
                    // then kept.
                    if (underlayName != mainKey)
                    {
                        // An existing definition of that name is reused untouched.
                        if (!dic.Contains(underlayName))
                        {
                            UnderlayDefinition underlayDef = (UnderlayDefinition)Activator.CreateInstance(m_underlayDefType);

                            if (m_underlayDefType == typeof(DgnDefinition))
                                ((DgnDefinition)underlayDef).UseMasterUnits = MasterUnitsBtn.Checked;

                            underlayDef.SourceFileName = mainUnderlayDef.SourceFileName;
                            // Built from the main definition's source file, the entry's full path
                            // as resolved name, and the sheet item.
                            underlayDef.SetUnderlayItem(mainUnderlayDef.SourceFileName, fileInfo.FullPath, currItem);

                            dic.SetAt(underlayName, underlayDef);
                            tr.AddNewlyCreatedDBObject(underlayDef, true);
                        }
                    }
                    else
                    {
                        bRemoveMainKey = false;
                    }

                    // Recorded even when the definition already existed, so the list holds every
                    // selected key.
                    m_SelectedSheetsKeys.Add(underlayName);
                }
            }

            // The temporary definition made for the incoming file is unloaded and removed, so only
            // the per-sheet definitions stay in the drawing. There is none when naming was cancelled.
            if (bRemoveMainKey && null != m_IncomingKey)
            {
                // The definition is opened for write so Unload can run before its entry is removed
                // from the dictionary.
                ObjectId mainkeyId = dic.GetAt(m_IncomingKey);

                UnderlayDefinition mainUnderlayDefAtKey = (UnderlayDefinition)tr.GetObject(mainkeyId,
                    OpenMode.ForWrite);

                mainUnderlayDefAtKey.Unload();
                dic.Remove(m_IncomingKey);
            }
        }

        private void btn_help_Click(object sender, System.EventArgs e)
        {
            m_helpProvider.InvokeHelp();
        }
        /// <summary>
        /// Looks up the selected entry's key in the definition dictionary; returns null when there
        /// is no selection, no dictionary or no such key.
        /// </summary>
        private UnderlayDefinition GetSelectedUnderlay()
        {
            UnderlayFileInfo fileInfo = comboBoxName.SelectedItem as UnderlayFileInfo;
            if (null == fileInfo)
                return null;

            Autodesk.AutoCAD.DatabaseServices.Transaction tr = TopTransaction;
            DBDictionary dic = GetUnderlayDefDict(false, OpenMode.ForRead);
            if (null == dic)
                return null;

            if (null != fileInfo && dic.Contains(fileInfo.Key))
            {
                ObjectId underlayDefId = dic.GetAt(fileInfo.Key);
                UnderlayDefinition underlayDef = (UnderlayDefinition)tr.GetObject(underlayDefId,
                    OpenMode.ForRead);
                return underlayDef;
            }

            return null;
        }
        /// <summary>
        /// Returns the sheets stored on the selected entry, or null without a selection.
        /// </summary>
        private UnderlaySheets GetCurrentSheets()
        {
            UnderlaySheets sheets = null;

            int index = comboBoxName.SelectedIndex;

            if (-1 != index)
            {
                UnderlayFileInfo fileInfo = comboBoxName.SelectedItem as UnderlayFileInfo;
                if (null != fileInfo)
                    sheets = fileInfo.Sheets;
            }

            return sheets;
        }

        /// <summary>
        /// Packs the three check boxes and the disabled file controls flag into AttachDlgStyle
        /// flags, together with the path type index; this is the counterpart of SetInitialState.
        /// </summary>
        public UnderlayAttachDlgSettings Settings
        {
            get
            {
                UnderlayAttachDlgSettings.AttachDlgStyle attachStyle = UnderlayAttachDlgSettings.AttachDlgStyle.None;

                if (checkBoxSpecifyScale.Checked)
                    attachStyle |= UnderlayAttachDlgSettings.AttachDlgStyle.ScaleCheck;

                if (checkBoxSpecifyInsertionPt.Checked)
                    attachStyle |= UnderlayAttachDlgSettings.AttachDlgStyle.InsertCheck;

                if (checkBoxSpecifyRotation.Checked)
                    attachStyle |= UnderlayAttachDlgSettings.AttachDlgStyle.RotatCheck;

                if (m_bDisableFileCtrls)
                    attachStyle |= UnderlayAttachDlgSettings.AttachDlgStyle.DisableFileCtrl;

                return new UnderlayAttachDlgSettings(attachStyle, comboBoxPathType.SelectedIndex);
            }
        }
        /// <summary>
        /// Values are comboBoxPathType indexes, cast both ways.
        /// </summary>
        internal enum PathTypes
        {
            RelativePath = 0,
            FullPath = 1,
            NoPath = 2
        }
        /// <summary>
        /// Finds the per-type definition dictionary under the named objects dictionary, keyed by
        /// UnderlayDefinition.GetDictionaryKey of the definition type; returns null when it is
        /// absent and not to be created, or on any exception.
        /// </summary>
        Autodesk.AutoCAD.DatabaseServices.DBDictionary GetUnderlayDefDict(bool bCreateWhenNotExisted, Autodesk.AutoCAD.DatabaseServices.OpenMode openMode)
        {
            try
            {
                Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application
                    .DocumentManager.MdiActiveDocument.Database;
                Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.TopTransaction;
                // The named objects dictionary is opened for write in every case, since creating
                // the entry needs it.
                Autodesk.AutoCAD.DatabaseServices.DBDictionary nod = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId,
                    Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                string entry = Autodesk.AutoCAD.DatabaseServices.UnderlayDefinition.GetDictionaryKey(m_underlayDefType);
                Autodesk.AutoCAD.DatabaseServices.DBDictionary dic = null;

                if (nod.Contains(entry))
                {
                    dic = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)tr.GetObject(nod.GetAt(entry), openMode);
                }
                else if (bCreateWhenNotExisted)
                {
                    // A new dictionary is added, then reopened through the transaction in the
                    // requested mode.
                    using (Autodesk.AutoCAD.DatabaseServices.DBDictionary newDic = new Autodesk.AutoCAD.DatabaseServices.DBDictionary())
                    {
                        nod.SetAt(entry, newDic);
                        tr.AddNewlyCreatedDBObject(newDic, true);
                        dic = (Autodesk.AutoCAD.DatabaseServices.DBDictionary)tr.GetObject(nod.GetAt(entry), openMode);
                    }
                }
                return dic;
            }
            catch
            {
                return null;
            }
        }
    }
}
