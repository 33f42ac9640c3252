/*
 * Keeps an in-memory grid and a BlockPropertiesTable in step, in two modes chosen by the
 * constructor. In the block editor, mMainGrid edits the table's rows and mCustomGrid mirrors its
 * columns in a single row that holds each column's unmatched value. Outside it, the grid is
 * read-only and its only output is the table index of one chosen row. Edits, pastes, row moves and
 * sorts always write the table first and then redraw grid text from it through
 * ResultBufferToString, so the table stays the source of truth. Table column indices follow grid
 * display order, which is why many handlers index the table by DisplayIndex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal.DatabaseServices;

using Control = System.Windows.Forms.Control;
using TaskDialog = Autodesk.Windows.TaskDialog;
using AcadTaskDialogs = Autodesk.AutoCAD.Internal.AcadTaskDialogs;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    public partial class BlockPropertiesTableDialog : Form
    {
        #region Member variables

        // Registry key name.
        private const string msRegistryKeyName = "BlockPropertiesTableDialog";

        // Window message sent when the dialog is about to close.
        private const int WM_CLOSE = 0x0010;

        // Table object in database.
        private readonly BlockPropertiesTable mTable = null;

        // Mode flags
        private readonly bool mbInBlockEditor = false;
        private readonly bool mbNewButton = false;
        /// <summary>
        /// Direction of the last sort; it flips only when the same column is sorted twice in a row.
        /// </summary>
        private bool mbSortAscending = true;
        /// <summary>
        /// True only while WndProc hands a WM_CLOSE message to the base form, so that cell
        /// validation discards the edit instead of showing dialogs during closing.
        /// </summary>
        private bool mbClosing = false;

        /// <summary>
        /// Column that currently shows a sort glyph, kept so its glyph can be cleared when another
        /// column is sorted.
        /// </summary>
        private DataGridViewColumn mSortColumn = null;
        /// <summary>
        /// Topmost cell of the selection, or the header or custom cell under the cursor, captured
        /// when a context menu opens; the menu and sort handlers act on it, and a null value sends
        /// inserts to the end.
        /// </summary>
        private DataGridViewCell mFirstContextMenuSource = null;
        /// <summary>
        /// Bottommost selected cell captured with mFirstContextMenuSource; used to decide whether
        /// the selection reaches the trailing new-row line.
        /// </summary>
        private DataGridViewCell mLastContextMenuSource = null;
        /// <summary>
        /// Column with the highest DisplayIndex, which UpdateLastColumnWidth stretches to fill any
        /// spare grid width.
        /// </summary>
        private DataGridViewColumn mLastColumn = null;
        /// <summary>
        /// Width the last column had before it was stretched; the stretch is undone down to this
        /// width, never below it.
        /// </summary>
        private int mLastColumnWidth = 0;
        /// <summary>
        /// Re-entry guard: set while this code changes widths itself, so the ColumnWidthChanged
        /// handler neither records the width nor starts another stretch.
        /// </summary>
        private bool mbDisableComputingColumnWidth = false;
        /// <summary>
        /// Set by the first DataError event; handling the event at all keeps the grid from popping
        /// its own error dialog.
        /// </summary>
        private bool mbDataErrorDisplayed = false;
        /// <summary>
        /// Table row that mMainGrid_RowsAdded made for a row begun in the new-row line; only that row
        /// is dropped when the new-row line is removed. Mono's grid also removes (and silently re-adds)
        /// its new-row line when columns change or its handle is created, and that is no abandoned row.
        /// </summary>
        private BlockPropertiesTableRow mRowFromNewRowLine = null;
        /// <summary>
        /// Editing control currently subscribed to PreviewPaste; the grid reuses editing controls,
        /// so this stops one control from being subscribed twice.
        /// </summary>
        private IPasteText mCurrentPasteControl = null;
        /// <summary>
        /// Formatted value the current cell had when it became current; Undo writes it back.
        /// </summary>
        private object mUndoValue = null;
        private int mActiveRowIndex = -1;
        /// <summary>
        /// Grid row to preselect when the read-only dialog loads; -1 or any out-of-range value
        /// means no preselection.
        /// </summary>
        private readonly int mInitialActiveRowIndex = -1;
        /// <summary>
        /// True while a current cell exists and mUndoValue belongs to it.
        /// </summary>
        private bool mbUndoable = false;

        // Auxiliary object for providing context sensitive help.
        private Autodesk.AutoCAD.Internal.Forms.HelpProvider mHelpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();

        #endregion

        #region Construction/Destruction

        // Constructor.
        public BlockPropertiesTableDialog(BlockPropertiesTable table, bool inBlockEditor, int activeRow, bool bNewButton)
        {
            // Controls must exist before the mode-specific wiring below touches them.
            InitializeComponent();

            // Store the arguments before LoadData runs, because LoadData and the column handlers
            // read these fields.
            mTable = table;
            mbInBlockEditor = inBlockEditor;
            mInitialActiveRowIndex = activeRow;
            mbNewButton = bNewButton;

            // Editing handlers are attached only in block-editor mode, so the read-only grid has
            // no validation, parsing, paste or column syncing.
            if (this.InBlockEditor)
            {
                // Each opening handler records which cell or header the menu acts on and enables
                // or cancels items.
                mCellMenu.Opening += new CancelEventHandler(CellContextMenu_Opening);
                mColumnHeaderMenu.Opening += new CancelEventHandler(HeaderContextMenu_Opening);
                mLastValueMenu.Opening += new CancelEventHandler(LastValueMenu_Opening);

                // mCustomGrid handlers keep its one row in line with mMainGrid in scroll position
                // and column widths, and parse typed unmatched values.
                mCustomGrid.Scroll += new ScrollEventHandler(mCustomGrid_Scroll);
                mCustomGrid.CellFormatting += new DataGridViewCellFormattingEventHandler(mCustomGrid_CellFormatting);
                mCustomGrid.CellParsing += new DataGridViewCellParsingEventHandler(mCustomGrid_CellParsing);
                mCustomGrid.ColumnWidthChanged += new DataGridViewColumnEventHandler(mCustomGrid_ColumnWidthChanged);

                // ColumnAdded and ColumnRemoved are attached before LoadData adds columns, so
                // every loaded column gets its mirror column in mCustomGrid.
                mMainGrid.Scroll += new ScrollEventHandler(mMainGrid_Scroll);
                mMainGrid.KeyDown += new KeyEventHandler(mMainGrid_KeyDown);
                mMainGrid.CellValidating += new DataGridViewCellValidatingEventHandler(mMainGrid_CellValidating);
                mMainGrid.CellParsing += new DataGridViewCellParsingEventHandler(mMainGrid_CellParsing);
                mMainGrid.ColumnAdded += new DataGridViewColumnEventHandler(mMainGrid_ColumnAdded);
                mMainGrid.ColumnRemoved += new DataGridViewColumnEventHandler(mMainGrid_ColumnRemoved);
                mMainGrid.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(mMainGrid_ColumnHeaderMouseClick);
                mMainGrid.ColumnDisplayIndexChanged += new DataGridViewColumnEventHandler(mMainGrid_ColumnDisplayIndexChanged);
                mMainGrid.DataError += new DataGridViewDataErrorEventHandler(mMainGrid_DataError);
                mMainGrid.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(mMainGrid_EditingControlShowing);
                mMainGrid.CellPainting += new DataGridViewCellPaintingEventHandler(mMainGrid_CellPainting);
                mMainGrid.CurrentCellChanged += new EventHandler(mMainGrid_CurrentCellChanged);

                // Without a cancel button, Escape is handled by
                // BlockPropertiesTableDialog_KeyDown, which closes the dialog only when no cell is
                // being edited.
                this.CancelButton = null;
                this.KeyDown += new KeyEventHandler(BlockPropertiesTableDialog_KeyDown);
                FormClosing += new FormClosingEventHandler(BlockPropertiesTableDialog_FormClosing);
                // AllowUserToAddRows adds a trailing new-row line, which mMainGrid_RowsAdded turns
                // into a real table row once the user starts typing in it.
                mMainGrid.ContextMenuStrip = this.mCellMenu;
                mMainGrid.AllowUserToAddRows = true;
                // Equal row header widths let columns with the same width sit at the same
                // horizontal position in both grids.
                mMainGrid.RowHeadersWidth = mCustomGrid.RowHeadersWidth;

                // Tooltip descripton for tables and parameters.
                this.mHelpProvider.SetToolTip(this.mMainGrid);
                this.mHelpProvider.SetToolTip(this.mAddPropBtn);
                this.mHelpProvider.SetToolTip(this.mAuditBtn);
                this.mHelpProvider.Add(this.mMustMatch, HIDC_BTABLEDIALOG_ALLOWCUSTOM);
                this.mHelpProvider.Add(this.mCustomGridLabel, HIDC_BTABLEDIALOG_LABEL);
                this.mHelpProvider.Add(this.mCustomGrid, HIDC_BTABLEDIALOG_CUSTOMGRID);

                // Column header tooltips are built on demand from the parameter name and
                // description.
                mHelpProvider.ToolTip.NeedToolTip += new EventHandler<Autodesk.Internal.Windows.NeedToolTipEventArgs>(mHelpProvider_NeedToolTip);

                if (this.HasNewButton)
                {
                    this.mHelpProvider.SetToolTip(this.mNewPropBtn);
                }
                else
                {
                    // Hiding the New button requires a toolstrip layout pass so the remaining
                    // buttons close the gap.
                    mNewPropBtn.Visible = false;
                    toolStrip1.PerformLayout();
                }
            }
            else
            {
                // Read-only mode selects whole rows, one at a time, so exactly one table row can
                // be chosen.
                mMainGrid.ReadOnly = true;
                mMainGrid.MultiSelect = false;
                mMainGrid.RowHeadersVisible = false;
                mMainGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                // The grid grows downward by the space the hidden custom grid leaves free.
                mMainGrid.Height += mCustomGrid.Bottom - mMainGrid.Bottom;

                // Double-clicking the selected row confirms it; SortCompare orders rows by the raw
                // values that LoadData stores in cell tags.
                mMainGrid.MouseDoubleClick += new MouseEventHandler(mMainGrid_DoubleClick);
                mMainGrid.SelectionChanged += new EventHandler(mMainGrid_SelectionChanged);
                mMainGrid.SortCompare += new DataGridViewSortCompareEventHandler(mMainGrid_SortCompare);
                mMainGrid.ColumnDisplayIndexChanged += new DataGridViewColumnEventHandler(mMainGrid_ColumnDisplayIndexChanged);
                this.Load += new EventHandler(BlockPropertiesTableDialog_Load);

                label1.Visible = true;
                this.mCustomGridLabel.Visible = false;
                this.mMustMatch.Visible = false;
                this.toolStrip1.Visible = false;
                this.mCustomGrid.Visible = false;
                // OK stays disabled until mMainGrid_SelectionChanged sees exactly one selected
                // row.
                this.mOkBtn.Enabled = false;

                // Tooltip descripton of assigned parameter.
                this.mHelpProvider.Add(this.mMainGrid, HIDC_BTABLEDIALOG_MAINGRID);
            }

            mHelpProvider.HelpTopic = msRegistryKeyName;

            // Runs last, after every handler is attached and every field is set.
            LoadData();
        }

        // Disable data error dialog popup.
        private void mMainGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Only one flag is set; no message is shown, and the grid's default error dialog is
            // suppressed because this event has a handler.
            if (mbDataErrorDisplayed)
            {
                return;
            }

            mbDataErrorDisplayed = true;
        }

        private void BlockPropertiesTableDialog_Load(object sender, EventArgs e)
        {
            // mInitialActiveRowIndex is a grid row index; selecting it fires SelectionChanged,
            // which enables OK and sets ActiveRowIndex.
            if (mInitialActiveRowIndex >= 0 && mInitialActiveRowIndex < mMainGrid.Rows.Count)
            {
                mMainGrid.Rows[mInitialActiveRowIndex].Selected = true;
            }
            else
            {
                mMainGrid.ClearSelection();
            }
        }

        // Close the dialog.
        private void BlockPropertiesTableDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Escape closes the dialog only when no cell is in edit mode; while editing,
                // mMainGrid_KeyDown cancels only the edit.
                if (mMainGrid.CurrentCell == null || (mMainGrid.CurrentCell != null && mMainGrid.CurrentCell.IsInEditMode == false))
                {
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                }
            }
        }

        // Add all the property columns to the list and fill all the parameter values.
        private void LoadData()
        {
            // Rows are cleared before columns, and both are rebuilt from mTable, so repeated loads
            // never leave stale cells.
            mMainGrid.Rows.Clear();
            mMainGrid.Columns.Clear();

            // Rows are added once, right after the first column exists, since a grid cannot hold
            // rows without columns.
            int rowCount = mTable.Rows.Count;

            for (int i = 0; i < mTable.Columns.Count; i++)
            {
                // Adding the column fires mMainGrid_ColumnAdded in block-editor mode, which builds
                // the matching custom grid column.
                mMainGrid.Columns.Add(CreateDataGridViewColumn(mTable.Columns[i]));

                if (i == 0 && rowCount > 0)
                {
                    mMainGrid.Rows.Add(rowCount);
                }

                for (int j = 0; j < rowCount; j++)
                {
                    // The parameter is disposed after each cell is formatted.
                    using (IParameter parameter = mTable.Columns[i].Parameter)
                    {
                        // Format the value as the string for display
                        mMainGrid[i, j].Value = ResultBufferToString(mTable.Rows[j][i], parameter);

                        // For read only table, we store the result buffer as a tag, since we don't need to write back to the table.
                        if (!this.InBlockEditor)
                        {
                            // Keeping the raw buffer lets mMainGrid_SortCompare order rows by
                            // value rather than by displayed text.
                            mMainGrid[i, j].Tag = mTable.Rows[j][i];
                        }
                    }
                }
            }

            // Reading MustMatch into the checkbox fires mAllowCustom_CheckedChanged only when the
            // value differs from the current checkbox state.
            if (InBlockEditor)
            {
                mMustMatch.Checked = mTable.MustMatch;
            }
            else
            {
                // Update the width of last columns
                UpdateLastColumn();
            }
        }

        // Create DataGridViewColumn for specified column.
        // Use ListValueSetColumn for the column with a defined value set.
        // Use IncrementValueSetColumn for the column with an increment value set.
        // Use the regular DataGridViewPasteTextBoxColumn for the otherwise.
        private DataGridViewColumn CreateDataGridViewColumn(BlockPropertiesTableColumn column)
        {
            // Read-only grids get plain text columns that keep the grid's automatic sorting, which
            // mMainGrid_SortCompare then drives.
            if (!this.InBlockEditor)
            {
                // For read only table, create the regular column is enough.
                DataGridViewColumn r1 = new DataGridViewTextBoxColumn();
                r1.Tag = column;
                r1.ReadOnly = true;
                r1.DefaultCellStyle.WrapMode = DataGridViewTriState.True;

                using (IParameter parameter = column.Parameter)
                {
                    r1.HeaderText = parameter.Name;
                }
                return r1;
            }

            // For the editable column, we create special columns to support value set
            DataGridViewColumn result = null;
            // The value set type picks the editor: list, increment, or free text.
            using (IParameter parameter = column.Parameter)
            {
                ParameterValueSet valueSet = parameter.ValueSet;

                // Support list value set
                ParameterValueSetList valueSetList = valueSet as ParameterValueSetList;
                if (valueSetList != null)
                {
                    // Create special column for list value set
                    ListValueSetColumn listColumn = new ListValueSetColumn();
                    // Copied into a new list so the default value can be added and the list sorted
                    // without touching the value set.
                    List<ResultBuffer> valueSets = new List<ResultBuffer>(valueSetList.Values);

                    // In case ComboBoxEditControl cannot recognize default value assigned in block definition,
                    // we add it in the candidate list to avoid "default value not list in value set" exception.
                    if (!valueSets.Contains(column.DefaultValue))
                    {
                        // Without this, a default value missing from the list would leave the
                        // combo box unable to show the cell.
                        valueSets.Add(column.DefaultValue);
                    }

                    // Sort the value set.
                    valueSets.Sort(delegate(ResultBuffer x, ResultBuffer y) { return CompareResultBuffer(x, y); });

                    // Fill in the value set.
                    foreach (ResultBuffer buf in valueSets)
                    {
                        // Format the value for display.
                        listColumn.Items.Add(ResultBufferToString(buf, parameter));
                    }

                    // Assign this column to as our return value.
                    result = listColumn;
                }
                else
                {
                    // A parameter whose value set is neither a list nor an increment falls through
                    // to the plain text column.
                    ParameterValueSetIncrement valueSetIncrement = valueSet as ParameterValueSetIncrement;
                    if (valueSetIncrement != null)
                    {
                        // Create special column for increment value set.
                        IncrementValueSetColumn incrementColumn = new IncrementValueSetColumn();
                        incrementColumn.Increment = valueSetIncrement.Increment;

                        // Assign this column to as our return value.
                        result = incrementColumn;
                    }
                    else
                    {
                        // For all the other cases, we return the normal textbox based column.
                        DataGridViewPasteTextBoxColumn textColumn = new DataGridViewPasteTextBoxColumn();

                        // Support multiline text editing for text attributes.
                        if (DwgDataType.DwgText == parameter.DataType)
                        {
                            // Only a text-typed parameter whose parameter object is a multiline
                            // attribute definition gets multiline editing.
                            using (DBObject obj = parameter.ParameterObject)
                            {
                                AttributeDefinition attrdef = obj as AttributeDefinition;
                                if (attrdef != null && attrdef.IsMTextAttributeDefinition)
                                {
                                    textColumn.Multiline = true;
                                }
                            }
                        }


                        // Assign this column to as our return value.
                        result = textColumn;
                    }
                }

                // Every grid column keeps its BlockPropertiesTableColumn in Tag; refresh, parse,
                // sort and tooltip handlers all read the column back from Tag.
                result.Tag = column;
                result.HeaderText = parameter.Name;

                // Update customized look; make sure the column header style assigned in constructor won't be overridden.
                if (column.Editable == false)
                {
                    // Non-editable columns are locked and drawn in gray; the style is reassigned
                    // so the change takes effect.
                    result.ReadOnly = true;
                    DataGridViewCellStyle style = result.DefaultCellStyle;
                    style.ForeColor = style.SelectionForeColor = Color.Gray;
                    result.DefaultCellStyle = style;
                }
            }

            // We have our own implementation of sorting.
            result.SortMode = DataGridViewColumnSortMode.Programmatic;

            // Sort mode is programmatic, so a header click never reorders rows by itself; sorting
            // goes through sortColumnToolStripMenuItem_Click, which sorts the table first.
            return result;
        }

        // Refresh all the data grid (from row 0.)
        private void mMainGrid_Refresh()
        {
            // Redraws every table row, which skips the trailing new-row line of the grid.
            mMainGrid_Refresh(0, mTable.Rows.Count);
        }

        // Start from given row.
        private void mMainGrid_Refresh(int rowIndex)
        {
            // Redraws one row.
            mMainGrid_Refresh(rowIndex, 1);
        }

        // Start from given row and add refresh multiple rows.
        private void mMainGrid_Refresh(int rowBegin, int count)
        {
            // The range is clamped to the table: mMainGrid_Refresh(5, 10) on an 8-row table
            // redraws rows 5 to 7, and a start past the end draws nothing.
            if (rowBegin < 0)
            {
                rowBegin = 0;
            }

            if (rowBegin + count > mTable.Rows.Count)
            {
                count = mTable.Rows.Count - (rowBegin);
            }

            // For each of column.
            for (int i = 0; i < mMainGrid.Columns.Count; i++)
            {
                // Cells are read by column object rather than by index, so the text stays right
                // whatever the column order.
                BlockPropertiesTableColumn column = mMainGrid.Columns[i].Tag as BlockPropertiesTableColumn;
                using (IParameter parameter = column.Parameter)
                {
                    // For each of row
                    for (int j = rowBegin; j < rowBegin + count; j++)
                    {
                        // Refresh formatted text.
                        mMainGrid[i, j].Value = ResultBufferToString(mTable.Rows[j][column], parameter);
                    }
                }
            }
        }

        private void mMainGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
        }

        // Make sure only unique values in the column, check for value set.
        private void mMainGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // The trailing new-row line has no table row yet, so it is not validated.
            if (e.RowIndex >= mTable.Rows.Count)
            {
                return;
            }

            // While the form closes or the Cancel button is taking focus, the edit is dropped so
            // no dialog blocks the close.
            if (mbClosing || this.mCancelBtn.BecomingActiveButton)
            {
                mMainGrid.CancelEdit();
                return;
            }

            // Unchanged cells need no check, which also avoids dialogs when focus merely passes
            // through a cell.
            if (mMainGrid.IsCurrentCellDirty == false)
            {
                return;
            }

            using (IParameter parameter = (mMainGrid.Columns[e.ColumnIndex].Tag as BlockPropertiesTableColumn).Parameter)
            {
                // A null formatted value is treated as an empty string, which StringToResultBuffer
                // turns into an empty buffer.
                string str = e.FormattedValue == null ? string.Empty : e.FormattedValue.ToString();
                ResultBuffer buf = StringToResultBuffer(str, parameter);

                // A null buffer means the text could not be parsed for the parameter's type; the
                // edit is cancelled so the cell keeps focus.
                if (buf == null)
                {
                    TaskDialog dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableInvalidCharacter, null);
                    dialog.Show(this);
                    e.Cancel = true;
                    return;
                }

                ParameterValueSet valueSet = parameter.ValueSet;

                // Empty text is always allowed, so the value set check is skipped for it.
                if (str != string.Empty && valueSet != null && valueSet.ValueIsLegal(buf) == false)
                {
                    // If the typed value and the closest legal value print the same text, for
                    // example because display rounding hides the difference, the value is accepted
                    // silently.
                    string str1 = ResultBufferToString(valueSet.GetClosestLegalValue(buf), parameter);

                    str = ResultBufferToString(buf, parameter);
                    if (str.CompareTo(str1) == 0)
                    {
                        return;
                    }

                    // The warning does not cancel the edit; mMainGrid_CellParsing then replaces
                    // the value with the closest legal one.
                    TaskDialog dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableOutofValueSet, null);
                    dialog.Show(this);
                }
            }
        }

        // Validate and store the text in the cell.
        private void mMainGrid_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            // Runs after validation passes, so parse failures were already rejected by
            // mMainGrid_CellValidating.
            string str = e.Value.ToString();

            using (IParameter parameter = (mMainGrid.Columns[e.ColumnIndex].Tag as BlockPropertiesTableColumn).Parameter)
            {
                ParameterValueSet valueSet = parameter.ValueSet;

                // An illegal non-empty value is snapped to the value set's closest legal value
                // before it reaches the table.
                ResultBuffer buf = StringToResultBuffer(str, parameter);
                // If the user enters a value not in the value set, adjust to the closeset word.
                if (string.IsNullOrEmpty(str) == false && valueSet != null && valueSet.ValueIsLegal(buf) == false)
                {
                    buf = valueSet.GetClosestLegalValue(buf);
                }

                // The table is addressed by DisplayIndex because
                // mMainGrid_ColumnDisplayIndexChanged keeps table column order equal to display
                // order.
                mTable.Rows[e.RowIndex][mMainGrid.Columns[e.ColumnIndex].DisplayIndex] = buf;
                // The cell text is reformatted from what the table actually stored, so the grid
                // shows the snapped value, not the typed one.
                e.Value = ResultBufferToString(mTable.Rows[e.RowIndex][mMainGrid.Columns[e.ColumnIndex].DisplayIndex], parameter);
                // Tells the grid the value is already converted, so it keeps this string and skips
                // its own parsing.
                e.ParsingApplied = true;
                // The whole row is redrawn so every cell shows what the table now holds.
                mMainGrid_Refresh(e.RowIndex);
            }
        }

        // Add table rows.
        private void mMainGrid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Normally the grid has one row more than the table, the trailing new-row line. A
            // further row appears only when the user starts typing in that line: with 3 table rows
            // and 4 grid rows, typing adds grid row 4, so the count reaches 5, which is more than
            // 3 + 1.
            if (mMainGrid.AllowUserToAddRows &&
                mMainGrid.RowCount > mTable.Rows.Count + 1)
            {
                // The row being typed in becomes a real table row.
                mTable.Rows.AddItem();

                // e.RowIndex is the fresh new-row line, so the row above it is the one just paired
                // with the table.
                int rowIndex = e.RowIndex - 1;
                mMainGrid.Rows[rowIndex].Tag = mTable.Rows[rowIndex];
                mRowFromNewRowLine = mTable.Rows[rowIndex];
            }
            else
            {
                // Reached by programmatic inserts such as insertRowToolStripMenuItem_Click and
                // LoadData, where the table already has the row.
                if (InBlockEditor)
                {
                    // If the added row is inserted, refresh all the rows.
                    for (int i = (e.RowIndex - 1 < 0 ? 0 : e.RowIndex - 1); i < mMainGrid.Rows.Count - 1; i++)
                    {
                        // Tags from the row before the insert point through the last data row are
                        // reset, because an insert shifts every later row's table index.
                        mMainGrid.Rows[i].Tag = mTable.Rows[i];
                    }
                }
                else
                {
                    // Just a regular inserting to the end.
                    for (int rowIndex = e.RowIndex; rowIndex < e.RowIndex + e.RowCount; rowIndex++)
                    {
                        // In read-only mode each row is tagged with its table row, so
                        // mMainGrid_SelectionChanged can map a sorted grid row back to the table.
                        mMainGrid.Rows[rowIndex].Tag = mTable.Rows[rowIndex];
                    }
                }
            }
        }

        // When the new empty row is removed, remove the corresponding row from database.
        private void mMainGrid_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // Matches only a single row removed at the very end while the table still counts one
            // row per remaining grid row, the state left when a row begun in the new-row line is
            // abandoned.
            if (e.RowCount == 1 && e.RowIndex == mMainGrid.Rows.Count && e.RowIndex == mTable.Rows.Count)
            {
                int rowIndex = e.RowIndex - 1;

                if (rowIndex < 0) return;
                if (mTable.Rows[rowIndex] != mRowFromNewRowLine) return;

                // The table row that mMainGrid_RowsAdded created is dropped, and the grid row now
                // at that index is blanked.
                mTable.Rows.Remove(rowIndex);

                foreach (DataGridViewCell cell in mMainGrid.Rows[rowIndex].Cells)
                {
                    cell.Value = string.Empty;
                }
            }
        }

        // When a new column is added to the mTable, it is a sign that the mMainGrid was updated.
        // So we just do assert for mCustomGrid.
        private void mMainGrid_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            // Every main grid header gets the header menu for sorting, sizing and deleting
            // columns.
            e.Column.HeaderCell.ContextMenuStrip = mColumnHeaderMenu;
            //  Add column to mCustomGrid
            DataGridViewColumn newCol = new DataGridViewTextBoxColumn();
            // The mirror column shares the table column through Tag, and its position matches the
            // main column's index, which mMainGrid_ColumnRemoved and the width handlers depend on.
            newCol.Tag = e.Column.Tag;
            mCustomGrid.Columns.Add(newCol);
            // The custom grid's only row is created with its first column.
            if (mCustomGrid.Rows.Count == 0)
            {
                mCustomGrid.Rows.Add(1);
            }

            BlockPropertiesTableColumn btableCol = e.Column.Tag as BlockPropertiesTableColumn;
            using (IParameter parameter = btableCol.Parameter)
            {
                // Only the first typed value is read: a type code of DxfCode.Invalid shows the
                // localized "**Last**" label, and an empty buffer leaves the cell blank.
                ResultBuffer unmatchedBuf = btableCol.UnmatchedValue;

                foreach (TypedValue tv in unmatchedBuf)
                {
                    if (tv.TypeCode == (int)DxfCode.Invalid)
                    {
                        mCustomGrid[newCol.Index, 0].Value = LocalResources.GetString("**Last**");
                        break;
                    }

                    mCustomGrid[newCol.Index, 0].Value = ResultBufferToString(unmatchedBuf, parameter);

                    break;
                }

                // Only text-typed parameters without a value set accept a typed unmatched value;
                // all others are gray and read-only.
                if (parameter.DataType != DwgDataType.DwgText || parameter.ValueSet != null)
                {
                    newCol.ReadOnly = true;
                    newCol.DefaultCellStyle.ForeColor = newCol.DefaultCellStyle.SelectionForeColor = Color.Gray;
                }
                else
                {
                    // Editable unmatched cells get the menu that resets them to the last-value
                    // marker.
                    newCol.ContextMenuStrip = this.mLastValueMenu;
                }
            }

            // A new column may become the last displayed column, which changes which column is
            // stretched.
            UpdateLastColumn();
        }

        // When a mMainGrid column is removed, remove the corresponding mCustomGrid column.
        private void mMainGrid_ColumnRemoved(object sender, DataGridViewColumnEventArgs e)
        {
            // Relies on both grids holding a column's pair at the same index.
            mCustomGrid.Columns.Remove(mCustomGrid.Columns[e.Column.Index]);
            UpdateLastColumn();
        }

        // Keep the column widths of mMainGrid and mCustomGrid aligned.
        private void mMainGrid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // The custom grid column at the same index takes the new width, keeping both grids
            // aligned.
            if (InBlockEditor)
            {
                mCustomGrid.Columns[e.Column.Index].Width = e.Column.Width;

                // A width change made by the user on the last column becomes its new natural
                // width, but changes made while the guard is set do not.
                if (mbDisableComputingColumnWidth == false && e.Column == mLastColumn)
                {
                    mLastColumnWidth = mLastColumn.Width;
                }
            }
            // Any width change alters the spare width, so the last column is refitted.
            UpdateLastColumnWidth();
        }

        // When column order is changed, update the corresponding column order in table.
        private void mMainGrid_ColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (InBlockEditor)
            {
                // Skipped while the custom grid still holds a column the main grid has already
                // lost, since indices would not line up.
                if (mCustomGrid.Columns.Count > mMainGrid.Columns.Count)
                {
                    return;
                }

                // The table column is moved to the new display position, so table index and
                // display index stay equal.
                BlockPropertiesTableColumn column = (BlockPropertiesTableColumn)e.Column.Tag;

                if (mTable.Columns.GetIndex(column) != e.Column.DisplayIndex)
                {
                    mTable.Columns.Move(column, e.Column.DisplayIndex);
                }
                // The mirror column is moved to the same display position so both grids show
                // columns in one order.
                mCustomGrid.Columns[e.Column.Index].DisplayIndex = e.Column.DisplayIndex;
            }

            // A reorder can change which column is displayed last.
            if (mLastColumn == null || mLastColumn.DisplayIndex != mMainGrid.Columns.Count - 1)
            {
                UpdateLastColumn();
            }
        }


        /// <summary>
        /// A resized grid changes the spare width the last column must fill.
        /// </summary>
        private void mMainGrid_ClientSizeChanged(object sender, EventArgs e)
        {
            UpdateLastColumnWidth();
        }

        // Find the last diaplayed column.
        private void UpdateLastColumn()
        {
            // Check the common case first - no last column has changed.
            if (mLastColumn != null && mLastColumn.DisplayIndex == mMainGrid.Columns.Count - 1)
            {
                // The last column is unchanged, so only its width needs refitting.
                UpdateLastColumnWidth();
                return;
            }

            // The old last column and its natural width are kept so the stretch can be taken off
            // it.
            DataGridViewColumn previousLastColumn = mLastColumn;
            int lastColumnWidth = mLastColumnWidth;
            // A linear scan finds the highest DisplayIndex and records that column's current width
            // as its natural width.
            mLastColumn = null;
            mLastColumnWidth = 0;
            // Find the last column based on display index.
            foreach (DataGridViewColumn col in mMainGrid.Columns)
            {
                if (mLastColumn == null || mLastColumn.DisplayIndex < col.DisplayIndex)
                {
                    mLastColumn = col;
                    mLastColumnWidth = col.Width;
                }
            }
            // If the old last column is still in the grid, resetting its width fires
            // ColumnWidthChanged, which refits the new last column; otherwise the refit is done
            // here.
            if (previousLastColumn != null && previousLastColumn.DataGridView != null)
            {
                previousLastColumn.Width = lastColumnWidth;
            }
            else
            {
                UpdateLastColumnWidth();
            }
        }
        /// <summary>
        /// Stretches or shrinks the last column so the columns exactly fill the grid's client
        /// width. Example: client width 500, row headers 40 in the editor (so 42 fixed), columns
        /// 100, 150 and 120 → total 412, spare 88, last column becomes 208. If the grid then
        /// narrows by 50, the last column drops to 158, never below its natural 120.
        /// </summary>
        private void UpdateLastColumnWidth()
        {
            // The guard stops re-entry from the ColumnWidthChanged event that this method
            // triggers.
            if (mbDisableComputingColumnWidth || mLastColumn == null)
                return;

            mbDisableComputingColumnWidth = true;
            // The fixed space is the row header width plus 2 in the editor and 3 in read-only
            // mode, where row headers are hidden.
            int ColumnSpacesWidth = this.InBlockEditor ? mMainGrid.RowHeadersWidth + 2 : 3;
            foreach (DataGridViewColumn column in mMainGrid.Columns)
                ColumnSpacesWidth += column.Width;

            // A positive value is spare room; a negative value means the columns overflow the
            // client area.
            int chg = mMainGrid.ClientSize.Width - ColumnSpacesWidth;

            // Shrinking is capped at the width gained by stretching, so the last column never goes
            // below mLastColumnWidth.
            if (chg > 0)
                mLastColumn.Width += chg;
            else if (chg < 0)
                mLastColumn.Width = mLastColumn.Width - (Math.Min(-chg, mLastColumn.Width - mLastColumnWidth));

            // Width changes from here on are the user's again.
            mbDisableComputingColumnWidth = false;
        }

        /// <summary>
        /// Any header click sorts by that column; the header cell is stored as the menu source
        /// because sortColumnToolStripMenuItem_Click reads the column from it.
        /// </summary>
        private void mMainGrid_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // An empty cell may be used for the sorting.
            mFirstContextMenuSource = mLastContextMenuSource = mMainGrid.Columns[e.ColumnIndex].HeaderCell;

            sortColumnToolStripMenuItem_Click(null, null);
        }

        // Clear the selection if clicked the blank area.
        private void mMainGrid_Click(object sender, EventArgs e)
        {
            // Click carries no coordinates, so the cursor position is hit-tested instead.
            Point clientPoint = mMainGrid.PointToClient(Cursor.Position);
            DataGridView.HitTestInfo hitTest = mMainGrid.HitTest(clientPoint.X, clientPoint.Y);

            if (hitTest.Type == DataGridViewHitTestType.None)
            {
                mMainGrid.ClearSelection();
            }
        }

        // Keep the cells of mMainGrid and mCustomGrid aligned horizontally.
        private void mMainGrid_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                // The custom grid follows horizontal scrolling so its unmatched values stay under
                // their columns.
                mCustomGrid.HorizontalScrollingOffset = mMainGrid.HorizontalScrollingOffset;
            }
        }

        // Shortcuts for cut/copy/paste/delete
        private void mMainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+X and Ctrl+V are routed to the menu handlers so keyboard and menu behave alike;
            // Ctrl+C is left to the grid, whose copy mode already omits headers.
            if (e.Control == true && e.Alt == false && e.Shift == false)
            {
                if (e.KeyCode == Keys.X)
                {
                    cutToolStripMenuItem_Click(null, null);
                    return;
                }

                if (e.KeyCode == Keys.V)
                {
                    pasteToolStripMenuItem_Click(null, null);
                    return;
                }
            }
            else
            {
                // Delete with no modifiers clears the selected cells, the same as the menu item.
                if (e.Control == false && e.Alt == false && e.Shift == false && e.KeyCode == Keys.Delete)
                {
                    deleteToolStripMenuItem_Click(null, null);
                    return;
                }

                // Escape inside the grid cancels only the current edit.
                if (e.KeyCode == Keys.Escape)
                {
                    mMainGrid.CancelEdit();
                }
            }
        }

        // Update the active row index for value set parameter supporting multiple rows.
        private void mMainGrid_SelectionChanged(object sender, EventArgs e)
        {
            // OK is enabled only with exactly one selected row.
            if (mMainGrid.SelectedRows.Count == 1)
            {
                this.mOkBtn.Enabled = true;
                // The index comes from the row's Tag, so it names the right table row even after
                // the grid has been sorted.
                mActiveRowIndex = mTable.Rows.GetIndex((BlockPropertiesTableRow)(mMainGrid.SelectedRows[0].Tag));
            }
            else
            {
                this.mOkBtn.Enabled = false;
                mActiveRowIndex = -1;
            }
        }

        // Assign value and close.
        private void mMainGrid_DoubleClick(object sender, MouseEventArgs e)
        {
            // Right and middle double-clicks do nothing.
            if (e.Button != MouseButtons.Left)
                return;

            //Check if only one item is there in the selectedrows & double-click is on the selected row: 
            // we are checking the original selection. If we checked the current selection after the double-click, the current selection would be different, since selection is changed in OnClick before OnDoubleClick, hence check will fail.
            // Origin selection is that before click event is handled by the DataGrid.
            if (mMainGrid.SelectedRows.Count == 1)
            {
                DataGridView.HitTestInfo hitTest = mMainGrid.HitTest(e.X, e.Y);
                // Double-click should occur on the same cell as the selected row
                //  If the origin selection is changed by other event, hitTest point is not on an orgin selected row anymore.
                if (hitTest.RowIndex == mMainGrid.SelectedRows[0].Index)
                {
                    // OK carries DialogResult.OK, so clicking it closes the dialog with that
                    // result.
                    mOkBtn.PerformClick();
                }
            }
        }

        // Sort the rows based on the parameter value,
        private void mMainGrid_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            // Sorting uses the raw buffers that LoadData stored in the cell tags, not the
            // displayed text.
            ResultBuffer x = mMainGrid[e.Column.Index, e.RowIndex1].Tag as ResultBuffer;

            ResultBuffer y = mMainGrid[e.Column.Index, e.RowIndex2].Tag as ResultBuffer;

            // Marked handled so the grid uses this result instead of comparing the formatted
            // values.
            e.SortResult = CompareResultBuffer(x, y);
            e.Handled = true;
        }

        // Draw borders for multiline cells.
        private void mMainGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only values that contain a newline are drawn here; all other cells use the grid's
            // default painting.
            if (e.Value != null && e.Value.ToString().IndexOf("\n") != -1)
            {
                e.Handled = true;
                // Selected cells keep the selection colors.
                bool selected = (e.State & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected;
                Color fillColor = selected ? e.CellStyle.SelectionBackColor : e.CellStyle.BackColor;
                Color textColor = selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;

                // The rectangle is one pixel smaller so the fill does not cover the grid lines.
                Rectangle rect = new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width - 1, e.CellBounds.Height - 1);
                using (Brush backBrush = new SolidBrush(fillColor))
                {
                    // Fill the cell so the change is recognizable.
                    e.Graphics.FillRectangle(backBrush, rect);
                }
                // The grid lines are drawn by hand because default painting of this cell is
                // skipped.
                using (Pen gridLinePen = new Pen(mMainGrid.GridColor))
                {
                    // Draw the bottom border.
                    e.Graphics.DrawRectangle(gridLinePen, e.CellBounds.X - 1, e.CellBounds.Y - 1, e.CellBounds.Width, e.CellBounds.Height);
                }
                // Draw the value.
                TextRenderer.DrawText(e.Graphics, e.Value.ToString(), e.CellStyle.Font, rect, textColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis | TextFormatFlags.PreserveGraphicsClipping);
            }
        }

        private void mCustomGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
        }

        // Validate and parse user input.
        private void mCustomGrid_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            // Every parsed value is written straight into the column's UnmatchedValue.
            string str = e.Value.ToString();
            // The label is compared without regard to case, so typing it in any casing selects the
            // last-value mode.
            string lastVal = LocalResources.GetString("**Last**");

            // The column is looked up in mMainGrid by index, which matches because both grids pair
            // columns by index.
            BlockPropertiesTableColumn col = mMainGrid.Columns[e.ColumnIndex].Tag as BlockPropertiesTableColumn;
            using (IParameter parameter = col.Parameter)
            {
                ResultBuffer buf;
                if (str == null || str.Length == 0)
                {
                    // Empty text is stored as a one-item buffer with type code 1 holding the empty
                    // string, not as an empty buffer.
                    buf = new ResultBuffer(new TypedValue(1, str));
                    e.Value = ResultBufferToString(buf, parameter);
                }
                else if (string.Compare(str, lastVal, true) == 0)
                {
                    // An empty buffer marks the last-value mode, the same buffer
                    // lastValueToolStripMenuItem_Click stores.
                    buf = new ResultBuffer();
                    e.Value = lastVal;
                }
                else
                {
                    // Other text is parsed by the parameter's type and shown back in its
                    // normalized form.
                    buf = StringToResultBuffer(str, parameter);
                    e.Value = ResultBufferToString(buf, parameter);
                }

                col.UnmatchedValue = buf;
                // The grid keeps the string set here instead of parsing it again.
                e.ParsingApplied = true;
            }
        }

        // Keep the cells of mMainGrid and mCustomGrid aligned horizontally.
        private void mCustomGrid_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // Width is copied only when it differs; that stops the two width handlers from setting
            // each other's width back and forth.
            if (mMainGrid.Columns[e.Column.Index].Width != e.Column.Width)
            {
                mMainGrid.Columns[e.Column.Index].Width = e.Column.Width;
            }
        }

        // Keep the cells of mMainGrid and mCustomGrid aligned horizontally.
        private void mCustomGrid_Scroll(object sender, ScrollEventArgs e)
        {
            if (e.ScrollOrientation == ScrollOrientation.HorizontalScroll)
            {
                // Offsets are copied only when they differ, so the two scroll handlers do not echo
                // each other.
                if (mCustomGrid.HorizontalScrollingOffset != mMainGrid.HorizontalScrollingOffset)
                {
                    mMainGrid.HorizontalScrollingOffset = mCustomGrid.HorizontalScrollingOffset;
                }
            }
        }

        // Toggle custom input.
        private void mAllowCustom_CheckedChanged(object sender, EventArgs e)
        {
            // Writes to the table only when the value actually changed.
            if (mTable.MustMatch != mMustMatch.Checked)
            {
                mTable.MustMatch = mMustMatch.Checked;
            }

            // Bottom anchors are removed while the form height changes, so the grid and checkbox
            // do not move or stretch during the resize.
            mMainGrid.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            mMustMatch.Anchor = AnchorStyles.Top | AnchorStyles.Left;

            if (mMustMatch.Checked == false)
            {
                // Allowing custom values grows the form by the height from the label to the OK
                // button and shows the custom grid in that space.
                this.Height += mOkBtn.Top - mCustomGridLabel.Top;
                mCustomGridLabel.Visible = mCustomGrid.Visible = true;
            }
            else
            {
                // Requiring a match hides the custom grid and requests a form smaller by the same
                // height.
                mCustomGridLabel.Visible = mCustomGrid.Visible = false;

                int dialogFormBottom = this.Height + (mCustomGridLabel.Top - mOkBtn.Top);

                this.Height = dialogFormBottom;

                // The form may not shrink by the full amount. Example: height 600, label top 400,
                // OK top 480 → requested 520; if the form stops at 550, the difference is 30.
                int delta = this.Height - dialogFormBottom;

                // That leftover height is given to the main grid, and the checkbox moves down by
                // the same amount.
                if (delta != 0)
                {
                    mMustMatch.Top += delta;

                    mMainGrid.Height += delta;
                }
            }
            // Bottom anchors are restored so later user resizes again stretch the grid and keep
            // the checkbox at the bottom.
            mMainGrid.Anchor |= AnchorStyles.Bottom;
            mMustMatch.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        }

        // Add a block parameter (and optionally a block action), both identified by objId, to the property table.
        private void AddColumn(ObjectId objId, string paramName, int index)
        {
            // The new table column is expected at index; callers pass the column count from before
            // the add, so it is the last column.
            mTable.Columns.AddItem(objId, paramName);
            // Adding the grid column fires mMainGrid_ColumnAdded, which creates the mirror column.
            mMainGrid.Columns.Add(CreateDataGridViewColumn(mTable.Columns[index]));

            // When the first column arrives and the grid has no data rows, it gets one row per
            // table row.
            if (mMainGrid.Columns.Count == 1 && mMainGrid.Rows.Count <= 1 && mTable.Rows.Count > 0)
            {
                mMainGrid.Rows.Add(mTable.Rows.Count);
            }
        }

        // Slot for the mAddPropBtn item on the toolstrip.
        private void mAddPropBtn_Click(object sender, EventArgs e)
        {
            // The add dialog is shown modally through the application; cancelling changes nothing.
            using (AddParameterDialog p = new AddParameterDialog(mTable))
            {
                if (DialogResult.OK != AcadApp.ShowModalDialog(p))
                {
                    return;
                }

                // Columns are appended after the existing ones, so index starts at the current count
                // and rises by one per chosen item.
                int index = mTable.Columns.Count;

                foreach (AddParameterDialog.ItemDescription itemDescription in p.ItemDescriptions)
                {
                    AddColumn(itemDescription.mObjId, itemDescription.msParamName, index);
                    ++index;
                }
            }
            // A full redraw fills the new columns with the values the table holds.
            mMainGrid_Refresh();
        }

        // Slot for the New item on the toolstrip.
        private void mNewPropBtn_Click(object sender, EventArgs e)
        {
            using (NewParameterDialog p = new NewParameterDialog())
            {
                if (DialogResult.OK == AcadApp.ShowModalDialog(p))
                {
                    int index = mTable.Columns.Count;
                    // An empty name is passed for the new column.
                    string paramName = "";
                    AddColumn(p.ParameterId, paramName, index);
                }
            }
            // Runs even when the dialog is cancelled, in which case it only redraws existing
            // values.
            mMainGrid_Refresh();
        }

        // Audit the data
        private void mAuditBtn_Click(object sender, EventArgs e)
        {
            // Validate commits or rejects the pending edit first, so the audit sees current
            // values.
            if (this.Validate() == false)
            {
                return;
            }

            mMainGrid.Focus();

            // Only the first error is reported; running the audit again finds the next one.
            BlockPropertiesTable.AuditError[] errors = mTable.Audit();

            if (errors.Length == 0)
            {
                // No errors found.
                TaskDialog infoDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableNoErrorsFound, null);
                infoDialog.Show(this);
            }
            else
            {
                #region Error Found
                // Old highlights are cleared so only the cells tied to this error stay selected.
                mMainGrid.ClearSelection();
                mCustomGrid.ClearSelection();
                // Display the first error and highlight the related cells
                TaskDialog dialog = null;
                BlockPropertiesTable.AuditError error = errors[0];
                switch (error.Type)
                {
                    // Audit column indices are table indices, which equal display indices, so each
                    // one is mapped back to a grid column index.
                    case BlockPropertiesTable.AuditErrorType.CellNotMatchConstant:
                        // A user input grid cell value is not matched with custom input, and that column disallows custom input.
                        mMainGrid.CurrentCell = mMainGrid[GetColumnIndexFromDisplayIndex(error.ColumnIndex), error.RowIndex];
                        mMainGrid.CurrentCell.Selected = true;
                        dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableAuditCellNotMatchConstant, null);
                        dialog.Show(this);
                        break;
                    // All rows of the duplicate group are selected to show which rows match.
                    case BlockPropertiesTable.AuditErrorType.DunplicateRow:
                        // Two rows have identical value in every cell.
                        foreach (int rowIndex in error.RowIndices)
                        {
                            mMainGrid.Rows[rowIndex].Selected = true;
                        }
                        dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableAuditDunplicateRow, null);

                        // When the user picks the delete-row button, the first duplicate is
                        // deselected so deleteRowToolStripMenuItem_Click removes only the others;
                        // afterwards that first row is reselected.
                        if (dialog.Show(this) == AcadTaskDialogs.AcAuthEnvironBTableAuditDunplicateRow_DeleteRowButon)
                        {
                            // Delete one of row, keep the other one selected.
                            mMainGrid.Rows[error.RowIndices[0]].Selected = false;

                            // Rows are deleted from the bottom up, so error.RowIndices[0] still
                            // names the kept row afterwards as long as it is the lowest index.
                            this.deleteRowToolStripMenuItem_Click(null, null);

                            mMainGrid.ClearSelection();
                            mMainGrid.Rows[error.RowIndices[0]].Selected = true;
                        }
                        break;
                    case BlockPropertiesTable.AuditErrorType.ReferenceNotFound:
                        // A cell in a column references nothing.
                        dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableAuditReferenceNotFound, null);
                        dialog.Show(this);
                        break;
                    case BlockPropertiesTable.AuditErrorType.EmptyCell:
                        // A cell is empty, while there's no default value for it.
                        mMainGrid.CurrentCell = mMainGrid[GetColumnIndexFromDisplayIndex(error.ColumnIndex), error.RowIndex];
                        mMainGrid.CurrentCell.Selected = true;
                        dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableAuditEmptyCell, null);
                        dialog.Show(this);
                        break;
                    // A row is missing for some combination of user input values.
                    case BlockPropertiesTable.AuditErrorType.DefinitionNotMatch:
                        // A defined row has only some of user input values.
                        dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableAuditDefinitionNotMatch, null);

                        // With no menu source, insertRowToolStripMenuItem_Click appends at the
                        // end, so the new row is the table's last row.
                        if (dialog.Show(this) == AcadTaskDialogs.AcAuthEnvironBTableAuditDefinitionNotMatch_AddRowButon)
                        {
                            // Add a new row, change its user input values to default values.
                            mFirstContextMenuSource = null;
                            this.insertRowToolStripMenuItem_Click(null, null);

                            int rowIndex = mTable.Rows.Count - 1;
                            foreach (DataGridViewColumn column in mMainGrid.Columns)
                            {
                                BlockPropertiesTableColumn tableColumn = column.Tag as BlockPropertiesTableColumn;
                                using (IParameter parameter = tableColumn.Parameter)
                                {
                                    // Only cells that are not read-only get the column default;
                                    // read-only columns stay empty.
                                    if (!mMainGrid[column.Index, rowIndex].ReadOnly)
                                    {
                                        mTable.Rows[rowIndex][tableColumn] = tableColumn.DefaultValue;
                                    }
                                }
                            }

                            mMainGrid_Refresh(rowIndex);
                        }
                        break;
                    // The cell is selected first so the user sees it while the dialog is open.
                    case BlockPropertiesTable.AuditErrorType.NotInValueSet:
                        // A cell in a column with value set isn't contained in that value set.
                        mMainGrid.CurrentCell = mMainGrid[GetColumnIndexFromDisplayIndex(error.ColumnIndex), error.RowIndex];
                        mMainGrid.CurrentCell.Selected = true;

                        // Editable columns can be fixed by snapping the value to the closest legal
                        // one; read-only columns only get a notice.
                        if (mTable.Columns[error.ColumnIndex].Editable)
                        {
                            dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableAuditNotInValueSet, null);

                            if (dialog.Show(this) == AcadTaskDialogs.AcAuthEnvironBTableAuditNotInValueSet_UpdateValueButon)
                            {
                                using (IParameter parameter = mTable.Columns[error.ColumnIndex].Parameter)
                                {
                                    ResultBuffer buf = mTable.Rows[error.RowIndex][error.ColumnIndex];

                                    ParameterValueSet valueSet = parameter.ValueSet;
                                    if (valueSet != null)
                                    {
                                        ResultBuffer mActualResultBuffer = parameter.ValueSet.GetClosestLegalValue(buf);

                                        mTable.Rows[error.RowIndex][error.ColumnIndex] = mActualResultBuffer;
                                        mMainGrid_Refresh(error.RowIndex);
                                    }
                                }
                            }
                        }
                        else
                        {
                            dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableAuditNotInValueSetAndReadOnly, null);
                            dialog.Show(this);
                        }
                        break;
                    // These audit results need no action here.
                    case BlockPropertiesTable.AuditErrorType.OK:
                    case BlockPropertiesTable.AuditErrorType.OutofValueSet:
                        break;
                    case BlockPropertiesTable.AuditErrorType.CellEvalError:
                        mMainGrid.CurrentCell = mMainGrid[GetColumnIndexFromDisplayIndex(error.ColumnIndex), error.RowIndex];
                        mMainGrid.CurrentCell.Selected = true;
                        dialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableAuditCellEvalError, null);
                        dialog.Show(this);
                        break;
                }
                #endregion
            }
        }

        // Help for dialog or mouse over items.
        private void BlockPropertiesTableDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // F1 anywhere opens the same help as the Help button, and the event is marked handled
            // so no other help shows.
            mHelpBtn_Click(this, EventArgs.Empty);
            hlpevent.Handled = true;
        }

        // Help for dialog
        private void mHelpBtn_Click(object sender, EventArgs e)
        {
            this.mHelpProvider.InvokeHelp();
        }

        // Audit and confirmation before closing.
        private void BlockPropertiesTableDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing without OK, including through Cancel or Escape, skips the audit and closes
            // at once.
            if (this.DialogResult != DialogResult.OK)
                return;
            // The table is audited again even if no edit happened, so OK cannot save a table with
            // errors unless the user agrees.
            BlockPropertiesTable.AuditError[] errors = mTable.Audit();

            if (errors.Length == 0)
            {
                return;
            }

            TaskDialog closeDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTableErrorClosing, null);

            // Any answer other than the save button keeps the dialog open.
            if (closeDialog.Show(this) != AcadTaskDialogs.AcAuthEnvironBTableErrorClosing_SaveTheBTableButon)
            {
                // Fall back to this dialog
                e.Cancel = true;
            }
        }

        // Do the initialization before header context menu is displayed.
        private void HeaderContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // Without columns there is nothing to act on, so the menu is suppressed.
            if (mMainGrid.Columns.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            mFirstContextMenuSource = mLastContextMenuSource = null;

            Point clientPoint = mMainGrid.PointToClient(Cursor.Position);
            DataGridView.HitTestInfo hitTest = mMainGrid.HitTest(clientPoint.X, clientPoint.Y);

            // Only a right-click on a header opens the menu; elsewhere the source stays null and
            // the menu is cancelled.
            if (hitTest.Type == DataGridViewHitTestType.ColumnHeader)
            {
                mFirstContextMenuSource = mLastContextMenuSource = mMainGrid.Columns[hitTest.ColumnIndex].HeaderCell;
            }

            e.Cancel = (mFirstContextMenuSource == null);
        }

        // Enable/disable items according to the related operations may succeed or not.
        private void CellContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // With no columns the cell menu is suppressed entirely.
            if (mMainGrid.Columns.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            // While a cell is being edited, only Undo is offered, and it cancels the edit.
            if (mMainGrid.IsCurrentCellInEditMode)
            {
                undoToolStripMenuItem.Enabled = true;

                cutToolStripMenuItem.Enabled = false;
                pasteToolStripMenuItem.Enabled = false;
                copyToolStripMenuItem.Enabled = false;
                deleteToolStripMenuItem.Enabled = false;
                insertRowToolStripMenuItem.Enabled = false;
                deleteRowToolStripMenuItem.Enabled = false;
                clearRowToolStripMenuItem.Enabled = false;
                moveUpToolStripMenuItem.Enabled = false;
                moveDownToolStripMenuItem.Enabled = false;
                return;
            }

            // Stays true only if every selected cell is read-only, which disables cut and delete.
            bool hasReadOnly = true;
            mFirstContextMenuSource = mLastContextMenuSource = null;
            // The loop finds the topmost and bottommost selected cells by row index.
            foreach (DataGridViewCell cell in mMainGrid.SelectedCells)
            {
                if (cell.ReadOnly == false)
                {
                    hasReadOnly = false;
                }

                if (mFirstContextMenuSource == null || mFirstContextMenuSource.RowIndex > cell.RowIndex)
                {
                    mFirstContextMenuSource = cell;
                }

                if (mLastContextMenuSource == null || mLastContextMenuSource.RowIndex < cell.RowIndex)
                {
                    mLastContextMenuSource = cell;
                }
            }

            // The last grid row is the new-row line. Example: 3 table rows and 4 grid rows,
            // selection on rows 1–2: the bottom is 2, not 3, so row actions are enabled.
            bool isNotLastRow = mFirstContextMenuSource != null && (mLastContextMenuSource.RowIndex != mMainGrid.Rows.Count - 1);

            // Undo is offered only when the remembered text differs from what the current cell
            // shows now.
            undoToolStripMenuItem.Enabled = mbUndoable && mUndoValue is string && mMainGrid.CurrentCell != null && mMainGrid.CurrentCell.FormattedValue as string != mUndoValue as string;

            cutToolStripMenuItem.Enabled = hasReadOnly ? false : isNotLastRow;
            // Paste needs only a selection, because pasting at the new-row line appends rows.
            pasteToolStripMenuItem.Enabled = (mFirstContextMenuSource != null);
            copyToolStripMenuItem.Enabled = isNotLastRow;
            deleteToolStripMenuItem.Enabled = hasReadOnly ? false : isNotLastRow;
            // Insert is always allowed; with nothing selected it appends.
            insertRowToolStripMenuItem.Enabled = true;
            deleteRowToolStripMenuItem.Enabled = isNotLastRow;
            clearRowToolStripMenuItem.Enabled = isNotLastRow;
            // Move up needs the top row below row 0; in the example above, row 1 can move up.
            moveUpToolStripMenuItem.Enabled = isNotLastRow ? mFirstContextMenuSource.RowIndex > 0 : false;
            // Move down needs the bottom row above the last data row (Rows.Count − 2); in the
            // example, row 2 is already the last data row, so it is disabled.
            moveDownToolStripMenuItem.Enabled = isNotLastRow ? mLastContextMenuSource.RowIndex < mMainGrid.Rows.Count - 2 : false;
        }

        // Validate the context menu source.
        private void LastValueMenu_Opening(object sender, CancelEventArgs e)
        {
            // The source is set only for an editable unmatched cell; otherwise it stays null, and
            // the menu's click handler then does nothing.
            mFirstContextMenuSource = mLastContextMenuSource = null;

            Point clientPoint = mCustomGrid.PointToClient(Cursor.Position);
            DataGridView.HitTestInfo hitTest = mCustomGrid.HitTest(clientPoint.X, clientPoint.Y);

            if (hitTest.Type == DataGridViewHitTestType.Cell
                && !mCustomGrid.Columns[hitTest.ColumnIndex].ReadOnly)
            {
                // The source is a custom grid cell, which lastValueToolStripMenuItem_Click checks
                // before acting.
                mFirstContextMenuSource = mCustomGrid[hitTest.ColumnIndex, hitTest.RowIndex];
            }
        }

        // Sort rows in mMainGrid based on the contaent in selected column
        private void sortColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Sorting needs a header or cell to say which column.
            if (mFirstContextMenuSource == null)
            {
                return;
            }

            // Pending edits are committed first; a failed validation leaves the row order
            // unchanged.
            if (this.Validate() == false)
            {
                return;
            }

            DataGridViewColumn sortColumn = mMainGrid.Columns[mFirstContextMenuSource.ColumnIndex];

            // Sorting the same column again while ascending switches to descending; any other case
            // sorts ascending. Example: A ascending, A again descending, A a third time ascending,
            // then B ascending.
            mbSortAscending = !(sortColumn == mSortColumn && mbSortAscending == true);

            BlockPropertiesTableColumn tableColumn = sortColumn.Tag as BlockPropertiesTableColumn;

            // Whether the sorting canl be succeed may depend on row modification on doing.
            mTable.Rows.Sort(tableColumn, mbSortAscending);
            // The table rows are sorted first, then the grid rows are reordered with a RowsSorter
            // built on that table.
            mMainGrid.Sort(new RowsSorter(mTable));

            // Only one column shows a sort arrow at a time.
            if (mSortColumn != null && mSortColumn != sortColumn)
            {
                mSortColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
            }
            sortColumn.HeaderCell.SortGlyphDirection = mbSortAscending ? SortOrder.Ascending : SortOrder.Descending;

            mSortColumn = sortColumn;
        }

        // Maximize all headings.
        private void maximumAllHeadingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The guard keeps the widths set by auto-resize from being recorded or stretched
            // mid-way.
            mbDisableComputingColumnWidth = true;
            // Each column is sized to fit its header text.
            mMainGrid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.ColumnHeader);
            mbDisableComputingColumnWidth = false;
            // Clearing mLastColumn makes UpdateLastColumn rescan, record the new natural width,
            // and stretch it again.
            mLastColumn = null;
            UpdateLastColumn();
        }

        // Maximize all columns (maximize row heading, maximize header)
        private void maximizeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same pattern as the header sizing, but columns fit their cell contents and ignore
            // headers.
            mbDisableComputingColumnWidth = true;
            mMainGrid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader);
            mbDisableComputingColumnWidth = false;
            mLastColumn = null;
            UpdateLastColumn();
        }

        // Set all column width equally.
        private void sizeColumnsEqualllyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Fill shares the width among the columns by fill weight, and switching back to None
            // keeps those widths while letting the user resize again.
            mbDisableComputingColumnWidth = true;
            // Columns keep the default fill weight here, so they come out equal.
            mMainGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            mMainGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            mbDisableComputingColumnWidth = false;
            mLastColumn = null;
            UpdateLastColumn();
        }

        // Remove columns
        private void deleteColumnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The column comes from the header the menu opened on.
            if (mFirstContextMenuSource == null)
            {
                return;
            }

            // An edit in the column being deleted is discarded; an edit elsewhere must pass
            // validation first.
            if (mMainGrid.IsCurrentCellInEditMode &&
                    mMainGrid.CurrentCell.ColumnIndex == mFirstContextMenuSource.ColumnIndex)
            {
                mMainGrid.CancelEdit();
            }
            else if (this.Validate() == false)
            {
                return;
            }

            // The grid column is read before the removals, since its Tag holds the table column to
            // remove.
            DataGridViewColumn gridCol = mMainGrid.Columns[mFirstContextMenuSource.ColumnIndex];
            // This will bring the event, which is the owner for removing DataGridViewColumn.
            mTable.Columns.Remove(gridCol.Tag as BlockPropertiesTableColumn);
            // Removing the grid column fires mMainGrid_ColumnRemoved, which drops the mirror
            // column and refits the last column.
            mMainGrid.Columns.Remove(gridCol);
            // Remaining rows are redrawn from the table after the column change.
            mMainGrid_Refresh();
        }

        private void lastValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Acts only on a cell that LastValueMenu_Opening found in mCustomGrid.
            if (mFirstContextMenuSource != null && mFirstContextMenuSource.DataGridView == mCustomGrid)
            {
                BlockPropertiesTableColumn column = (BlockPropertiesTableColumn)mCustomGrid.Columns[mFirstContextMenuSource.ColumnIndex].Tag;

                // An empty buffer marks the last-value mode, which mCustomGrid_CellParsing also
                // stores for the typed label.
                column.UnmatchedValue = new ResultBuffer();

                mFirstContextMenuSource.Value = LocalResources.GetString("**Last**");
                mFirstContextMenuSource = null;
            }
        }

        private void undoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // During an edit, Undo discards the typed text.
            if (mMainGrid.CurrentCell != null && mMainGrid.CurrentCell.IsInEditMode)
            {
                mMainGrid.CancelEdit();
            }
            else if (mbUndoable)
            {
                // Outside an edit, the remembered text is put into a fresh editor and committed,
                // so it passes through the usual validation and parsing into the table.
                mMainGrid.BeginEdit(true);
                IDataGridViewEditingControl control = mMainGrid.EditingControl as IDataGridViewEditingControl;
                if (control != null)
                {
                    control.EditingControlFormattedValue = mUndoValue;
                }
                // Ending the edit triggers mMainGrid_CellValidating and mMainGrid_CellParsing.
                mMainGrid.EndEdit();
            }
        }

        // Remember the value of the new current cell for undo.
        private void mMainGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            // Every change of current cell replaces the undo value, so Undo restores only the
            // value the current cell had on entry.
            if (mMainGrid.CurrentCell != null)
            {
                mbUndoable = true;
                mUndoValue = mMainGrid.CurrentCell.FormattedValue;
            }
            else
            {
                // With no current cell, Undo has nothing to restore.
                mbUndoable = false;
                mUndoValue = null;
            }
        }

        // Cut from selected rows
        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copy runs before delete so the clipboard receives the values before they are
            // cleared.
            copyToolStripMenuItem_Click(sender, e);
            deleteToolStripMenuItem_Click(sender, e);
        }

        // Copy from selected rows
        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copy the selected cells in plain text with tab as separator of each value.
            DataObject content = mMainGrid.GetClipboardContent();
            // No content is returned when nothing is selected, and the clipboard is then left
            // untouched.
            if (content != null)
            {
                // The grid's data object holds the selected cells as tab-separated text without
                // headers.
                Clipboard.SetDataObject(content);
            }
        }

        // Enable/disable paste behavior on the editing control as we don't want to deal with data pasted to the string before editing begins.
        private void mMainGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // The grid reuses editing controls, so handlers are swapped only when a different
            // control appears; this keeps a control from being subscribed twice.
            IPasteText control = e.Control as IPasteText;
            if (mCurrentPasteControl == control)
            {
                return;
            }

            // The previous control is unsubscribed before the new one is stored.
            if (mCurrentPasteControl != null)
            {
                mCurrentPasteControl.PreviewPaste -= PasteTextBox_PreviewPaste;
            }

            // Controls that do not implement IPasteText become null here and get no handler.
            mCurrentPasteControl = control;

            if (mCurrentPasteControl != null)
            {
                mCurrentPasteControl.PreviewPaste += PasteTextBox_PreviewPaste;
            }
        }


        private void PasteTextBox_PreviewPaste(object sender, System.ComponentModel.HandledEventArgs e)
        {
            // Another handler already dealt with this paste.
            if (e.Handled)
            {
                return;
            }
            // Clipboard text with no tab or line break is left to the text box's normal paste.
            IDataObject data = Clipboard.GetDataObject();
            if (data == null)
            {
                return;
            }

            // Text of contain muliple rows of table or in RTF format.
            string formattedText = (string)data.GetData(DataFormats.Text);
            if (string.IsNullOrEmpty(formattedText))
            {
                return;
            }

            // A tab or line break means a block of table cells.
            int index = formattedText.IndexOfAny(new char[] { '\t', '\n', '\r' });
            if (index == -1)
            {
                return;
            }

            // Only the text before the first separator goes into the open editor, so the current
            // cell gets its own value.
            string plainText = formattedText.Substring(0, index);

            IPasteText pasteText = mMainGrid.EditingControl as IPasteText;
            if (pasteText == null)
            {
                return;
            }
            // The edit box takes the first value and the default paste is blocked.
            pasteText.PasteText(plainText);
            e.Handled = true;

            // That value is committed through normal validation; if it fails, the rest of the
            // block is not pasted.
            if (this.Validate() == false)
            {
                return;
            }

            // The whole block is then pasted from the top-left selected cell, which writes the
            // first value again along with the rest, and editing reopens.
            pasteToolStripMenuItem_Click(null, null);
            mMainGrid.BeginEdit(false);
        }

        // Paste to rows starting at selected cell.
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Pastes a tab- and newline-separated block into the table, starting at the top-left
            // selected cell and extending rows as needed.
            int rowOrigin;
            int columnOrigin;

            // With nothing selected, pasting starts at row 0, column 0.
            GetTopLeftSelectedCell(out rowOrigin, out columnOrigin);

            // Returns null when the clipboard holds no usable text or the user cancels after a
            // parse error; nothing is changed then.
            System.Data.DataTable content = ValidateClipboardContent(columnOrigin);
            if (content == null)
            {
                return;
            }

            // Example: a 2×2 block pasted at row 2, column 1 of a 3-row, 2-column table writes
            // column 1 of row 2, appends row 3 for the second line, and drops the second column
            // each time because column 2 does not exist.
            for (int rowIndex = 0; rowIndex < content.Rows.Count; rowIndex++)
            {
                int row = rowOrigin + rowIndex;

                // Reaching the table's end appends one row through the insert handler, which
                // places it before the new-row line.
                if (row == mTable.Rows.Count) // Add a row when pasting reaches the end.
                {
                    mFirstContextMenuSource = null;
                    this.insertRowToolStripMenuItem_Click(null, null);
                }
                else if (row > mTable.Rows.Count)
                {
                    // We don't want to add row if the for loop handling row moves on to the next row. 
                    break;
                }

                // Clipboard columns past the table's last column are ignored.
                for (int columnIndex = 0; columnIndex < content.Columns.Count; columnIndex++)
                {
                    int column = columnOrigin + columnIndex;

                    if (column >= mTable.Columns.Count)
                    {
                        break;
                    }

                    // Read-only table columns are skipped.
                    if (mTable.Columns[column].Editable)
                    {
                        // Cells that failed to parse, or that belong to skipped columns, are still
                        // strings, so the cast gives null and the cell is left unchanged.
                        ResultBuffer buf = content.Rows[rowIndex][columnIndex] as ResultBuffer;
                        if (buf != null)
                        {
                            mTable.Rows[row][column] = buf;
                        }
                    }
                }
            }
            // Only the pasted rows are redrawn, and mMainGrid_Refresh clamps the range to the
            // table.
            this.mMainGrid_Refresh(rowOrigin, content.Rows.Count);
        }

        // Validate the clipboard content, and return the parsed content to be paste and incident format control.
        private System.Data.DataTable ValidateClipboardContent(int beginColumnIndex)
        {
            // Turns clipboard text into a DataTable of parsed buffers lined up with table columns
            // starting at beginColumnIndex.
            IDataObject data = Clipboard.GetDataObject();
            if (data == null)
            {
                return null;
            }

            // Text of contain muliple rows of table or in RTF format.
            string text = (string)data.GetData(DataFormats.Text);
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            System.Data.DataTable result = new System.Data.DataTable();

            // Splitting on both '\r' and '\n' while removing empty entries handles any line ending
            // and drops blank lines.
            char[] rowSeparator = { '\r', '\n' };
            char[] columnSeparate = { '\t' };
            foreach (string line in text.Split(rowSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrEmpty(line))
                {
                    // Tab is the only column separator, matching the grid's own copy format.
                    string[] rowData = line.Split(columnSeparate);

                    // Columns grow to fit the widest line; shorter lines leave the rest at the
                    // default, which is an empty string.
                    while (result.Columns.Count < rowData.Length)
                    {
                        System.Data.DataColumn column = new System.Data.DataColumn();
                        column.DataType = typeof(object);
                        column.DefaultValue = string.Empty;

                        result.Columns.Add(column);
                    }

                    result.Rows.Add(rowData);
                }
            }

            // Some empty contents are copied.
            if (result.Columns.Count == 0 || result.Rows.Count == 0)
            {
                return null;
            }

            // Any of the value failed to be parsed?
            bool parseError = false;

            // Each clipboard column is parsed with the parameter of the table column it lands on.
            for (int i = 0; i < result.Columns.Count; i++)
            {
                // Clipboard column i lands on table column i + beginColumnIndex.
                int mainColumnIndex = i + beginColumnIndex;

                // We do not throw away the row or column that exceeds, since the current grid may be in different size.
                if (mainColumnIndex >= mTable.Columns.Count || !mTable.Columns[mainColumnIndex].Editable)
                {
                    continue;
                }

                using (IParameter parameter = mTable.Columns[mainColumnIndex].Parameter)
                {
                    for (int j = 0; j < result.Rows.Count; j++)
                    {
                        // Values stay strings until parsed here; a successfully parsed value
                        // replaces its string with a ResultBuffer.
                        ResultBuffer arg = StringToResultBuffer(result.Rows[j][i].ToString(), parameter);
                        if (arg == null)
                        {
                            // The error dialog appears only once per paste; after the user chooses
                            // to continue, later failures are skipped silently.
                            if (!parseError)
                            {
                                TaskDialog parseErrorDialog = TaskDialog.CreateFromFile(AcadTaskDialogs.Source(), AcadTaskDialogs.AcAuthEnvironBTablePasteError, null);

                                // Any answer but continue cancels the whole paste.
                                if (parseErrorDialog.Show(this) != AcadTaskDialogs.AcAuthEnvironBTablePasteError_ContinuePasteButon)
                                {
                                    return null;
                                }

                                parseError = true;
                            }
                        }
                        else
                        {
                            // Non-empty values outside the value set are snapped to the closest
                            // legal value, the same rule as typed input.
                            ParameterValueSet valueSet = parameter.ValueSet;
                            // Assert value in range.
                            if (GetResultBufferValue(arg) != null && valueSet != null && !valueSet.ValueIsLegal(arg))
                            {
                                arg = valueSet.GetClosestLegalValue(arg);
                            }

                            result.Rows[j][i] = arg;
                        }
                    }
                }
            }

            // The result can still hold unparsed strings, which pasteToolStripMenuItem_Click
            // skips.
            return result;
        }

        // Get top left cell from the selection.
        private void GetTopLeftSelectedCell(out int rowOrigin, out int columnOrigin)
        {
            // Row and display column are minimized separately, so the origin may be a cell that is
            // not itself selected.
            rowOrigin = -1;
            columnOrigin = -1;
            foreach (DataGridViewCell cell in this.mMainGrid.SelectedCells)
            {
                if (rowOrigin < 0 || rowOrigin > cell.RowIndex)
                {
                    rowOrigin = cell.RowIndex;
                }

                // Display index is used because table columns follow display order.
                if (columnOrigin < 0 || columnOrigin > cell.OwningColumn.DisplayIndex)
                {
                    columnOrigin = cell.OwningColumn.DisplayIndex;
                }
            }

            // With no selection, both stay -1 and are clamped to 0.
            if (rowOrigin < 0)
            {
                rowOrigin = 0;
            }

            if (columnOrigin < 0)
            {
                columnOrigin = 0;
            }
        }

        // Clear the cell value of selected cells.
        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool anyDeleted = false;
            foreach (DataGridViewCell cell in mMainGrid.SelectedCells)
            {
                // The new-row line and read-only cells are skipped.
                if (cell.RowIndex >= mTable.Rows.Count ||
                    mMainGrid[cell.ColumnIndex, cell.RowIndex].ReadOnly)
                {
                    continue;
                }

                // The table is addressed by display index, matching table column order.
                int columnIndex = mMainGrid.Columns[cell.ColumnIndex].DisplayIndex;

                // An empty buffer is the table's empty cell, the same value StringToResultBuffer
                // makes from empty text.
                mTable.Rows[cell.RowIndex][columnIndex] = new ResultBuffer();
                cell.Value = string.Empty;

                anyDeleted = true;
            }

            // A single full redraw runs only if some cell was cleared.
            if (anyDeleted)
            {
                this.mMainGrid_Refresh();
            }
        }

        // Add a row at the current selection. If more than one rows are sleected, only the start of those rows is used as origin.
        private void insertRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Without a menu source, the row goes before the new-row line, that is, at the end of
            // the table.
            int index = mFirstContextMenuSource != null ? mFirstContextMenuSource.RowIndex : (mMainGrid.Rows.Count - 1);

            // The table row comes first: after the grid insert, the grid then has exactly one row
            // more than the table, so mMainGrid_RowsAdded treats it as an insert and re-tags rows.
            // Inserting into the grid first would look like typing into the new-row line and add a
            // second table row.
            mTable.Rows.AddAt(index);
            mMainGrid.Rows.Insert(index, 1);
            // Draws the new row from the table.
            mMainGrid_Refresh(index);
        }

        // Delete the selected rows.
        private void deleteRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each row index is marked once, however many of its cells are selected.
            bool[] rowSelected = new bool[mMainGrid.Rows.Count];

            foreach (DataGridViewCell cell in mMainGrid.SelectedCells)
            {
                // The row selection may cross adding new row.
                rowSelected[cell.RowIndex] = true;
            }
            
            // Remove from bottom to top to fit the logic for update row index in table.
            for (int i = rowSelected.Length - 1; i >= 0; i--)
            {
                // Rows are removed bottom-up so indices still to be removed are not shifted by
                // earlier removals.
                if (rowSelected[i])
                {
                    // Table and grid rows are removed at the same index, keeping the two aligned.
                    mTable.Rows.Remove(i);
                    mMainGrid.Rows.RemoveAt(i);
                }
            }
        }

        // Clear the cell values of the selected rows.
        private void clearRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool[] rowSelected = new bool[mTable.Rows.Count];

            // Find the selected row range.
            int firstRow = mTable.Columns.Count;
            int lastRow = 0;
            // Each selected row is handled once, even if several of its cells are selected.
            foreach (DataGridViewCell cell in mMainGrid.SelectedCells)
            {
                int rowIndex = cell.RowIndex;
                if (rowSelected[rowIndex] || rowIndex >= mTable.Rows.Count)
                {
                    continue;
                }

                rowSelected[rowIndex] = true;

                if (firstRow > rowIndex)
                {
                    firstRow = rowIndex;
                }

                if (lastRow < rowIndex)
                {
                    lastRow = rowIndex;
                }

                // Every editable column of the row is emptied, not only the selected cells.
                for (int columnIndex = 0; columnIndex < mMainGrid.Columns.Count; columnIndex++)
                {
                    if (!mMainGrid.Columns[columnIndex].ReadOnly)
                    {
                        // The table is addressed by display index, matching table column order.
                        int columnDisplayIndex = mMainGrid.Columns[columnIndex].DisplayIndex;

                        mTable.Rows[rowIndex][columnDisplayIndex] = new ResultBuffer();
                    }
                }
            }

            // The redraw covers the span from the first to the last cleared row.
            if (lastRow >= firstRow)
            {
                this.mMainGrid_Refresh(firstRow, lastRow - firstRow + 1);
            }
        }

        // Move selected rows upwards, from top to bottom.
        private void moveUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The cell collection is captured before the rows move, so the same cells can be
            // reselected afterwards.
            DataGridViewSelectedCellCollection selections = mMainGrid.SelectedCells;

            bool[] rowSelected = new bool[mMainGrid.Rows.Count];

            foreach (DataGridViewCell cell in selections)
            {
                rowSelected[cell.RowIndex] = true;
            }

            // There's the selection on the first row.
            if (rowSelected[0])
            {
                // Nothing moves if the top row is selected, so a selected block keeps its shape.
                return;
            }

            // Going top-down shifts an adjacent block as one: with rows 2 and 3 selected, row 2
            // swaps with 1, then row 3 moves into slot 2.
            for (int i = 1; i < rowSelected.Length; i++)
            {
                if (rowSelected[i])
                {
                    // Each table move is mirrored by moving the same grid row object, so its cells
                    // and Tag go with it.
                    mTable.Rows.Move(i, i - 1);

                    DataGridViewRow tmpRow = mMainGrid.Rows[i];
                    mMainGrid.Rows.RemoveAt(i);
                    mMainGrid.Rows.Insert(i - 1, tmpRow);
                }
            }
            // The captured cells are reselected at their new positions.
            mMainGrid.ClearSelection();
            foreach (DataGridViewCell cell in selections)
            {
                cell.Selected = true;
            }
        }

        // Move selected rows downwards,from bottom to top.
        private void moveDownToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataGridViewSelectedCellCollection selections = mMainGrid.SelectedCells;

            bool[] rowSelected = new bool[mMainGrid.Rows.Count];

            foreach (DataGridViewCell cell in selections)
            {
                rowSelected[cell.RowIndex] = true;
            }

            // There's the selection on the last row.
            if (rowSelected[rowSelected.Length - 1])
            {
                // Nothing moves if the last grid row, the new-row line, is selected.
                return;
            }

            // Going bottom-up moves adjacent selected rows as one block, the mirror of moving up.
            for (int i = rowSelected.Length - 2; i >= 0; i--)
            {
                if (rowSelected[i])
                {
                    // The table row and the grid row move together, keeping both aligned.
                    mTable.Rows.Move(i, i + 1);

                    DataGridViewRow tmpRow = mMainGrid.Rows[i];
                    mMainGrid.Rows.RemoveAt(i);
                    mMainGrid.Rows.Insert(i + 1, tmpRow);
                }
            }
            // The captured cells are reselected where their rows now sit.
            mMainGrid.ClearSelection();
            foreach (DataGridViewCell cell in selections)
            {
                cell.Selected = true;
            }
        }

        // Get display tooltip for the specified column heading.
        private void mHelpProvider_NeedToolTip(object sender, Autodesk.Internal.Windows.NeedToolTipEventArgs e)
        {
            // Only supplies header tooltips for mMainGrid, and only when no other handler has
            // already set content.
            if (!(e.Owner == this.mMainGrid) || e.Content != null)
            {
                return;
            }
            // The item under the cursor must be a grid column whose Tag holds a table column.
            DataGridViewColumn gridColumn = e.OwnerItem as DataGridViewColumn;
            if (gridColumn == null)
            {
                return;
            }
            BlockPropertiesTableColumn btableColumn = gridColumn.Tag as BlockPropertiesTableColumn;

            if (btableColumn == null)
            {
                return;
            }

            using (IParameter parameter = btableColumn.Parameter)
            {
                string name = parameter.Name;

                string description = parameter.Description;

                // The description goes on its own line after the name when present.
                if (!string.IsNullOrEmpty(description))
                {
                    name += "\n" + description;
                }

                e.Content = name;
            }
        }
        #endregion

        #region Private Helpers

        // The BlockPropertiesTableDialog component might be shared for creating a default BPT in block editor or
        // newly creating a BPT in block when it has no BPT. Hence we only support block editor currently.
        private bool InBlockEditor
        {
            get { return mbInBlockEditor; }
        }

        // In block editor, user may add new parameter with the New button.
        private bool HasNewButton
        {
            get { return mbNewButton; }
        }

        // Index of the row selected in the read-only table, or -1.
        public int ActiveRowIndex
        {
            get { return mActiveRowIndex; }
        }

        // Return the found ColumnIndex for a specific DisplayIndex as the DisplayIndex may not be in order.
        // We store invalid row/column value in BlockPropertiesTable.AuditError, as we don't know which BPTDialog generates the error.
        private int GetColumnIndexFromDisplayIndex(int displayIndex)
        {
            // Table and audit column indices are display indices; this scans for the grid column
            // at that display position.
            foreach (DataGridViewColumn c in mMainGrid.Columns)
            {
                if (c.DisplayIndex == displayIndex)
                {
                    return c.Index;
                }
            }
            // No column at that position means the index is outside the grid.
            throw new ArgumentOutOfRangeException("displayIndex");
        }

        // Process message before dispatch.
        protected override void WndProc(ref Message m)
        {
            // The flag covers only the base processing of WM_CLOSE and is reset once it returns,
            // so the validation triggered while closing sees it.
            if (m.Msg == WM_CLOSE)
            {
                mbClosing = true;
            }
            base.WndProc(ref m);
            mbClosing = false;
        }

        // Get value in result buffer (first element only).
        private static object GetResultBufferValue(ResultBuffer buf)
        {
            // Gives the first typed value, or null for a null or empty buffer, which callers treat
            // as an empty cell.
            if (buf == null)
            {
                return null;
            }
            object value = null;
            foreach (TypedValue tv in buf)
            {
                value = tv.Value;
                break;
            }
            return value;
        }

        // Compare value in result buffer (first typed value only)..
        private static int CompareResultBuffer(ResultBuffer x, ResultBuffer y)
        {
            // Matching references, including two nulls, compare equal.
            if (x == y)
            {
                return 0;
            }

            object v1 = GetResultBufferValue(x);
            object v2 = GetResultBufferValue(y);

            // An empty or null buffer compares equal to anything, so empty cells do not move
            // during a sort.
            if (v1 == null || v2 == null)
            {
                return 0;
            }

            // Strings compare with String.CompareTo, which uses the current culture.
            if (v1 is string && v2 is string)
            {
                return (v1 as string).CompareTo(v2 as string);
            }

            // Doubles compare by value, so 2.5 sorts before 10.0.
            if (v1 is double && v2 is double)
            {
                return (v1 as double?).Value.CompareTo(v2 as double?);
            }

            // Mixed or other types compare equal.
            return 0;
        }

        /// <summary>
        /// Formats the first value of a buffer as display text for the parameter; empty buffers
        /// give an empty string.
        /// </summary>
        private static string ResultBufferToString(ResultBuffer buf, IParameter parameter)
        {
            object value = GetResultBufferValue(buf);
            if (value == null)
            {
                return string.Empty;
            }

            // Reals are formatted as distances or angles in the drawing's current units, and flip
            // parameters show their state labels; all else uses ToString.
            DwgDataType type = parameter.DataType;

            // ResultBuffer may be stored & modified as cell value with regular value points angle and distance,
            // while some parameters may need call ResultBuffer.AsDisplayString.
            // If we use ResultBuffer.AsDisplayString all the time, it may not convert a binary-coded
            // distance to its current value.
            if (type == DwgDataType.DwgReal)
            {
                // LUNITS is read every time, so the text follows the current unit setting.
                string LUNITS = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LUNITS").ToString();
                int luint = int.Parse(LUNITS);

                BlockUserParameter pmt = parameter.ParameterObject as BlockUserParameter;
                if (pmt != null)
                {
                    // Read-only Arch length numeric values, such as LAYOUT4Length, LAYOUT6Length,LAYOUT8Length,LAYOOUT12Length etc.
                    if ((luint == 3 || luint == 4) && (pmt.UserParamType == UserParameterType.Distance ||
                                                       pmt.UserParamType == UserParameterType.XDistance ||
                                                       pmt.UserParamType == UserParameterType.YDistance))
                    {
                        // For distance-type user parameters under LUNITS 3 or 4, the value is
                        // written in decimal format with a precision argument of -1 instead of the
                        // current unit format.
                        return Converter.DistanceToString((double)value, DistanceUnitFormat.Decimal, -1);
                    }
                }

                // Angular parameters are formatted as angles, others as distances.
                if (!parameter.Angular)
                {
                    return Converter.DistanceToString((double)value);
                }
                else // The angle string form
                {
                    return Converter.AngleToString((double)value);
                }
            }
            else if (type == DwgDataType.DwgInt16)
            {
                BlockFlipParameter flipParam = parameter.ParameterObject as BlockFlipParameter;

                if (flipParam != null)
                {
                    // A value of 1 shows the flipped label; any other value shows the base label.
                    return ((short)value == 1) ? flipParam.FlippedStateLabel : flipParam.BaseStateLabel;
                }
            }

            // Other types, and Int16 values of non-flip parameters, use the value's own ToString.
            return value.ToString();
        }

        // Build ResultBuffer from formatted text and parameter object.
        private static ResultBuffer StringToResultBuffer(string str, IParameter parameter)
        {
            // Empty text always becomes an empty buffer, whatever the type, which the table treats
            // as an empty cell.
            if (string.IsNullOrEmpty(str))
            {
                return new ResultBuffer();
            }

            DwgDataType type = parameter.DataType;

            // Every parse failure, from the conversion calls or the runtime, comes back as null,
            // which callers report as invalid input.
            try
            {
                switch (type)
                {
                    case DwgDataType.DwgNull:
                        return new ResultBuffer();
                    case DwgDataType.DwgReal:
                        // Reals are parsed as an angle or a distance depending on the parameter,
                        // in the current units.
                        return new ResultBuffer(new TypedValue((int)DxfCode.Real,
                            parameter.Angular ? Converter.StringToAngle(str) : Converter.StringToDistance(str)));
                    case DwgDataType.DwgInt16:
                    {
                        // Flip parameters take their labels: the flipped label gives 1 and any
                        // other text gives 0.
                        BlockFlipParameter flipParam = (parameter.ParameterObject as BlockFlipParameter);
                        short value;
                        if (flipParam == null)
                        {
                            value = short.Parse(str);
                        }
                        else if (str == flipParam.FlippedStateLabel)
                        {
                            value = (short)1;
                        }
                        else
                        {
                            value = (short)0;
                        }
                        return new ResultBuffer(new TypedValue((int)DxfCode.Int16, value));
                    }
                    case DwgDataType.DwgText:
                        return new ResultBuffer(new TypedValue((int)DxfCode.Text, str));
                    case DwgDataType.DwgInt32:
                        // Int32 data is parsed as a long and stored with the Int32 type code.
                        return new ResultBuffer(new TypedValue((int)DxfCode.Int32, long.Parse(str)));
                    default:
                        // Unsupported types return null, so such values are rejected as invalid.
                        return null;
                }
            }
            catch (Runtime.Exception)
            {
                return null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        #endregion
    }
}
