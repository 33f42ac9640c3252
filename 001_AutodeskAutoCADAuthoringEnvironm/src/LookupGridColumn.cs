// Column style of LookupGrid, written from its callers: shows a lookup column's cells in display
// form, edits only where the column allows it, stores the canonical form, offers the value-set
// (or invertible) choices in a combo box, and turns an inserted row, or the default new row (which
// then gets a successor), into a data row when it is edited.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    internal class LookupGridColumn : DataGridTextBoxColumn
    {
        private readonly LookupColumn mLookupColumn;
        private ComboBox mComboBox;
        private bool mbSelected;

        public LookupGridColumn(LookupColumn lookupColumn)
        {
            mLookupColumn = lookupColumn;
        }

        public LookupColumn LookupColumn
        {
            get { return mLookupColumn; }
        }

        /// <summary>A selected column is painted in the selection colors.</summary>
        public bool Selected
        {
            get { return mbSelected; }
            set
            {
                if (mbSelected != value)
                {
                    mbSelected = value;
                    Invalidate();
                }
            }
        }

        /// <summary>Drops the combo box and the selection before the column leaves the grid.</summary>
        public void Reset()
        {
            Selected = false;
            if (mComboBox != null)
            {
                mComboBox.Parent = null;
                mComboBox.Dispose();
                mComboBox = null;
            }
        }

        public void HideCombobox()
        {
            if (mComboBox != null)
            {
                mComboBox.Visible = false;
            }
        }

        public void ClearComboboxSelection()
        {
            if (mComboBox != null)
            {
                mComboBox.SelectedIndex = -1;
                mComboBox.Text = string.Empty;
            }
        }

        // The row of the table at a grid row; null past the last row (Mono paints an empty add-row there).
        private static DataRow RowAt(CurrencyManager source, int rowNum)
        {
            if (rowNum < 0 || rowNum >= source.Count)
            {
                return null;
            }
            DataRowView view = source.List[rowNum] as DataRowView;
            return view == null ? null : view.Row;
        }

        protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
        {
            DataRow row = RowAt(source, rowNum);
            return row == null ? DBNull.Value : mLookupColumn.ValueToDisplayValue(base.GetColumnValueAtRow(source, rowNum), row);
        }

        protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
        {
            DataRow row = RowAt(source, rowNum);
            if (row == null || !mLookupColumn.CanEdit(row))
            {
                return;
            }
            if (LookupTable.IsInvertibleRow(row))
            {
                // The invertible row holds no data; its choice goes to the column descriptor.
                mLookupColumn.LookupColumnDescriptor.IsInvertible = (value as string) == LocalResources.GetString("OutputInvertible");
                return;
            }
            object stored = mLookupColumn.DisplayValueToValue(value);
            base.SetColumnValueAtRow(source, rowNum, stored ?? DBNull.Value);
            // The value goes into the row at once, so that sorting and moving rows (which copy rows) keep it.
            ((DataRowView)source.List[rowNum]).EndEdit();
            if (LookupTable.IsNewRow(row))
            {
                // An inserted row holds data once a cell of it is edited (only data rows are checked and saved).
                row[ColumnName.RowType] = RowType.Data;
            }
            else if (LookupTable.IsDefaultNewRow(row))
            {
                // The edited default row becomes a data row and a fresh default row follows it.
                ((LookupTable)row.Table).AddNewRow();
            }
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
        {
            DataRow row = RowAt(source, rowNum);
            bool canEdit = row != null && mLookupColumn.CanEdit(row);
            base.Edit(source, rowNum, bounds, readOnly || !canEdit, displayText, cellIsVisible);
            HideCombobox();
            if (!canEdit || readOnly || !cellIsVisible)
            {
                return;
            }
            bool invertible = LookupTable.IsInvertibleRow(row);
            if (!invertible && !(mLookupColumn.HasConstraint && mLookupColumn.Constraint.HasList))
            {
                return;
            }
            if (mComboBox == null)
            {
                mComboBox = new ComboBox();
                mComboBox.DropDownStyle = ComboBoxStyle.DropDown;
                mComboBox.TextChanged += delegate { TextBox.Text = mComboBox.Text; };
            }
            mComboBox.Items.Clear();
            if (invertible)
            {
                mComboBox.Items.Add(LocalResources.GetString("OutputInvertible"));
                mComboBox.Items.Add(LocalResources.GetString("OutputNotInvertible"));
            }
            else
            {
                mComboBox.Items.AddRange(mLookupColumn.Constraint.List.ToArray());
            }
            mComboBox.Parent = TextBox.Parent;
            mComboBox.Bounds = TextBox.Bounds;
            mComboBox.Text = TextBox.Text;
            mComboBox.Visible = true;
            mComboBox.BringToFront();
            mComboBox.Focus();
        }

        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            HideCombobox();
            return base.Commit(dataSource, rowNum);
        }

        protected override void Abort(int rowNum)
        {
            HideCombobox();
            base.Abort(rowNum);
        }

        protected override void ConcedeFocus()
        {
            HideCombobox();
            base.ConcedeFocus();
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            if (mbSelected && DataGridTableStyle != null)
            {
                using (Brush selBack = new SolidBrush(DataGridTableStyle.SelectionBackColor))
                using (Brush selFore = new SolidBrush(DataGridTableStyle.SelectionForeColor))
                {
                    base.Paint(g, bounds, source, rowNum, selBack, selFore, alignToRight);
                }
                return;
            }
            base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight);
        }
    }
}
