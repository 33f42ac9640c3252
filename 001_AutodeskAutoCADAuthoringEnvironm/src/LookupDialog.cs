// The lookup-table editor, written from the part's pieces that wait for it (LookupTable, two
// LookupGrids, AddParameterDialog in lookup mode) and from its callers (InvokeLookupDialog,
// BLOOKUPTABLE, Initialize, which reads its resources). Input properties on the left, output
// properties on the right; OK validates the table and saves it into the lookup action.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    /// <summary>
    /// Edits the lookup table of one lookup action in two LookupGrids bound to the same
    /// LookupTable, with input columns in one grid and output columns in the other, each grid set
    /// as the other's buddy. Adding properties goes through AddParameterDialog, then both grids are
    /// bound to the table again. Closing with OK commits pending cell edits and validates the
    /// table. On failure the close is cancelled and the error is shown at the failing cells;
    /// otherwise the table is saved in the grids' row and column order. Column widths are kept
    /// under a per-profile dialog key, restored on Load and written after a successful save.
    /// </summary>
    internal class LookupDialog : Form
    {
        private const string msRegistryKeyName = "LookupDialog";

        private readonly LookupTable mTable;
        private Label mInputLabel;
        private Label mOutputLabel;
        private LookupGrid mInputGrid;
        private LookupGrid mOutputGrid;
        private Button AddPropBtn;
        private Label mMessageLabel;
        private Button OkBtn;
        private Button CancelBtn;
        private Button HelpBtn;
        private Autodesk.AutoCAD.Internal.Forms.HelpProvider mHelpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();

        public LookupDialog(ObjectId lookupActionId)
        {
            InitializeComponent();

            // The table is loaded before either grid receives it, so their first binding already
            // sees the stored rows and columns.
            mTable = new LookupTable(lookupActionId);
            mTable.Load();

            mInputGrid.Output = false;
            mOutputGrid.Output = true;
            // The pairing is mutual and set before the table is assigned, so each grid knows its
            // partner when it binds.
            mInputGrid.BuddyGrid = mOutputGrid;
            mOutputGrid.BuddyGrid = mInputGrid;
            mInputGrid.LookupTable = mTable;
            mOutputGrid.LookupTable = mTable;

            mHelpProvider.HelpTopic = msRegistryKeyName;
            mHelpProvider.Add(mInputGrid, "HIDC_LOOKUPDIALOG_INPUTGRID");
            mHelpProvider.Add(mOutputGrid, "HIDC_LOOKUPDIALOG_OUTPUTGRID");
            mHelpProvider.Add(AddPropBtn, "HIDC_LOOKUPDIALOG_ADDPROPERTIES");

            Load += delegate { RestoreSettings(); };
            FormClosing += new FormClosingEventHandler(LookupDialog_FormClosing);
            // Marking the event handled keeps F1 from going further than this dialog's own help
            // topic.
            HelpRequested += delegate(object sender, HelpEventArgs e) { mHelpProvider.InvokeHelp(); e.Handled = true; };
        }

        /// <summary>The table being edited.</summary>
        internal LookupTable Table
        {
            get { return mTable; }
        }

        private void AddPropBtn_Click(object sender, EventArgs e)
        {
            using (AddParameterDialog dlg = new AddParameterDialog(mTable))
            {
                // A cancelled dialog or one that returns no columns leaves both the table and the
                // grids untouched.
                if (AcadApp.ShowModalDialog(dlg) != DialogResult.OK || dlg.Columns == null)
                {
                    return;
                }
                mTable.AddColumns(dlg.Columns);
            }
            // Binding the grids anew makes them show the new columns (and binds their column styles).
            foreach (LookupGrid grid in new LookupGrid[] { mInputGrid, mOutputGrid })
            {
                grid.DataSource = null;
                grid.LookupTable = mTable;
            }
        }

        private void LookupDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel, Escape or the close box skip validation and saving entirely, so nothing
            // reaches the lookup action.
            if (DialogResult != DialogResult.OK)
            {
                return;
            }
            // Pending cell edits are committed before the table is checked.
            BindingContext[mTable].EndCurrentEdit();

            ArrayList failed;
            ValidationError error = mTable.Validate(out failed);
            if (error != ValidationError.Success)
            {
                ShowValidationError(error, failed);
                // Cancelling the close keeps the dialog open on the marked cells so the entry can
                // be corrected and OK pressed again.
                e.Cancel = true;
                return;
            }

            // Save receives input columns first, then output columns, while the row order comes
            // from the input grid alone.
            ArrayList colOrder = mInputGrid.GetColumnOrder();
            colOrder.AddRange(mOutputGrid.GetColumnOrder());
            mTable.Save(mInputGrid.GetRowOrder(), colOrder);
            // Widths are written only after the table has been saved, so a failed validation
            // stores nothing.
            SaveSettings();
        }

        // Reports the error under the grids and on the command line and puts the focus on the failing cells.
        private void ShowValidationError(ValidationError error, ArrayList failed)
        {
            string message = LocalResources.GetString("Validation." + error.ToString());
            mMessageLabel.Text = message;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + message);
            // failed holds a row followed by either a column or a second row; with fewer than two
            // entries only the message is shown.
            if (failed == null || failed.Count < 2)
            {
                return;
            }
            DataRow row = (DataRow)failed[0];
            LookupColumn column = failed[1] as LookupColumn;
            if (column != null)
            {
                // The column's descriptor decides which grid holds it, so the focus lands on the
                // grid that shows the bad cell.
                LookupGrid grid = column.LookupColumnDescriptor.IsOutputColumn ? mOutputGrid : mInputGrid;
                grid.SetCurrentCell(row, column);
                grid.Focus();
            }
            else
            {
                // Without a column, the second entry is another row, and both rows are selected
                // together in the input grid.
                mInputGrid.SelectRows(new DataRow[] { row, (DataRow)failed[1] });
                mInputGrid.Focus();
            }
        }

        private string DialogKey
        {
            // The path is the profile key, then the dialogs key, then "LookupDialog", joined with
            // backslashes.
            get { return Util.GetProfileKey() + "\\" + RegistryKeys.Dialogs + "\\" + msRegistryKeyName; }
        }

        private void SaveSettings()
        {
            // CreateSubKey opens the key or creates it, so the first save also works.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DialogKey))
            {
                key.SetValue("Input" + RegistryKeys.ColumnWidths, mInputGrid.GetColumnWidths());
                key.SetValue("Output" + RegistryKeys.ColumnWidths, mOutputGrid.GetColumnWidths());
            }
        }

        private void RestoreSettings()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DialogKey))
            {
                // With no stored key the grids keep the widths from their resources.
                if (key == null)
                {
                    return;
                }
                // A missing value reaches SetColumnWidths as an empty string.
                mInputGrid.SetColumnWidths((string)key.GetValue("Input" + RegistryKeys.ColumnWidths, ""));
                mOutputGrid.SetColumnWidths((string)key.GetValue("Output" + RegistryKeys.ColumnWidths, ""));
            }
        }

        /// <summary>
        /// Both grids stay between BeginInit and EndInit and layout stays suspended while resources
        /// are applied, so settings take effect together.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LookupDialog));
            mInputLabel = new Label();
            mOutputLabel = new Label();
            mInputGrid = new LookupGrid();
            mOutputGrid = new LookupGrid();
            AddPropBtn = new Button();
            mMessageLabel = new Label();
            OkBtn = new Button();
            CancelBtn = new Button();
            HelpBtn = new Button();
            ((ISupportInitialize)mInputGrid).BeginInit();
            ((ISupportInitialize)mOutputGrid).BeginInit();
            SuspendLayout();

            resources.ApplyResources(mInputLabel, "InputLabel");
            resources.ApplyResources(mOutputLabel, "OutputLabel");
            resources.ApplyResources(mInputGrid, "InputGrid");
            // The grids sort through their own menu (by row weight otherwise), never by a header click.
            mInputGrid.Name = "InputGrid";
            mInputGrid.CaptionVisible = false;
            mInputGrid.AllowSorting = false;
            resources.ApplyResources(mOutputGrid, "OutputGrid");
            mOutputGrid.Name = "OutputGrid";
            mOutputGrid.CaptionVisible = false;
            mOutputGrid.AllowSorting = false;
            resources.ApplyResources(AddPropBtn, "AddPropBtn");
            AddPropBtn.Name = "AddPropBtn";
            AddPropBtn.Click += new EventHandler(AddPropBtn_Click);
            resources.ApplyResources(mMessageLabel, "MessageLabel");
            mMessageLabel.ForeColor = Color.DarkRed;
            resources.ApplyResources(OkBtn, "OkBtn");
            OkBtn.Name = "OkBtn";
            OkBtn.DialogResult = DialogResult.OK;
            resources.ApplyResources(CancelBtn, "CancelBtn");
            CancelBtn.Name = "CancelBtn";
            CancelBtn.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(HelpBtn, "HelpBtn");
            HelpBtn.Name = "HelpBtn";
            HelpBtn.Click += delegate { mHelpProvider.InvokeHelp(); };

            AcceptButton = OkBtn;
            CancelButton = CancelBtn;
            resources.ApplyResources(this, "$this");
            Controls.AddRange(new Control[] { mInputLabel, mOutputLabel, mInputGrid, mOutputGrid, AddPropBtn, mMessageLabel, OkBtn, CancelBtn, HelpBtn });
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Name = msRegistryKeyName;
            ((ISupportInitialize)mInputGrid).EndInit();
            ((ISupportInitialize)mOutputGrid).EndInit();
            ResumeLayout(false);
        }
    }
}
