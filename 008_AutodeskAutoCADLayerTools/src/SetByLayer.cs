/*
 * Resets chosen properties of selected entities to ByLayer, with a WinForms dialog for choosing
 * which properties take part. SetByLayerCommand's constructor loads eight flags from the
 * SETBYLAYERMODE system variable. SetBylayer then asks for a selection, during which a keyword
 * opens SetByLayer_Settings_Dialog to edit those flags. It asks two Yes/No questions, writes the
 * flags back to the variable and edits every selected entity inside one transaction.
 * ChangeEntityToByLayer recurses into block definitions through shared fields (the open
 * transaction, a depth counter and a list of visited block names) and counts only top-level
 * results for the closing message.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using AcCm = Autodesk.AutoCAD.Colors;
using AcCoreInternal = Autodesk.AutoCAD.Internal;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.LayerTools
{
    [Autodesk.AutoCAD.ApplicationServices.ConfigurationSectionName("SetByLayerSettings")]
    public partial class SetByLayer_Settings_Dialog : System.Windows.Forms.Form
    {
        #region constants

        /// <summary>
        /// Context-help identifiers; the constructor ties each one to its matching checkbox through
        /// helpProvider_.
        /// </summary>
        const string HIDC_SETBYLAYER_COLOR = "HIDC_SETBYLAYER_COLOR";
        const string HIDC_SETBYLAYER_LINETYPE = "HIDC_SETBYLAYER_LINETYPE";
        const string HIDC_SETBYLAYER_LINEWEIGHT = "HIDC_SETBYLAYER_LINEWEIGHT";
        const string HIDC_SETBYLAYER_MATERIAL = "HIDC_SETBYLAYER_MATERIAL";
        const string HIDC_SETBYLAYER_PLOTSTYLE = "HIDC_SETBYLAYER_PLOTSTYLE";
        const string HIDC_SETBYLAYER_TRANSPARENCY = "HIDC_SETBYLAYER_TRANSPARENCY";
        #endregion

        /// <summary>
        /// The help provider is created before InitializeComponent, and the Add calls come after
        /// it, because they need the controls that InitializeComponent creates.
        /// </summary>
        public SetByLayer_Settings_Dialog()
        {
            helpProvider_ = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
            helpProvider_.HelpTopic = "SetByLayerSettingsDialog";
            InitializeComponent();

            helpProvider_.Add(ToggleCtrl_Color, HIDC_SETBYLAYER_COLOR);
            helpProvider_.Add(ToggleCtrl_Linetype, HIDC_SETBYLAYER_LINETYPE);
            helpProvider_.Add(ToggleCtrl_Lineweight, HIDC_SETBYLAYER_LINEWEIGHT);
            helpProvider_.Add(ToggleCtrl_Material, HIDC_SETBYLAYER_MATERIAL);
            helpProvider_.Add(ToggleCtrl_PlotStyle, HIDC_SETBYLAYER_PLOTSTYLE);
            helpProvider_.Add(ToggleCtrl_Transparency, HIDC_SETBYLAYER_TRANSPARENCY);

            // The three buttons are locals inside InitializeComponent, so they can only be reached
            // here by looking them up in Controls under the Name values set there.
            helpProvider_.Add(Controls["Button_Help"], Autodesk.AutoCAD.Internal.Forms.HelpProvider.HIDHELP);
            helpProvider_.Add(Controls["Button_OK"], Autodesk.AutoCAD.Internal.Forms.HelpProvider.HIDOK);
            helpProvider_.Add(Controls["Button_Cancel"], Autodesk.AutoCAD.Internal.Forms.HelpProvider.HIDCANCEL);
        }

        //  Properties for accessing the individual toggle checkbox states
        public bool ColorToggle
        {
            get
            {
                return this.ToggleCtrl_Color.Checked;
            }
            set
            {
                this.ToggleCtrl_Color.Checked = value;
            }
        }

        public bool LinetypeToggle
        {
            get
            {
                return this.ToggleCtrl_Linetype.Checked;
            }
            set
            {
                this.ToggleCtrl_Linetype.Checked = value;
            }
        }

        public bool LineweightToggle
        {
            get
            {
                return this.ToggleCtrl_Lineweight.Checked;
            }
            set
            {
                this.ToggleCtrl_Lineweight.Checked = value;
            }
        }

        public bool MaterialToggle
        {
            get
            {
                return this.ToggleCtrl_Material.Checked;
            }
            set
            {
                this.ToggleCtrl_Material.Checked = value;
            }
        }

        public bool PlotStyleToggle
        {
            get
            {
                return this.ToggleCtrl_PlotStyle.Checked;
            }
            set
            {
                this.ToggleCtrl_PlotStyle.Checked = value;
            }
        }

        public bool TransparencyToggle
        {
            get
            {
                return this.ToggleCtrl_Transparency.Checked;
            }
            set
            {
                this.ToggleCtrl_Transparency.Checked = value;
            }
        }

        public string HelpTopic
        {
            get
            {
                return m_helpTopic;
            }
            set
            {
                m_helpTopic = value;
            }
        }

        /// <summary>
        /// Only greys out the checkbox and leaves its Checked state as it is, so the caller clears
        /// PlotStyleToggle itself before calling this.
        /// </summary>
        public void DisablePlotStyleToggle()
        {
            this.ToggleCtrl_PlotStyle.Enabled = false;
        }

        /// <summary>
        /// The Help button's Click event is wired to this handler in InitializeComponent.
        /// </summary>
        private void OnButtonClick_Help(object sender, System.EventArgs e)
        {
            helpProvider_.InvokeHelp();
        }

        private string m_helpTopic;

        private Autodesk.AutoCAD.Internal.Forms.HelpProvider helpProvider_ = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is only disposed on an explicit Dispose call, not from a finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            System.Windows.Forms.Button Button_Help;
            System.Windows.Forms.Button Button_Cancel;
            System.Windows.Forms.Button Button_OK;
            System.ComponentModel.ComponentResourceManager resources;

            resources = new System.ComponentModel.ComponentResourceManager(typeof(SetByLayer_Settings_Dialog));
            this.GroupBox = new System.Windows.Forms.GroupBox();
            this.ToggleCtrl_Transparency = new System.Windows.Forms.CheckBox();
            this.ToggleCtrl_PlotStyle = new System.Windows.Forms.CheckBox();
            this.ToggleCtrl_Material = new System.Windows.Forms.CheckBox();
            this.ToggleCtrl_Lineweight = new System.Windows.Forms.CheckBox();
            this.ToggleCtrl_Linetype = new System.Windows.Forms.CheckBox();
            this.ToggleCtrl_Color = new System.Windows.Forms.CheckBox();
            Button_Help = new System.Windows.Forms.Button();
            Button_Cancel = new System.Windows.Forms.Button();
            Button_OK = new System.Windows.Forms.Button();
            this.GroupBox.SuspendLayout();
            this.SuspendLayout();

            resources.ApplyResources(Button_Help, "Button_Help");
            Button_Help.Name = "Button_Help";
            Button_Help.UseVisualStyleBackColor = true;
            Button_Help.Click += new System.EventHandler(this.OnButtonClick_Help);

            //
            // Button_Cancel
            //
            resources.ApplyResources(Button_Cancel, "Button_Cancel");
            Button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Button_Cancel.Name = "Button_Cancel";
            Button_Cancel.UseVisualStyleBackColor = true;
            //
            // Button_OK
            //
            resources.ApplyResources(Button_OK, "Button_OK");
            Button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            Button_OK.Name = "Button_OK";
            Button_OK.UseVisualStyleBackColor = true;
            //
            // GroupBox
            //
            resources.ApplyResources(this.GroupBox, "GroupBox");
            this.GroupBox.Controls.Add(this.ToggleCtrl_Transparency);
            this.GroupBox.Controls.Add(this.ToggleCtrl_PlotStyle);
            this.GroupBox.Controls.Add(this.ToggleCtrl_Material);
            this.GroupBox.Controls.Add(this.ToggleCtrl_Lineweight);
            this.GroupBox.Controls.Add(this.ToggleCtrl_Linetype);
            this.GroupBox.Controls.Add(this.ToggleCtrl_Color);
            this.GroupBox.Name = "GroupBox";
            this.GroupBox.TabStop = false;
            //
            // ToggleCtrl_Transparency
            //
            resources.ApplyResources(this.ToggleCtrl_Transparency, "ToggleCtrl_Transparency");
            this.ToggleCtrl_Transparency.Name = "ToggleCtrl_Transparency";
            this.ToggleCtrl_Transparency.UseVisualStyleBackColor = true;
            //
            // ToggleCtrl_PlotStyle
            //
            resources.ApplyResources(this.ToggleCtrl_PlotStyle, "ToggleCtrl_PlotStyle");
            this.ToggleCtrl_PlotStyle.Name = "ToggleCtrl_PlotStyle";
            this.ToggleCtrl_PlotStyle.UseVisualStyleBackColor = true;
            //
            // ToggleCtrl_Material
            //
            resources.ApplyResources(this.ToggleCtrl_Material, "ToggleCtrl_Material");
            this.ToggleCtrl_Material.Name = "ToggleCtrl_Material";
            this.ToggleCtrl_Material.UseVisualStyleBackColor = true;
            //
            // ToggleCtrl_Lineweight
            //
            resources.ApplyResources(this.ToggleCtrl_Lineweight, "ToggleCtrl_Lineweight");
            this.ToggleCtrl_Lineweight.Name = "ToggleCtrl_Lineweight";
            this.ToggleCtrl_Lineweight.UseVisualStyleBackColor = true;
            //
            // ToggleCtrl_Linetype
            //
            resources.ApplyResources(this.ToggleCtrl_Linetype, "ToggleCtrl_Linetype");
            this.ToggleCtrl_Linetype.Name = "ToggleCtrl_Linetype";
            this.ToggleCtrl_Linetype.UseVisualStyleBackColor = true;
            //
            // ToggleCtrl_Color
            //
            resources.ApplyResources(this.ToggleCtrl_Color, "ToggleCtrl_Color");
            this.ToggleCtrl_Color.Name = "ToggleCtrl_Color";
            this.ToggleCtrl_Color.UseVisualStyleBackColor = true;
            //
            // SetByLayer_Settings_Dialog
            //
            this.AcceptButton = Button_OK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = Button_Cancel;
            this.Controls.Add(Button_OK);
            this.Controls.Add(Button_Cancel);
            this.Controls.Add(Button_Help);
            this.Controls.Add(this.GroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetByLayer_Settings_Dialog";
            this.ShowInTaskbar = false;
            this.GroupBox.ResumeLayout(false);
            this.GroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

    }

    /// <summary>
    /// Runs one pass of the set-by-layer command; its counters and visited-block list start empty
    /// only in the constructor, so a second SetBylayer call on the same instance would add to the
    /// earlier totals.
    /// </summary>
    internal class SetByLayerCommand
    {
        #region Constants

        // Identifiers for keyword input while prompting for what properties to change.
        internal const string PropsToChangeKeywords = "Color LType LWeight Transparency Material PStyle";
        /// <summary>
        /// Each single keyword below appears in the space-separated list above it.
        /// </summary>
        internal const string ColorKW = "Color";
        internal const string LTypeKW = "LType";
        internal const string LWeightKW = "LWeight";
        internal const string TransprencyKW = "Transparency";
        internal const string MaterialKW = "Material";
        internal const string PStyleKW = "PStyle";

        // Identifiers for keyword input while prompting true/false values.
        internal const string YesNoKeywords = "Yes No";
        internal const string YesKW = "Yes";
        internal const string NoKW = "No";
        internal const string SettingsKW = "Settings";

        /// <summary>
        /// Material and plot style are compared and set by name, so these strings decide whether a
        /// value already counts as ByLayer or ByBlock.
        /// </summary>
        internal const string MaterialByLayerName = "ByLayer";
        internal const string MaterialByBlockName = "ByBlock";
        internal const string PlotStyleByLayerName = "ByLayer";
        internal const string PlotStyleByBlockName = "ByBlock";

        /// <summary>
        /// Index i in m_Flags matches bit 2^i of SETBYLAYERMODE; for example ChangeMaterial = 3
        /// goes with bit 8 and ChangeTransparency = 7 goes with bit 128.
        /// </summary>
        private static int ChangeColor = 0;
        private static int ChangeLinetype = 1;
        private static int ChangeLineWeight = 2;
        private static int ChangeMaterial = 3;
        private static int ChangePlotStyle = 4;
        private static int ChangeByBlock = 5;
        private static int TraverseIntoBlocks = 6;
        private static int ChangeTransparency = 7;
        /// <summary>
        /// Sizes m_Flags; it must stay one more than the highest index above.
        /// </summary>
        private static int NumBitFlags = 8;
        #endregion

        #region Methods

        /// <summary>
        /// The steps are: selection with a keyword-driven settings dialog, a check that at least
        /// one property is chosen, the ByBlock and block-traversal prompts, saving the mode,
        /// editing in one transaction, and reporting counts. Cancelling any prompt ends the command
        /// with nothing changed.
        /// </summary>
        public void SetBylayer()
        {
            PromptSelectionOptions selOptions = new PromptSelectionOptions();

            // Configure the initial selection criteria
            selOptions.RejectObjectsFromNonCurrentSpace = true;
            // Entities on locked layers are filtered out here, so at the top level the
            // locked-layer check in ChangeEntityToByLayer mostly matters for entities nested
            // inside blocks.
            selOptions.RejectObjectsOnLockedLayers = true;
            selOptions.RejectPaperspaceViewport = true;

            // Initial keyword options
            selOptions.SetKeywords(LocalResources.GetString("SETBYLAYER_SELECTION_LOCAL_KEYWORDS"), SettingsKW);

            // Initial prompt that can have keywords added dynamically for properties that can be toggled.
            selOptions.MessageForAdding = LocalResources.GetString("SETBYLAYER_SELECTION_PROMPT");

            // Register keyword event handler
            selOptions.KeywordInput += new Autodesk.AutoCAD.EditorInput.SelectionTextInputEventHandler(this.selOptions_PropertiesToChange);

            // Display current properties to change.
            DisplayStatus();

            // Select objects
            m_selset = m_editor.GetSelection(selOptions);

            // Check to see if the selection was cancelled
            if (m_selset.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                return;

            //  Verify that the user selected at least toggle option before proceeding
            if (m_Flags[ChangeColor] == false && 
                m_Flags[ChangeLinetype] == false &&
                m_Flags[ChangeLineWeight] == false &&
                m_Flags[ChangeMaterial] == false && 
                m_Flags[ChangeTransparency] == false &&
                (m_NamedPlotStyles == false || m_Flags[ChangePlotStyle] == false))
            {
                // Display nothing to change message
                m_editor.WriteMessage("\n" + LocalResources.GetString("SETBYLAYER_FINALSTATS_NOTHINGTOCHANGE"));
                // Saves any settings changed in the dialog even though no entity is edited.
                StoreSetByLayerMode();
                return;
            }

            // Prompt whether or not to change properties defined to BYBLOCK
            if (GetByBlockToggle() == false)
                return;

            // Prompt whether or not to descend into block definitions 
            if (GetBlockTraversalToggle() == false)
                return;

            // The mode is written before the edits, so the chosen settings persist even if the
            // edit step fails.
            StoreSetByLayerMode();

            ChangePropertiesToByLayer();

            DisplayFinalStatus();
        }

        /// <summary>
        /// Decodes the system variable bit by bit. For example, 37 = 32 + 4 + 1 sets ChangeColor,
        /// ChangeLineWeight and ChangeByBlock and clears the other five flags.
        /// </summary>
        private void CaptureCurrentSetByLayerMode()
        {
            int setting = System.Convert.ToInt32(AcadApp.GetSystemVariable("SETBYLAYERMODE"));

            m_Flags[ChangeColor] = ((setting & 1) > 0);
            m_Flags[ChangeLinetype] = ((setting & 2) > 0);
            m_Flags[ChangeLineWeight] = ((setting & 4) > 0);
            m_Flags[ChangeMaterial] = ((setting & 8) > 0);
            m_Flags[ChangePlotStyle] = ((setting & 16) > 0);
            m_Flags[ChangeByBlock] = ((setting & 32) > 0);
            m_Flags[TraverseIntoBlocks] = ((setting & 64) > 0);
            m_Flags[ChangeTransparency] = ((setting & 128) > 0);
        }

        /// <summary>
        /// Rebuilds the bitmask from m_Flags, the inverse of CaptureCurrentSetByLayerMode. For
        /// example, Color, Linetype and TraverseIntoBlocks give 1 + 2 + 64 = 67.
        /// </summary>
        private void StoreSetByLayerMode()
        {
            int newSetByLayerModeSetting = 0;

            if (m_Flags[ChangeColor] == true)
            {
                newSetByLayerModeSetting |= 1;
            }

            if (m_Flags[ChangeLinetype] == true)
            {
                newSetByLayerModeSetting |= 2;
            }

            if (m_Flags[ChangeLineWeight] == true)
            {
                newSetByLayerModeSetting |= 4;
            }

            if (m_Flags[ChangeMaterial] == true)
            {
                newSetByLayerModeSetting |= 8;
            }

            if (m_Flags[ChangePlotStyle] == true)
            {
                newSetByLayerModeSetting |= 16;
            }

            if (m_Flags[ChangeByBlock] == true)
            {
                newSetByLayerModeSetting |= 32;
            }

            if (m_Flags[TraverseIntoBlocks] == true)
            {
                newSetByLayerModeSetting |= 64;
            }

            if (m_Flags[ChangeTransparency] == true)
            {
                newSetByLayerModeSetting |= 128;
            }

            int currentSetByLayerModeSetting = System.Convert.ToInt32(AcadApp.GetSystemVariable("SETBYLAYERMODE"));
            
            // Only store the current setting if there was a change
            if (currentSetByLayerModeSetting != newSetByLayerModeSetting)
            {
                AcadApp.SetSystemVariable("SETBYLAYERMODE", newSetByLayerModeSetting);
            }
        }

        /// <summary>
        /// Builds one line from the resource prefix plus a fragment for each enabled property; plot
        /// style is listed only when the drawing uses named plot styles.
        /// </summary>
        private void DisplayStatus()
        {
            string statusMessage = LocalResources.GetString("SETBYLAYER_CURRENTPROPS_MESSAGE");

            if (m_Flags[ChangeColor] == true)
            {
                statusMessage += LocalResources.GetString("SETBYLAYER_PROPERTIES_COLOR");
            }

            if (m_Flags[ChangeLinetype] == true)
            {
                statusMessage += LocalResources.GetString("SETBYLAYER_PROPERTIES_LINETYPE");
            }

            if (m_Flags[ChangeLineWeight] == true)
            {
                statusMessage += LocalResources.GetString("SETBYLAYER_PROPERTIES_LINEWEIGHT");
            }

            if (m_Flags[ChangeTransparency] == true)
            {
                statusMessage += LocalResources.GetString("SETBYLAYER_PROPERTIES_TRANSPARENCY");
            }

            if (m_Flags[ChangeMaterial] == true)
            {
                statusMessage += LocalResources.GetString("SETBYLAYER_PROPERTIES_MATERIAL");
            }

            if ((m_NamedPlotStyles == true) && (m_Flags[ChangePlotStyle] == true))
            {
                statusMessage += LocalResources.GetString("SETBYLAYER_PROPERTIES_PLOTSTYLE");
            }
            
            m_editor.WriteMessage("\n" + statusMessage);
        }

        // Input handler for choosing what properties to change to bylayer
        private void selOptions_PropertiesToChange(object sender, Autodesk.AutoCAD.EditorInput.SelectionTextInputEventArgs e)
        {
            // The handler does not look at which keyword was entered; any keyword opens a new
            // dialog, filled in from the current flags.
            SetByLayer_Settings_Dialog settingsDlg = new SetByLayer_Settings_Dialog();

            // Initialize the dialog to the current settings
            settingsDlg.ColorToggle = m_Flags[ChangeColor];
            settingsDlg.LinetypeToggle = m_Flags[ChangeLinetype];
            settingsDlg.LineweightToggle = m_Flags[ChangeLineWeight];
            settingsDlg.TransparencyToggle = m_Flags[ChangeTransparency];
            settingsDlg.MaterialToggle = m_Flags[ChangeMaterial];
            settingsDlg.PlotStyleToggle = m_Flags[ChangePlotStyle];

            if (m_NamedPlotStyles == false)
            {
                settingsDlg.PlotStyleToggle = false;
                settingsDlg.DisablePlotStyleToggle();
            }

            System.Windows.Forms.DialogResult result =
               Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(AcadApp.MainWindow.Handle, settingsDlg);

            // On Cancel the flags stay as they were and the status line is not repeated.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Store into the flags
                m_Flags[ChangeColor] = settingsDlg.ColorToggle;
                m_Flags[ChangeLinetype] = settingsDlg.LinetypeToggle;
                m_Flags[ChangeLineWeight] = settingsDlg.LineweightToggle;
                m_Flags[ChangeTransparency] = settingsDlg.TransparencyToggle;
                m_Flags[ChangeMaterial] = settingsDlg.MaterialToggle;

                if (m_NamedPlotStyles == true)
                {
                    m_Flags[ChangePlotStyle] = settingsDlg.PlotStyleToggle;
                }

                // Display the updated properties to change
                DisplayStatus();
            }

            settingsDlg.Dispose();
        }

        // Prompt whether or not to change properties which are defined to BYBLOCK
        private bool GetByBlockToggle()
        {
            // Builds a Yes/No prompt whose default is the current flag value, so pressing Enter
            // (status None) keeps the setting and still continues.
            PromptKeywordOptions pko = new PromptKeywordOptions("\n" + LocalResources.GetString("SETBYLAYER_CHANGEBYBLOCK_PROMPT"), YesNoKeywords);
            pko.AllowNone = true;
            pko.AllowArbitraryInput = false;
            pko.Keywords.Default = m_Flags[ChangeByBlock] ? YesKW : NoKW;
            PromptResult pkr = m_editor.GetKeywords(pko);

            if (pkr.Status == PromptStatus.None)
                return true;

            // Any other non-OK status, such as a cancel, returns false and aborts the whole
            // command.
            if (pkr.Status != PromptStatus.OK)
                return false;

            switch (pkr.StringResult)
            {
                case (YesKW):
                    m_Flags[ChangeByBlock] = true;
                    break;

                case (NoKW):
                    m_Flags[ChangeByBlock] = false;
                    break;
            }
            return true;
        }

        // Prompt whether or not to descend into block definitions referenced by selected entities
        private bool GetBlockTraversalToggle()
        {
            // Same pattern as GetByBlockToggle, but for the traversal flag: Enter keeps the
            // current value and a cancel aborts.
            PromptKeywordOptions pko = new PromptKeywordOptions("\n" + LocalResources.GetString("SETBYLAYER_INCLUDEBLOCKS_PROMPT"), YesNoKeywords);
            pko.AllowNone = true;
            pko.AllowArbitraryInput = false;
            pko.Keywords.Default = m_Flags[TraverseIntoBlocks] ? YesKW : NoKW;
            PromptResult pkr = m_editor.GetKeywords(pko);

            if (pkr.Status == PromptStatus.None)
                return true;

            if (pkr.Status != PromptStatus.OK)
                return false;

            switch (pkr.StringResult)
            {
                case (YesKW):
                    m_Flags[TraverseIntoBlocks] = true;
                    break;

                case (NoKW):
                    m_Flags[TraverseIntoBlocks] = false;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Opens the transaction that ChangeEntityToByLayer reaches through m_trans, so that method
        /// must only run inside this using block. If an exception leaves Commit unreached,
        /// disposing the transaction discards every edit.
        /// </summary>
        private void ChangePropertiesToByLayer()
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            Entity ent = null;
            using (m_trans = db.TransactionManager.StartTransaction())
            {
                foreach (SelectedObject so in m_selset.Value)
                {
                    // Selected objects are opened for read; ChangeEntityToByLayer upgrades each
                    // one only after it passes the locked-layer check.
                    ent = m_trans.GetObject(so.ObjectId, OpenMode.ForRead) as Entity;

                    ChangeEntityToByLayer(ent);
                }

                // Note that UpdateScreenForegroundOnly cannot be used for an operation which is blockdef changing, 
                // because the dwg is potentially changed when blockdef changes and that would prevent the update from being undone
                if (m_blockDefsEdited == true)
                {
                    Autodesk.AutoCAD.Internal.Utils.SetUndoRequiresRegen(db);
                }

                m_trans.Commit();
            }
        }

        // This function changes a single entity's properties to ByLayer.  
        // If m_Flags[TraverseIntoBlocks] is true, then it also traverses into referenced block definitions,
        // and makes those entities changes ByLayer as well.  

        // It will traverse multiple levels of nested blockdefs.  m_TraversedBlocks collection
        // maintains a list of all blockdefs that have been traversed and edited.
        bool ChangeEntityToByLayer(Entity ent)
        {
            Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
            bool bEntityPropertyChanged = false;

            // Ignore locked layers
            LayerTableRecord ltr = m_trans.GetObject(ent.LayerId, OpenMode.ForRead) as LayerTableRecord;
            // An entity on a locked layer is left untouched and reports false; it is counted as
            // locked only at the top level.
            if (ltr.IsLocked == true)
            {
                if (m_TraversingBlockDepth == 0)
                {
                    m_ObjectsLocked++;
                }
                return false;
            }

            ent.UpgradeOpen();

            // Change the object properties flagged

            // Continue to the next toggled property if no properties are defined as BYBLOCK or if current
            // property being examined is not defined as BYBLOCK
            if (m_Flags[ChangeColor] == true && !ent.Color.IsByLayer)
            {
                if (m_Flags[ChangeByBlock] == true || !ent.Color.IsByBlock)
                {
                    // Specify Color values explicitly.
                    ent.Color = AcCm.Color.FromColorIndex(ColorMethod.ByLayer, (short)256);
                    bEntityPropertyChanged = true;
                }
            }

            if (m_Flags[ChangeLinetype] == true && ent.LinetypeId != db.ByLayerLinetype)
            {
                if (m_Flags[ChangeByBlock] == true || ent.LinetypeId != db.ByBlockLinetype)
                {
                    ent.LinetypeId = db.ByLayerLinetype;
                    bEntityPropertyChanged = true;
                }
            }

            if (m_Flags[ChangeLineWeight] == true && ent.LineWeight != LineWeight.ByLayer)
            {
                if (m_Flags[ChangeByBlock] == true || ent.LineWeight != LineWeight.ByBlock)
                {
                    ent.LineWeight = LineWeight.ByLayer;
                    bEntityPropertyChanged = true;
                }
            }

            if (m_Flags[ChangeTransparency] == true)
            {
                AcCm.Transparency entityTransparency = ent.Transparency;
                if (entityTransparency.IsByLayer == false)
                {
                    if (m_Flags[ChangeByBlock] == true || !ent.Transparency.IsByBlock)
                    {
                        ent.Transparency = new AcCm.Transparency(TransparencyMethod.ByLayer);
                        bEntityPropertyChanged = true;
                    }
                }
            }

            // Material is compared by name, so only the exact strings "ByLayer" and "ByBlock" are
            // treated as those special values.
            if (m_Flags[ChangeMaterial] == true && ent.Material != MaterialByLayerName)
            {
                if (m_Flags[ChangeByBlock] == true || ent.Material != MaterialByBlockName)
                {
                    ent.Material = MaterialByLayerName;
                    bEntityPropertyChanged = true;
                }
            }

            // The plot-style step requires named plot styles as well as its flag.
            if ((m_NamedPlotStyles == true) && (m_Flags[ChangePlotStyle] == true) && ent.PlotStyleName != PlotStyleByLayerName)
            {
                if (m_Flags[ChangeByBlock] == true || ent.PlotStyleName != PlotStyleByBlockName)
                {
                    ent.PlotStyleName = PlotStyleByLayerName;
                    bEntityPropertyChanged = true;
                }
            }

            // Traverse into a blockdef we haven't traversed into yet
            if (m_Flags[TraverseIntoBlocks] == true)
            {
                BlockReference br = ent as BlockReference;
                if (br != null)
                {
                    // Xref-dependent definitions are skipped, and a definition is edited at most
                    // once per run, tracked by name, even when many selected references point to
                    // it.
                    BlockTableRecord btr = m_trans.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    // Skip xrefs and blockdefs that have already been traversed.
                    if ((btr.IsDependent == false)
                        && (btr.IsFromExternalReference == false)
                        && (btr.IsFromOverlayReference == false)
                        && (m_TraversedBlocks.Contains(btr.Name) == false))
                    {
                        // The name is recorded before recursing, so nested references to the same
                        // definition do not enter it again.
                        m_TraversedBlocks.Add(btr.Name);
                        btr.UpgradeOpen();
                        foreach (ObjectId entId in btr)
                        {
                            Entity nestedEntity = m_trans.GetObject(entId, OpenMode.ForRead) as Entity;

                            // Raising the depth keeps nested entities out of the top-level
                            // counters; it is lowered again after each call so the caller's depth
                            // comes back unchanged.
                            m_TraversingBlockDepth++;
                            if (ChangeEntityToByLayer(nestedEntity) == true)
                            {
                                bEntityPropertyChanged = true;
                            }

                            m_TraversingBlockDepth--;
                        }
                    }

                    // Handle attributes, since they will not get handled in either pass.
                    //
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        // Attributes belong to each reference rather than the definition, so they
                        // are processed even when the definition was already visited.
                        Entity attrEntity = m_trans.GetObject(attId, OpenMode.ForRead) as Entity;
                        m_TraversingBlockDepth++;
                        if (ChangeEntityToByLayer(attrEntity) == true)
                        {
                            bEntityPropertyChanged = true;
                        }
                        m_TraversingBlockDepth--;
                    }

                    // This flag also holds the reference's own property changes, so any change
                    // made at this point marks definitions as edited and refreshes every reference
                    // to the definition.
                    if (bEntityPropertyChanged == true)
                    {
                        m_blockDefsEdited = true;
                        // The BlockTableRecord's blockrefs need to be updated.
                        // One of their visible properties might have changed.
                        // NOTE: system regen is needed, because RecordGraphicsModified seems only to work in incremental regens,
                        // which are triggered only when the method is called while translating the brefs in Model.

                        // RecordGraphicsModified on BlockReference will not mark it as modified, if it was previously
                        // opened for read as part of block def tree traversal.  So get block references belonging to 
                        // the block def.
                        ObjectIdCollection brefIds = btr.GetBlockReferenceIds(false, false);

                        // Each reference is opened for write with forceOpenOnLockedLayer true, so
                        // references on locked layers are still marked for redraw.
                        foreach (ObjectId brefId in brefIds)
                        {
                            BlockReference blockRef = m_trans.GetObject(brefId, OpenMode.ForWrite, false, true) as BlockReference;
                            blockRef.RecordGraphicsModified(true);
                        }
                    }
                }
            }

            // For example, selecting a line that is already ByLayer and a block whose nested
            // entities change gives changed = 1 and unchanged = 1.
            if (bEntityPropertyChanged)
            {
                if (m_TraversingBlockDepth == 0) {
                    m_ObjectsChanged++;
                }
            }
            else
            {
                if (m_TraversingBlockDepth == 0) {
                    m_ObjectsUnchanged++;
                }
            }
            return (bEntityPropertyChanged);
        }

        // Display final status of command by displaying count of objects that were changed and that were not.
        private void DisplayFinalStatus()
        {
             // Picks a message from the pair of counts; locked objects are in neither count. For
             // example, 3 changed and 1 unchanged uses the Nx1 message with the value 3.
             if (m_ObjectsChanged == 0)
            {
                // No objects were changed
                m_editor.WriteMessage("\n" + LocalResources.GetString("SETBYLAYER_FINALSTATS_NOCHANGES"));
            }
            else if ((m_ObjectsChanged == 1) && (m_ObjectsUnchanged == 0))
            {
                // One of one object was changed
                m_editor.WriteMessage("\n" + LocalResources.GetString("SETBYLAYER_FINALSTATS_MESSAGE_1"));
            }
            else if ((m_ObjectsChanged > 1) && (m_ObjectsUnchanged == 0))
            {
                // All objects were changed
                m_editor.WriteMessage("\n" + LocalResources.GetString("SETBYLAYER_FINALSTATS_MESSAGE_N"), m_ObjectsChanged);
            }
            else if ((m_ObjectsChanged == 1) && (m_ObjectsUnchanged == 1))
            {
                // 1 of 2 objects was changed
                m_editor.WriteMessage("\n" + LocalResources.GetString("SETBYLAYER_FINALSTATS_MESSAGE_1x1"));
            }
            else if ((m_ObjectsChanged == 1) && (m_ObjectsUnchanged > 1))
            {
                // 1 of N objects was changed
                m_editor.WriteMessage("\n" + LocalResources.GetString("SETBYLAYER_FINALSTATS_MESSAGE_1xN"), m_ObjectsUnchanged);
            }
            else if ((m_ObjectsChanged > 1) && (m_ObjectsUnchanged == 1))
            {
                // N of 1 objects was changed
                m_editor.WriteMessage("\n" + LocalResources.GetString("SETBYLAYER_FINALSTATS_MESSAGE_Nx1"), m_ObjectsChanged);
            }
            else if ((m_ObjectsChanged > 1) && (m_ObjectsUnchanged > 1))
            {
                // N of N objects were changed
                m_editor.WriteMessage("\n" + LocalResources.GetString("SETBYLAYER_FINALSTATS_MESSAGE_NxN"), m_ObjectsChanged, m_ObjectsUnchanged);
            }
        }
        #endregion

        #region Member variables

        /// <summary>
        /// Editor of the document that was active when the command object was built.
        /// </summary>
        private Editor m_editor;
        private PromptSelectionResult m_selset;
        /// <summary>
        /// Set only inside ChangePropertiesToByLayer and used by the recursive edit.
        /// </summary>
        private Transaction m_trans = null;
        /// <summary>
        /// True when the database's PlotStyleMode is false; it decides whether plot style can be
        /// offered or changed.
        /// </summary>
        private bool m_NamedPlotStyles;
        /// <summary>
        /// Eight flags, indexed by the constants above and mirroring SETBYLAYERMODE.
        /// </summary>
        private BitArray m_Flags;

        private int m_ObjectsChanged;
        private int m_ObjectsLocked;
        private int m_ObjectsUnchanged;
        /// <summary>
        /// Names of block definitions already entered during this run.
        /// </summary>
        private StringCollection m_TraversedBlocks;
        /// <summary>
        /// Zero while handling a selected object; greater than zero while inside block definitions
        /// or attributes.
        /// </summary>
        private short m_TraversingBlockDepth;
        /// <summary>
        /// Tells ChangePropertiesToByLayer to call SetUndoRequiresRegen before committing.
        /// </summary>
        private bool m_blockDefsEdited;

        #endregion

        #region Methods

        /// <summary>
        /// Reads the active document once; the plot-style mode and the saved SETBYLAYERMODE flags
        /// are captured here, before any prompt runs.
        /// </summary>
        public SetByLayerCommand()
        {
            m_editor = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
            m_NamedPlotStyles = !(db.PlotStyleMode);

            m_Flags = new BitArray(NumBitFlags);

            CaptureCurrentSetByLayerMode();

            m_ObjectsChanged = 0;
            m_ObjectsLocked = 0;
            m_ObjectsUnchanged = 0;
            m_TraversedBlocks = new StringCollection();
            m_TraversingBlockDepth = 0;
            m_blockDefsEdited = false;
        }
        #endregion
    }
}
