// Grid support classes of BlockPropertiesTableDialog, written from their callers: the value-set
// columns, the text column whose editor lets the dialog take over multi-cell pastes, the row sorter
// and the Cancel button that tells the grid it is about to take the focus.
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.DatabaseServices;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    /// <summary>An editing control that announces a paste before it happens and can take pasted text.</summary>
    internal interface IPasteText
    {
        /// <summary>Raised before a paste; setting Handled blocks the control's own paste.</summary>
        event HandledEventHandler PreviewPaste;

        /// <summary>Puts the text in place of the selection.</summary>
        void PasteText(string text);
    }

    /// <summary>Column whose cells choose from a list of values (a list value set).</summary>
    internal class ListValueSetColumn : DataGridViewComboBoxColumn
    {
        public ListValueSetColumn()
        {
            CellTemplate = new ListValueSetCell();
            DisplayStyleForCurrentCellOnly = true;
        }
    }

    internal class ListValueSetCell : DataGridViewComboBoxCell
    {
        private readonly MonoCommit mCommit = new MonoCommit();

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            return mCommit.Parsing(this, formattedValue) ? formattedValue : base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
        }

        protected override bool SetValue(int rowIndex, object value)
        {
            return base.SetValue(rowIndex, mCommit.Storing(this, rowIndex, value));
        }
    }

    /// <summary>
    /// The grid's commit steps that Mono's DataGridView leaves out and the dialog relies on: .NET
    /// marks the current cell dirty when its editor changes the text, and raises CellParsing after
    /// CellValidating, before the value is stored. Mono parses the edited text (ParseFormattedValue),
    /// raises CellValidating, then stores the value (SetValue); a cell of this part marks itself
    /// dirty in the first step and raises CellParsing in the last. Nothing happens under .NET.
    /// </summary>
    internal class MonoCommit
    {
        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;
        private static readonly FieldInfo DirtyField = typeof(DataGridView).GetField("isCurrentCellDirty", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo OnCellParsing = typeof(DataGridView).GetMethod("OnCellParsing", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(DataGridViewCellParsingEventArgs) }, null);
        private object mEdited;

        /// <summary>On Mono: remembers the edited text and marks the cell dirty when it differs from the value; true then.</summary>
        public bool Parsing(DataGridViewCell cell, object formattedValue)
        {
            if (!IsMono || DirtyField == null || cell.DataGridView == null)
            {
                return false;
            }
            bool changed = !string.Equals(Convert.ToString(formattedValue), Convert.ToString(cell.Value));
            DirtyField.SetValue(cell.DataGridView, changed);
            mEdited = changed ? formattedValue : null;
            return true;
        }

        /// <summary>When the edited text is being stored, raises CellParsing and gives the value to store.</summary>
        public object Storing(DataGridViewCell cell, int rowIndex, object value)
        {
            object edited = mEdited;
            mEdited = null;
            if (edited == null || !object.ReferenceEquals(edited, value) || cell.DataGridView == null)
            {
                return value;
            }
            DirtyField.SetValue(cell.DataGridView, false);
            DataGridViewCellParsingEventArgs e = new DataGridViewCellParsingEventArgs(rowIndex, cell.ColumnIndex, value, cell.ValueType, cell.InheritedStyle);
            OnCellParsing.Invoke(cell.DataGridView, new object[] { e });
            return e.Value;
        }
    }

    /// <summary>Text column that supports multiline editing and the paste preview of IPasteText.</summary>
    internal class DataGridViewPasteTextBoxColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewPasteTextBoxColumn()
        {
            CellTemplate = new PasteTextBoxCell();
        }

        /// <summary>Cells wrap and the editor accepts Shift+Enter line breaks.</summary>
        public bool Multiline
        {
            get { return DefaultCellStyle.WrapMode == DataGridViewTriState.True; }
            set { DefaultCellStyle.WrapMode = value ? DataGridViewTriState.True : DataGridViewTriState.NotSet; }
        }
    }

    /// <summary>Column of an increment value set: text cells, the value set snaps typed values to the increment.</summary>
    internal class IncrementValueSetColumn : DataGridViewPasteTextBoxColumn
    {
        /// <summary>Step of the value set.</summary>
        public double Increment { get; set; }
    }

    internal class PasteTextBoxCell : DataGridViewTextBoxCell
    {
        private readonly MonoCommit mCommit = new MonoCommit();

        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            return mCommit.Parsing(this, formattedValue) ? formattedValue : base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
        }

        protected override bool SetValue(int rowIndex, object value)
        {
            return base.SetValue(rowIndex, mCommit.Storing(this, rowIndex, value));
        }

        public override Type EditType
        {
            get { return typeof(PasteTextBoxEditingControl); }
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            PasteTextBoxEditingControl control = DataGridView.EditingControl as PasteTextBoxEditingControl;
            DataGridViewPasteTextBoxColumn column = OwningColumn as DataGridViewPasteTextBoxColumn;
            if (control != null)
            {
                bool multiline = column != null && column.Multiline;
                control.Multiline = multiline;
                control.AcceptsReturn = multiline;
            }
        }
    }

    internal class PasteTextBoxEditingControl : DataGridViewTextBoxEditingControl, IPasteText
    {
        private const int WM_PASTE = 0x0302;

        public event HandledEventHandler PreviewPaste;

        public void PasteText(string text)
        {
            SelectedText = text;
        }

        // True when a handler took the paste over.
        private bool OnPreviewPaste()
        {
            HandledEventArgs e = new HandledEventArgs(false);
            if (PreviewPaste != null)
            {
                PreviewPaste(this, e);
            }
            return e.Handled;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if ((keyData == (Keys.Control | Keys.V) || keyData == (Keys.Shift | Keys.Insert)) && OnPreviewPaste())
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PASTE && OnPreviewPaste())
            {
                return;
            }
            base.WndProc(ref m);
        }
    }

    /// <summary>Orders grid rows as the table orders the rows kept in their Tag.</summary>
    internal class RowsSorter : IComparer
    {
        private readonly BlockPropertiesTable mTable;

        public RowsSorter(BlockPropertiesTable table)
        {
            mTable = table;
        }

        public int Compare(object x, object y)
        {
            return IndexOf((DataGridViewRow)x).CompareTo(IndexOf((DataGridViewRow)y));
        }

        // Rows without a table row (the new-row line) go last.
        private int IndexOf(DataGridViewRow row)
        {
            BlockPropertiesTableRow tableRow = row.Tag as BlockPropertiesTableRow;
            return tableRow == null ? int.MaxValue : mTable.Rows.GetIndex(tableRow);
        }
    }

    /// <summary>Button that reports, while a mouse press moves the focus to it, that it is becoming active.</summary>
    internal class FocusableButton : Button
    {
        private const int WM_LBUTTONDOWN = 0x0201;

        public bool BecomingActiveButton { get; set; }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDOWN)
            {
                BecomingActiveButton = true;
                try
                {
                    base.WndProc(ref m);
                }
                finally
                {
                    BecomingActiveButton = false;
                }
                return;
            }
            base.WndProc(ref m);
        }
    }
}
