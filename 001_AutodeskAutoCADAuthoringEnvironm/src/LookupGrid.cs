/*
 * Extends the Windows Forms DataGrid to show and edit a LookupTable. Each grid shows only the
 * output columns or only the non-output columns, all in one table style, and its default view is
 * sorted by the row-weight column. A second grid can be linked through BuddyGrid, and this grid
 * then pushes row selection, vertical scroll position, resized row heights, horizontal scroll bar
 * visibility and Tab wrap-around to it. The context menu is rebuilt on every popup from a hit
 * test, and its handlers call the LookupTable to sort, move, insert, delete or clear data. The
 * last column is widened to fill the control on layout while its unexpanded width is remembered,
 * and dragged column headers are drawn straight onto the screen.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
	internal class LookupGrid : System.Windows.Forms.DataGrid
	{
		/// <summary>
		/// Win32 key-down and system-key-down message ids; ProcessCmdKey uses them to act on Delete
		/// only when the key goes down, either plainly or with Alt held.
		/// </summary>
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_SYSKEYDOWN = 0x0104;
		/// <summary>
		/// Pixels added to the measured text height in ColumnHeaderHeight; the caption offset below
		/// plays the same part in GetCaptionHeight.
		/// </summary>
		private const int ColumnHeaderHeightOffset = 8;
		private const int CaptionHeightOffset = 6;

		private static int mnInvertibleRowHeight = 0;
		/// <summary>
		/// Pixels left for the control border when the horizontal scroll bar is placed and sized in
		/// HorizScrollBarVisible.
		/// </summary>
		const int BORDERWIDTH = 2;

		static LookupGrid()
		{
			mnInvertibleRowHeight = new CheckBox().Height + 1;// height on large screen = 21 = (height on regular screen = 20) + 1
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The bound table; the LookupTable setter rebuilds columns and rebinds, and every row,
		/// column and menu operation below reads or changes it.
		/// </summary>
		private LookupTable mLookupTable;

		/// <summary>
		/// Partner grid that receives mirrored selection, scrolling, row heights, scroll bar
		/// visibility and Tab wrap-around; every use checks it for null first.
		/// </summary>
		private LookupGrid mBuddyGrid;

		/// <summary>
		/// Decides which side of the table UpdateColumns adds, and whether Delete Column is limited
		/// by the output column count on popup.
		/// </summary>
		private bool mbOutput = false;// true = output grid, false = input grid

		private System.Windows.Forms.ContextMenu mContextMenu;

		private System.Windows.Forms.MenuItem mMenuItemDeleteColumn;
		private System.Windows.Forms.MenuItem mMenuItemSizeColumnsEqually;

		private System.Windows.Forms.MenuItem mMenuItemDeleteRow ;
		private System.Windows.Forms.MenuItem mMenuItemClearCellContents ;
		private System.Windows.Forms.MenuItem mMenuItemInsertRow ;
		private System.Windows.Forms.MenuItem mMenuItemMoveRowUp ;
		private System.Windows.Forms.MenuItem mMenuItemMoveRowDown ;

		/// <summary>
		/// Built once in CreateMenuItems and added to the context menu again on each popup, so the
		/// same MenuItem objects are reused and only their Enabled states change.
		/// </summary>
		private System.Windows.Forms.MenuItem[] mColumnHeaderMenuItems;		
		private System.Windows.Forms.MenuItem[] mCellMenuItems;		


		/// <summary>
		/// Filled from the popup's hit test after being reset to -1, so handlers see -1 when the
		/// menu opened outside the headers and cells.
		/// </summary>
		private int mnContextMenuRow = -1;	// contains the DataGrid row
		private int mnContextMenuColumn = -1;// contains the DataGrid column
		
		/// <summary>
		/// Last column sorted through the menu and its direction; Sort compares against these
		/// values to flip the direction when the same column is sorted twice.
		/// </summary>
		private string msSortColumn = "";
		private bool mbSortAscending = true;

		/// <summary>
		/// Set in OnMouseDown when the hit test finds a row resize. OnMouseUp reads it to copy the
		/// new height of mnResizingRow to the buddy, and OnClick skips a click while mbResizingCol
		/// is set.
		/// </summary>
		private bool mbResizingRow = false;	// 2001.05.07 - TR(#) - 265252 - start
		private int mnResizingRow = -1;
		private bool mbResizingCol = false;	// 2001.05.07 - TR(#) - 265252 - end
		/// <summary>
		/// Set when the context menu pops up so that the click which follows is not taken as a
		/// column header selection in OnClick.
		/// </summary>
		private bool mbIgnoreClick = false;

		// DataGrid column dragging variables
		private bool mbDraggingColumn = false;
		/// <summary>
		/// True while the left button drags across row headers; each mouse move then copies the row
		/// selection to the buddy.
		/// </summary>
		private bool mbDraggingRow = false;
		/// <summary>
		/// Column-drag state: the source index, its style for drawing the header text, the image
		/// offset from the cursor, and the drawn size of the image.
		/// </summary>
		private int mnDraggingColumn = -1;
		private DataGridColumnStyle mDraggingColumnStyle;
		private Point mMouseDelta;
		private Size mDragImageSize;

		// Double-buffering support
		private Graphics mDisplayGraphics;
		/// <summary>
		/// Screen device context and its Graphics, used to draw the drag image in screen
		/// coordinates while a column is being dragged.
		/// </summary>
		private IntPtr mpDisplayDC;
		private Graphics mBufferGraphics;
		/// <summary>
		/// Buffer that holds the screen pixels under the drag image so they can be put back before
		/// the image moves or disappears.
		/// </summary>
		private IntPtr mpBufferDC;
		private Bitmap mDragImage;
		/// <summary>
		/// Screen position of the saved pixels, which is where the image was last drawn.
		/// </summary>
		private Point mDragImagePos;
		/// <summary>
		/// Created lazily by GetRowHeight and SetRowHeight the first time a row height is read or
		/// written.
		/// </summary>
		private RowHeightSetter mRowHeightSetter = null;

		// TR 247114 - start
		private DataGridColumnStyle mLastColumn = null;
		/// <summary>
		/// -1 means the last column is not expanded; otherwise it holds the width mLastColumn had
		/// before ExpandLastColumnWidth widened it.
		/// </summary>
		private int mnLastColumnWidth = -1;
		/// <summary>
		/// Nesting count behind IgnoreLayout; while above zero, the Layout handler does nothing.
		/// </summary>
		private int mnIgnoreLayout = 0;

		// scrolling
		private bool mbIgnoreScroll = false;
		/// <summary>
		/// Stops UpdateScrollbars from running again when its own change of scroll bar visibility
		/// raises VisibleChanged on this grid.
		/// </summary>
		private bool mbUpdatingScrollbars = false;
		private Autodesk.AutoCAD.Internal.Forms.HelpProvider mHelpProvider;
		// TR 247114 - end

		public LookupGrid()
		{
			InitializeComponent();

			// The handlers keep the horizontal scroll bar and last column width up to date, and
			// forward vertical scrolling to the buddy.
			this.HorizScrollBar.VisibleChanged += new System.EventHandler(this.HorizScrollBar_VisibleChanged);
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.LookupGrid_Layout);
			this.Scroll += new System.EventHandler(this.LookupGrid_Scroll);

			// The menu starts empty; ContextMenu_Popup fills it from the prebuilt item arrays each
			// time it opens.
			mContextMenu = new System.Windows.Forms.ContextMenu();
			mContextMenu.Popup += new System.EventHandler(this.ContextMenu_Popup);
			this.ContextMenu = mContextMenu;

			mHelpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();

			CreateMenuItems();
		}

		#region Properties
		/// <summary>
		/// Measures the control's Name in HeaderFont and adds the offset; for a text height of 13
		/// pixels this gives 21. OnMouseDown uses it to size the column drag image.
		/// </summary>
		public int ColumnHeaderHeight
		{
			get
			{
				using(Graphics g = Graphics.FromHwnd(this.Handle))
				return (int) g.MeasureString(this.Name, this.HeaderFont).ToSize().Height + ColumnHeaderHeightOffset;
			}
		}

		public bool HorizScrollBarVisible
		{
			get
			{
				return this.HorizScrollBar.Visible;
			}

			set
			{
				// Returning early when nothing changes also ends the exchange between two grids,
				// because UpdateScrollbars on the buddy sets this grid to the value it already
				// has.
				if (value == this.HorizScrollBar.Visible)
					return;

				if (value)
				{
					// size the scroll bar to fit below the buttons and other than width, be exactly the same as the vertical scroll bar
					int nScrollHeight = this.HorizScrollBar.Height;
					// The bar sits just above the bottom border: with a client height of 200 and a
					// bar height of 17, its top is at 200 - 17 - 2 = 181.
					this.HorizScrollBar.Location = new System.Drawing.Point(0, this.ClientRectangle.Height - nScrollHeight - BORDERWIDTH); // just above the bottom border
					int nScrollWidth = 0; 
					if (this.VertScrollBar.Visible)
						nScrollWidth = this.VertScrollBar.Width;
					// The width leaves room for a visible vertical bar and the border, so the two
					// bars do not overlap in the corner.
					this.HorizScrollBar.Size = new System.Drawing.Size(this.ClientRectangle.Width - nScrollWidth - BORDERWIDTH, nScrollHeight);
					this.HorizScrollBar.Show();
				}
				else
				{
					this.HorizScrollBar.Hide();
				}
			}
		}

		/// <summary>
		/// ScrollToRow sets this while it scrolls, so the Scroll handler does not send the position
		/// back to the buddy that asked for it.
		/// </summary>
		public bool IgnoreScroll
		{
			get
			{
				return mbIgnoreScroll;
			}
			set
			{
				mbIgnoreScroll = value;
			}
		}//property

		public bool Output
		{
			get
			{
				return mbOutput;
			}
			set
			{
				this.mbOutput = value;
			}
		}//property

		public LookupTable LookupTable
		{
			get
			{
				return mLookupTable;
			}
			// The order matters: UpdateColumns needs the table before binding. The view taken from
			// the CurrencyManager afterwards is the one the grid shows, so turning AllowNew off
			// and sorting by row weight here fixes the row order that every index helper below
			// relies on. A null value stores the null and returns without rebinding.
			set
			{
				mLookupTable = value;
				if(mLookupTable == null)
					return;

				this.UpdateColumns();

				this.DataSource = value;
				// sorting
				System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
				DataView dvDataView = (DataView)cmCurrencyManager.List;
				dvDataView.AllowNew = false;
				dvDataView.Sort = string.Format("{0}", ColumnName.RowWeight );

				// ensure that the invertible row height is correct
				SetInvertibleRowHeight();
			}//set
		}//property

		public LookupGrid BuddyGrid
		{
			get
			{
				return mBuddyGrid;
			}
			set
			{
				mBuddyGrid = value;
			}
		}

		public DataGridColumnStyle LastColumnStyle
		{
			get
			{
				// Null when there is no table style or it has no columns; ExpandLastColumnWidth
				// only calls this after checking both.
				if((TableStyles.Count < 1) || (TableStyles[0].GridColumnStyles.Count < 1))
					return null;

				return TableStyles[0].GridColumnStyles[TableStyles[0].GridColumnStyles.Count-1];
			}
		}

		public int ColumnCount
		{
			get
			{
				if(TableStyles.Count < 1)
					return 0;

				return TableStyles[0].GridColumnStyles.Count;
			}
		}

		/// <summary>
		/// Works as a counter: true adds one and false removes one, without going below zero. Two
		/// true sets followed by one false leave it at 1, so layout is still ignored until the
		/// outer caller sets false.
		/// </summary>
		public bool IgnoreLayout
		{
			get
			{
				return (mnIgnoreLayout > 0);
			}
			set
			{
				mnIgnoreLayout += (value ? 1 : -1);
				if(mnIgnoreLayout < 0)
					mnIgnoreLayout = 0;
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Reuses the first table style, or creates one and adds it only after it has been filled.
		/// It then appends a LookupGridColumn for each visible LookupColumn on this grid's side.
		/// Existing styles are never removed, so calling it again only adds columns that are still
		/// missing.
		/// </summary>
		public void UpdateColumns()
		{
			bool bNewStyle = false;
			DataGridTableStyle dgts;
			if(TableStyles.Count > 0)
			{
				dgts = TableStyles[0];
			}
			else
			{
				TableStyles.Clear();	// 199519
				dgts = CreateTableStyle();
				bNewStyle = true;
			}

			foreach(LookupColumn lc in mLookupTable.LookupColumns)
			{
				if(!lc.Visible)
					continue;

				if((mbOutput) && (!lc.LookupColumnDescriptor.IsOutputColumn))
					continue;

				if((!mbOutput) && (lc.LookupColumnDescriptor.IsOutputColumn))
					continue;

				// Matching by mapping name keeps a second call from adding a duplicate style for a
				// column that is already shown.
				if(dgts.GridColumnStyles.Contains(lc.ColumnName))
					continue;

				LookupGridColumn lgc = new LookupGridColumn(lc);
				lgc.HeaderText = lc.ColumnDisplayName;
				lgc.MappingName = lc.ColumnName;
				lgc.NullText = "";// don't show "(null)" in grid

				dgts.GridColumnStyles.Add(lgc);
			}

			if(bNewStyle)
				TableStyles.Add(dgts);

			SetInvertibleRowHeight();
		}//method

		/// <summary>
		/// Steps run in order. The last column is set back to its unexpanded width before anything
		/// is removed. Layout is suppressed while the table and style change. The view's sort is
		/// cleared while the table deletes the column and is then set back to the row weight.
		/// Finally the remaining last column is expanded again. Negative indexes are ignored.
		/// </summary>
		protected void DeleteColumn(int nCol)
		{
			if(nCol < 0)
				return;

			ResetLastColumnWidth();	// TR 247114

			this.IgnoreLayout = true;	// to prevent ::OnLayout call generated from collapsing the last column

			DataGridTableStyle dgts = TableStyles[0];
			LookupGridColumn lgc = (LookupGridColumn) dgts.GridColumnStyles[nCol];

			lgc.Reset();// 206197

			// Indirect sortable var change
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			dvDataView.Sort = "";

			// delete column
			mLookupTable.DeleteColumn(lgc.MappingName);

			// Restore sortable var
			dvDataView.Sort = string.Format("{0}", ColumnName.RowWeight );

			// The style is removed only after the table has dropped the column, and it is removed
			// by reference to the style found at nCol.
			dgts.GridColumnStyles.Remove(lgc);
			
			this.IgnoreLayout = false;

			// Runs after IgnoreLayout is cleared, because a different column may now be last and
			// have to fill the right edge.
			this.ExpandLastColumnWidth();

			// ensure that the invertible row height is correct
			SetInvertibleRowHeight();

		}
		#endregion

		#region private methods
		public void SetInvertibleRowHeight()
		{		
			SetInvertibleRowHeight(true);
		}//mothod

		private void SetInvertibleRowHeight(bool bSetInBuddy)
		{		
			// #226296 'Invertibles' now use default row height
		}//mothod

		/// <summary>
		/// Gets the total of the columns visible. This is used for determining whether or not
		///  to show the horizontal scroll bar.
		/// TR 247114 - Assume last column will expand.
		/// </summary>
		public int GetTotalColumnWidth()
		{
			// The total includes the expanded last column. For example, columns of 80, 60 and an
			// expanded 150 give 290.
			return this.GetTotalColumnWidth(false);
		}

		/// <summary>
		/// When bUnexpandedLastColumn is true, the remembered width replaces the expanded one. With
		/// the same columns and a remembered width of 100, the result is 240. An empty or missing
		/// table style gives 0.
		/// </summary>
		public int GetTotalColumnWidth(bool bUnexpandedLastColumn)
		{
			if((TableStyles.Count < 1) || (TableStyles[0].GridColumnStyles.Count < 1))
				return 0;

			int nImageWidth=0;
			foreach(DataGridColumnStyle cs in this.TableStyles[0].GridColumnStyles)
			{
				if((bUnexpandedLastColumn) && (mnLastColumnWidth >= 0) && (mLastColumn != null) &&
					(object.ReferenceEquals(mLastColumn, cs)))
					nImageWidth += mnLastColumnWidth;
				else
					nImageWidth += cs.Width;
			}
			return nImageWidth;
		}

		/// <summary>
		/// Prefers the remembered unexpanded width. It falls back to the current width of the last
		/// style, and to 0 when there are no columns.
		/// </summary>
		public int GetLastColumnWidth()
		{
			if((mnLastColumnWidth >= 0) && (mLastColumn != null))
				return mnLastColumnWidth;

			DataGridColumnStyle dgcs = this.LastColumnStyle;
			if(dgcs != null)
				return dgcs.Width;

			return 0;
		}

		/// <summary>
		///  Gets the column widths, returned as a comma seperated list
		/// </summary>
		public string GetColumnWidths()
		{
			// With no table style the result is an empty string, which SetColumnWidths treats as
			// nothing to apply.
			if(TableStyles.Count < 1)
				return "";

			string sWidths="";
			foreach(DataGridColumnStyle cs in this.TableStyles[0].GridColumnStyles)
			{
				// Widths follow display order. The last column is written with its unexpanded
				// width, so columns of 80, 60 and an expanded 150 that was 100 are saved as
				// "80,60,100".
				if(sWidths.Length > 0)
					sWidths += ",";
				// TR 247114 - Add the *unexpanded* width for the last column
				if((mnLastColumnWidth >= 0) && (object.ReferenceEquals(cs, mLastColumn)))
					sWidths += mnLastColumnWidth.ToString();
				else
					sWidths += cs.Width.ToString();
			}
			return sWidths;
		}

		/// <summary>
		/// Sets the column widths
		/// </summary>
		/// <param name="sWidths">A comma seperated list of column widths</param>
		public void SetColumnWidths(string sWidths)
		{
			// Widths are applied by position in display order. Extra entries are ignored, and
			// columns past the end of the list keep their width. An empty entry skips its column,
			// so "120,,90" sets the first and third columns only. Convert.ToInt32 throws on text
			// that is not a number.
			if((TableStyles.Count < 1) || (sWidths.Length < 1))
				return;

			string[] sList = sWidths.Split(new char[]{','});
			int nIndex = 0;
			foreach(DataGridColumnStyle cs in this.TableStyles[0].GridColumnStyles)
			{
				if(nIndex >= sList.Length)
					break;

				string str = sList[nIndex++];
				if(str.Length < 1)
					continue;

				cs.Width = Convert.ToInt32(str);
			}//loop
		}//method

		/// <summary>
		/// Gets the order of the columns
		/// </summary>
		/// <returns>An ArrayList of LookupColumns ordered by appearance in the grid</returns>
		public ArrayList GetColumnOrder()
		{
			// Each grid column is mapped back to its LookupColumn through the mapping name, so the
			// list follows the order the user sees, including any dragged order.
			ArrayList scdList = new ArrayList();	

			if(TableStyles.Count < 1)
				return scdList;

			foreach(DataGridColumnStyle cs in this.TableStyles[0].GridColumnStyles)
				scdList.Add(this.mLookupTable.LookupColumns[cs.MappingName]);

			return scdList;
		}//method

		/// <summary>
		/// Gets the order of the rows
		/// </summary>
		/// <returns>An ArrayList of LookupRows</returns>
		public ArrayList GetRowOrder()
		{
			// Rows come back in the bound view's row-weight order. The list is empty when no table
			// style exists, even if data is bound.
			ArrayList rowList = new ArrayList();	

			if(TableStyles.Count < 1)
				return rowList;

			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			foreach(DataRowView drv in dvDataView)
				rowList.Add(drv.Row);

			return rowList;
		}

		/// <summary>
		/// A column past the last style is ignored; the row number is passed to the DataGrid
		/// unchecked.
		/// </summary>
		public void SetCurrentCell(int nRow, int nCol)
		{
			if(nCol >= this.ColumnCount)
				return;

			this.CurrentCell = new DataGridCell(nRow, nCol);
		}
		/// <summary>
		/// Both row and column are found by reference. If either is not shown in this grid,
		/// ArgumentException is thrown.
		/// </summary>
		public void SetCurrentCell(System.Data.DataRow dr, LookupColumn dc)
		{
			int nRow = this.GetIndex(dr);
			int nCol = this.GetIndex(dc);
			if((nRow < 0) || (nCol < 0))
				throw new ArgumentException("Invalid row or column");

			this.CurrentCell = new DataGridCell(nRow, nCol);
		}

		#region row selection
		/// <summary>
		/// Adds to the current selection without clearing it, and rows not found in the view are
		/// skipped. The buddy is not updated, so callers follow this with SynchronizeSelection.
		/// </summary>
		public void SelectRows(DataRow[] rows)
		{
			foreach(DataRow dr in rows)
			{
				int nIndex = this.GetIndex(dr);
				if(nIndex >= 0)
					this.Select(nIndex);
			}
		}//method
		/// <summary>
		/// Same as the array overload; each element is cast to DataRow.
		/// </summary>
		public void SelectRows(ArrayList rows)
		{
			foreach(DataRow dr in rows)
			{
				int nIndex = this.GetIndex(dr);
				if(nIndex >= 0)
					this.Select(nIndex);
			}
		}//method
		#endregion
		#region column selection
		/// <summary>
		/// Always clears row and column selection in both grids first, then marks the one column
		/// when bSelect is true. A negative index or false only clears. Invalidate redraws the grid
		/// so the column highlight appears.
		/// </summary>
		private void SelectColumn(int nColIndex, bool bSelect)
		{
			if(TableStyles.Count < 1)
				return;

			ResetRowAndColumnSelection();

			if(nColIndex >= 0)
			{
				if(bSelect)
				{
					LookupGridColumn gc = (LookupGridColumn) TableStyles[0].GridColumnStyles[nColIndex];
					gc.Selected = bSelect;
				}
			}

			this.Invalidate();
		}
		private void ResetColumnSelection()
		{
			ResetColumnSelection(true);
		}
		/// <summary>
		/// The buddy is called with false so it does not call back into this grid, which would
		/// otherwise recurse without end.
		/// </summary>
		private void ResetColumnSelection(bool bResetInBuddy)
		{
			if(TableStyles.Count < 1)
				return;

			foreach(LookupGridColumn gc in TableStyles[0].GridColumnStyles)
				gc.Selected = false;

			if((bResetInBuddy)&&(this.mBuddyGrid != null))
				this.mBuddyGrid.ResetColumnSelection(false);

			this.Invalidate();
		}

		/// <summary>
		/// Returns the display positions of columns whose Selected flag is set; the popup uses an
		/// empty list to fall back to the clicked cell.
		/// </summary>
		private ArrayList GetSelectedColumnIndices()
		{
			ArrayList list = new ArrayList();
			if(TableStyles.Count < 1)
				return list;

			int lc = TableStyles[0].GridColumnStyles.Count;
			for(int i=0; i<lc; i++)
			{
				LookupGridColumn gc = (LookupGridColumn) TableStyles[0].GridColumnStyles[i];
				if(gc.Selected)
					list.Add(i);
			}

			return list;
		}
		
		/// <summary>
		/// Clears column selection in both grids through ResetColumnSelection, then clears row
		/// selection here and in the buddy.
		/// </summary>
		private void ResetRowAndColumnSelection()
		{
			ResetColumnSelection();
			ResetSelection();
			if(mBuddyGrid != null)
				mBuddyGrid.ResetSelection();
		}

		#endregion

		#region context menu support

		/// <summary>
		/// Walks the bound view in order, so the position counter matches the grid's row numbers
		/// for IsSelected; rows come back in display order.
		/// </summary>
		private ArrayList GetSelectedRows()
		{
			ArrayList list = new ArrayList();
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			int row=0;
			foreach(DataRowView drv in dvDataView)
			{
				if(this.IsSelected(row++))
					list.Add(drv.Row);
			}//loop
			return list;
		}//method

		/// <summary>
		/// Returns the first selected row in view order, or null when nothing is selected.
		/// </summary>
		private DataRow GetFirstSelectedRow()
		{
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			for(int i=0; i<dvDataView.Count; i++)
			{
				if(this.IsSelected(i))
					return dvDataView[i].Row;
			}//loop
			return null;
		}//method
		/// <summary>
		/// Scans from the bottom, so the result is the selected row with the highest display
		/// position, or null.
		/// </summary>
		private DataRow GetLastSelectedRow()
		{
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			for(int i=dvDataView.Count-1; i >=0; i--)
			{
				if(this.IsSelected(i))
					return dvDataView[i].Row;
			}//loop
			return null;
		}//method

		/// <summary>
		/// Gives display positions rather than rows; the popup uses them with the index-based row
		/// type tests.
		/// </summary>
		private ArrayList GetSelectedRowIndices()
		{
			ArrayList list = new ArrayList();
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			int lc = dvDataView.Count;
			for(int row=0; row<lc; row++)
			{
				if(this.IsSelected(row))
					list.Add(row);
			}//loop
			return list;
		}//method

		/// <summary>
		/// Only the first row of each of the three special types is found, because GetIndex stops
		/// at the first match. The buddy is resynchronized so both grids show the reduced
		/// selection.
		/// </summary>
		private void DeselectDefaultRows()
		{
			int nRow = this.GetIndex(RowType.DefaultNew);
			int nRow2 = this.GetIndex(RowType.Unmatched);
			int nRow3 = this.GetIndex(RowType.Invertible);
			if((nRow >= 0) && (this.IsSelected(nRow)))
				this.UnSelect(nRow);
			if((nRow2 >= 0) && (this.IsSelected(nRow2)))
				this.UnSelect(nRow2);
			if((nRow3 >= 0) && (this.IsSelected(nRow3)))
				this.UnSelect(nRow3);

			this.SynchronizeSelection();
		}//method

		#endregion
		#region row/column/cell management
		/// <summary>
		/// Returns the display position of the first row whose row-type cell equals rowType. It
		/// returns -1 when nothing is bound or no row matches.
		/// </summary>
		private int GetIndex(RowType rowType)
		{
			if(this.DataSource == null)
				return -1;

			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			int index2=0;
			foreach(DataRowView drv in dvDataView)
			{
				if((RowType)drv.Row[ColumnName.RowType] == rowType)
					return index2;
				index2++;
			}
			return -1;//not found
		}
		/// <summary>
		/// Matches by reference against the rows behind the view, so only the same DataRow object
		/// is found; -1 means it is not shown.
		/// </summary>
		private int GetIndex(DataRow dr)
		{
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			int index2=0;
			foreach(DataRowView drv in dvDataView)
			{
				if(object.ReferenceEquals(drv.Row, dr))
					return index2;
				index2++;
			}
			return -1;
		}//method

		/// <summary>
		/// Finds a column by its LookupColumn reference in display order, or returns -1.
		/// </summary>
		private int GetIndex(LookupColumn lc)
		{
			if(TableStyles.Count < 1)
				return -1;

			int nIndex = 0;
			foreach(LookupGridColumn dgcs in TableStyles[0].GridColumnStyles)
			{
				if(object.ReferenceEquals(dgcs.LookupColumn, lc))
					return nIndex;
				nIndex++;
			}
			return -1;
		}

		/// <summary>
		/// Resolves each style's mapping name to the table's DataColumn and compares references,
		/// giving the column's display position or -1.
		/// </summary>
		private int GetIndex(DataColumn dc)
		{
			if(TableStyles.Count < 1)
				return -1;

			int nIndex = 0;
			foreach(DataGridColumnStyle dgcs in TableStyles[0].GridColumnStyles)
			{
				if(object.ReferenceEquals(this.mLookupTable.Columns[dgcs.MappingName], dc))
					return nIndex;
				nIndex++;
			}
			return -1;
		}

		/// <summary>
		/// Returns null for a position outside the view; moving rows down can ask for the position
		/// just past the end.
		/// </summary>
		private DataRow GetRow(int nIndex)
		{
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			if((nIndex < 0)||(nIndex >= dvDataView.Count))
				return null;
			return dvDataView[nIndex].Row;
		}//method

		/// <summary>
		/// Reads the row type through the bound view at that position with no range check, so the
		/// caller must pass a valid row number.
		/// </summary>
		private RowType GetRowType(int nRow)
		{
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			return (RowType)dvDataView[nRow].Row[ColumnName.RowType];
		}

		#endregion

		#region misc methods
		/// <summary>
		/// Copies the grid's appearance into the new style, which would otherwise use its own
		/// defaults. Sorting by header click is turned off, so sorting happens only through the
		/// Sort menu item.
		/// </summary>
		private DataGridTableStyle CreateTableStyle()
		{
			DataGridTableStyle dgts = new DataGridTableStyle();
			dgts.AllowSorting = false;
			dgts.AlternatingBackColor = this.AlternatingBackColor;
			dgts.BackColor = this.BackColor;
			dgts.ColumnHeadersVisible = this.ColumnHeadersVisible;
			dgts.ForeColor = this.ForeColor;
			dgts.GridLineColor = this.GridLineColor;
			dgts.GridLineStyle = this.GridLineStyle;
			dgts.HeaderBackColor = this.HeaderBackColor;
			dgts.HeaderFont = this.HeaderFont;
			dgts.HeaderForeColor = this.HeaderForeColor;
			dgts.LinkColor = this.LinkColor;
			dgts.PreferredColumnWidth = this.PreferredColumnWidth;
			dgts.PreferredRowHeight = this.PreferredRowHeight;
			dgts.ReadOnly = this.ReadOnly;
			dgts.RowHeadersVisible = this.RowHeadersVisible;
			dgts.RowHeaderWidth = this.RowHeaderWidth;
			dgts.SelectionBackColor = this.SelectionBackColor;
			dgts.SelectionForeColor = this.SelectionForeColor;

			return dgts;
		}
		#endregion
		#endregion

		/// <summary>
		/// Items stored in fields are the ones whose Enabled state ContextMenu_Popup sets. A "-"
		/// caption makes a Windows Forms separator.
		/// </summary>
		private void CreateMenuItems()
		{
			// these 2 item change dynamically at run-time
			mMenuItemDeleteColumn = new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemDeleteColumn"), new System.EventHandler(this.MenuItem_DeleteColumn));
			mMenuItemSizeColumnsEqually = new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemSizeColumnsEqually"), new System.EventHandler(this.MenuItem_SizeColumnsEqually));

			mColumnHeaderMenuItems = new System.Windows.Forms.MenuItem[] 
				{
					new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemSort"), new System.EventHandler(this.MenuItem_Sort)),
					new System.Windows.Forms.MenuItem("-"),
					new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemMaximizeHeadings"), new System.EventHandler(this.MenuItem_MaximizeHeadings)),
					new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemMaximizeCells"), new System.EventHandler(this.MenuItem_MaximizeCells)),
					this.mMenuItemSizeColumnsEqually,
					new System.Windows.Forms.MenuItem("-"),
					this.mMenuItemDeleteColumn,
					new System.Windows.Forms.MenuItem("-"),
					new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemDeleteColumnContents"), new System.EventHandler(this.MenuItem_DeleteColumnContents))
				};

			mMenuItemDeleteRow = new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemDeleteRow"), new System.EventHandler(this.MenuItem_DeleteRow));
			mMenuItemClearCellContents = new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemDeleteCellContents"), new System.EventHandler(this.MenuItem_DeleteCellContents));
			mMenuItemInsertRow = new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemInsertRow"), new System.EventHandler(this.MenuItem_InsertRow));
			mMenuItemMoveRowUp = new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemMoveRowUp"), new System.EventHandler(this.MenuItem_MoveRowUp));
			mMenuItemMoveRowDown = new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemMoveRowDown"), new System.EventHandler(this.MenuItem_MoveRowDown));

			mCellMenuItems = new System.Windows.Forms.MenuItem[] 
				{
					this.mMenuItemInsertRow,
					this.mMenuItemDeleteRow,
					this.mMenuItemClearCellContents,
					new System.Windows.Forms.MenuItem("-"),
					this.mMenuItemMoveRowUp,
					this.mMenuItemMoveRowDown,
					new System.Windows.Forms.MenuItem("-"),
					new System.Windows.Forms.MenuItem(LocalResources.GetString("MenuItemRangeSyntax"), new System.EventHandler(this.MenuItem_RangeSyntax))
				};
			return;
		}
		/// <summary>
		/// Drives the DataGrid's own vertical scroll handler as if the user had scrolled to theRow.
		/// IgnoreScroll is set around the call so this grid does not forward the move back to its
		/// buddy.
		/// </summary>
		public void ScrollToRow(int theRow)
		{
			if(this.DataSource == null)
				return;
			mbIgnoreScroll = true;
			GridVScrolled(this, new ScrollEventArgs(ScrollEventType.LargeIncrement, theRow));
			mbIgnoreScroll = false;
		}//method

		/// <summary>
		/// Clears the buddy's selection, then selects the same row numbers there. This relies on
		/// row i meaning the same row in both grids.
		/// </summary>
		private void SynchronizeSelection()
		{
			if(mBuddyGrid == null)
				return;

			mBuddyGrid.ResetSelection();
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)BindingContext[DataSource, DataMember];
			for (int i = 0; i < cmCurrencyManager.Count; i++)
			{
				if (IsSelected(i))
					mBuddyGrid.Select(i);
			}

		}//method

		#region RowHeightSetter stuff

		/// <summary>
		/// Row heights are read and written by row number through the helper, which is created on
		/// first use.
		/// </summary>
		private int GetRowHeight(int nRow)
		{
			if(mRowHeightSetter == null)
				this.mRowHeightSetter = new RowHeightSetter(this);
			return mRowHeightSetter[nRow];
		}
		private void SetRowHeight(int nRow, int nRowHeight)
		{
			if(mRowHeightSetter == null)
				this.mRowHeightSetter = new RowHeightSetter(this);
			mRowHeightSetter[nRow] = nRowHeight;
		}
		#endregion RowHeightSetter stuff

		#region LookupGrid
		
		/// <summary>
		/// The scroll is forwarded only when the two positions differ. Together with IgnoreScroll,
		/// this keeps two linked grids from scrolling each other back and forth.
		/// </summary>
		protected void LookupGrid_Scroll(object sender, System.EventArgs e)
		{
			if(mbIgnoreScroll)
				return;
			LookupGrid dgTheGrid;

			dgTheGrid = (LookupGrid) sender;
			if( ( this.mBuddyGrid != null ) && ( this.VertScrollBar.Value != this.mBuddyGrid.VertScrollBar.Value ) )
				this.mBuddyGrid.ScrollToRow( dgTheGrid.VertScrollBar.Value );
		}
		#endregion LookupGrid

		
		#region Context menu and menu items protected method

		/// <summary>
		/// Each popup starts from an empty menu and cleared row and column. A hit test at the mouse
		/// position then picks the header menu or the cell menu. Outside headers, cells and row
		/// headers, the menu stays empty.
		/// </summary>
		private void ContextMenu_Popup(object sender, System.EventArgs e)
		{
			mContextMenu.MenuItems.Clear();
			this.mnContextMenuRow = -1;
			this.mnContextMenuColumn = -1;
			mbIgnoreClick = true;//#290720

			
			DataGrid.HitTestInfo hti = this.HitTest(this.PointToClient(Control.MousePosition));
			
			if(hti.Type == HitTestType.ColumnHeader)
			{
				this.mnContextMenuRow = hti.Row;
				this.mnContextMenuColumn = hti.Column;
				// In an output grid, Delete Column is enabled only while more than one output
				// column remains. In an input grid, the item keeps whatever Enabled state it
				// already had.
				if(mbOutput)
					this.mMenuItemDeleteColumn.Enabled = (this.mLookupTable.GetOutputColumnCount() > 1);
				this.mMenuItemSizeColumnsEqually.Enabled = (this.ColumnCount > 1);
				mContextMenu.MenuItems.AddRange(this.mColumnHeaderMenuItems);
			}
			else if((hti.Type == HitTestType.Cell)||(hti.Type == HitTestType.RowHeader))
			{
				this.mnContextMenuRow = hti.Row;
				this.mnContextMenuColumn = hti.Column;

				bool bCanClear = (false);
				bool bCanDelete = (false);

				// examine all the selected rows
				ArrayList list = GetSelectedRowIndices();
				if(list.Count > 0)
				{
					foreach(int nIndex in list)
					{
						bool bDefaultNew = (IsDefaultNewRow(nIndex));
						bool bUnmatched = (IsUnmatchedRow(nIndex));
						bool bInvertible = (IsInvertibleRow(nIndex));

						if(!bDefaultNew && !bInvertible)// can't clear a DefaultNew
							bCanClear = (true);
						if(!bDefaultNew && !bUnmatched && !bInvertible)
							bCanDelete = (true);
					}//loop
				}
				else
				{
					// examine all the selected columns
					ArrayList alSelectedColumns = GetSelectedColumnIndices();
					// With no selected rows or columns, the clicked row decides, and in an input
					// grid an Unmatched row cannot be cleared. When only columns are selected,
					// both Clear and Delete stay disabled.
					if(alSelectedColumns.Count < 1)
					{
						bool bDefaultNew = this.IsDefaultNewRow(hti.Row);
						bool bUnmatched = this.IsUnmatchedRow(hti.Row);
						bool bInvertible = this.IsInvertibleRow(hti.Row);
						if(!bDefaultNew && !bInvertible)
						{
							if(!mbOutput && bUnmatched)
							;// cannot delete unmatched rows in input tables
							else
								bCanClear = (true);
						}
						if(!bDefaultNew && !bUnmatched && !bInvertible)
							bCanDelete = (true);
					}
					//#225512 - Currently, the Invertible row cannot be deleted from db as they are shared with DefaultNew row (same rowid)
					
				}

				this.mMenuItemDeleteRow.Enabled = bCanDelete;
				this.mMenuItemInsertRow.Enabled = this.CanInsertRow();
				// The flags passed to CanMoveRows are 1 for up and 2 for down, matching
				// MoveOrDeleteRows.
				this.mMenuItemMoveRowUp.Enabled = this.CanMoveRows(1);
				this.mMenuItemMoveRowDown.Enabled = this.CanMoveRows(2);
				this.mMenuItemClearCellContents.Enabled = bCanClear;
				mContextMenu.MenuItems.AddRange(this.mCellMenuItems);
				
			}//else-if

		}//method

		#endregion Context menu and menu items protected method

		private void HorizScrollBar_VisibleChanged(object sender, System.EventArgs e)
		{
			UpdateScrollbars();
		}

		/// <summary>
		/// Both grids show the horizontal bar if either one needs it, so their rows stay aligned in
		/// height. The flag blocks the VisibleChanged this method raises on its own grid. The
		/// setter's equality check ends the exchange with the buddy's handler.
		/// </summary>
		private void UpdateScrollbars()
		{
			if((this.mBuddyGrid == null) || mbUpdatingScrollbars)
				return;

			mbUpdatingScrollbars = true;

			if((!IsHorizScrollRequired())&&(!mBuddyGrid.IsHorizScrollRequired()))
			{
				HorizScrollBarVisible = false;
				mBuddyGrid.HorizScrollBarVisible = false;
				mbUpdatingScrollbars = false;
				return;
			}
			// else
			HorizScrollBarVisible = true;
			mBuddyGrid.HorizScrollBarVisible = true;
			mbUpdatingScrollbars = false;
		}

		/// <summary>
		/// 2000.12.02 contains sort algorithm, per header
		/// </summary>
		/// <param name="sSortColumn"></param>
		private void Sort(string sSortColumn)
		{
			if(sSortColumn.Length < 0)
				return;

			// The direction flips only when the same column is sorted again. Sorting A gives
			// ascending, A again gives descending, and then B gives ascending.
			bool bAscending = true;// after re-drawing, we retain the sorted order. Therefore next order should be ?

			// if sorting by the same column, 
			if((this.msSortColumn != null) && (this.msSortColumn == sSortColumn))
				bAscending = !(this.mbSortAscending);// reverse sort order

			// The grid is unbound while the table sorts itself, then bound to the table again. The
			// column and direction are stored only afterwards, so the next call can compare
			// against them.
			this.DataSource = null;
			//sort
			this.mLookupTable.Sort(sSortColumn, bAscending);// NOTE: Visible hidden columns masked by Sort::Rebind
			// re-try binding
			this.DataSource = this.mLookupTable;

			// remember sort parameters
			this.msSortColumn = sSortColumn;
			this.mbSortAscending = bAscending;
		}//method
		
		/// <summary>
		/// 2000.12.03 Contains algorithm to figure maximum width of column.
		/// </summary>
		private int GetMaximumWidth(int nColIndex, bool bCellText)
		{
			// Cell text is measured over every row of the table with a floor of 10 pixels; header
			// text is measured with the grid's Font. Ten pixels of padding are then added. A
			// widest text of 57.3 pixels rounds up to 58 and gives 68, and an empty table gives
			// 20.
			int nColMaxWidth = 10;
			Graphics g = this.CreateGraphics();
			// TR - 257293
			DataGridColumnStyle dgStyle = TableStyles[0].GridColumnStyles[nColIndex];
			string sColumn = dgStyle.MappingName;
			int nBorder = 10; // set to maximum for all values
			// if measuring data
			if(bCellText)
			{
				foreach(DataRow dr in mLookupTable.Rows)
				{
					// get the text to test
					string sTest = dr[sColumn].ToString();
					SizeF size = g.MeasureString(sTest, this.Font);
					int nWid = Convert.ToInt32(Math.Ceiling(size.Width));
					if(nWid > nColMaxWidth)
						nColMaxWidth = nWid;
				}//loop
			}
			else// if measuring column headers
			{
				nColMaxWidth = Convert.ToInt32(Math.Ceiling(g.MeasureString(dgStyle.HeaderText, this.Font).Width));
			}//else

			g.Dispose();
			return nColMaxWidth + nBorder;// width = max width + space for padding
		}

		/// <summary>
		/// for all columns
		/// </summary>
		protected void SizeColumnToFit(bool bCellText)
		{
			// Resizes every column of the first table style, not only the one under the context
			// menu.
			for (int nColIndex=0; nColIndex < TableStyles[0].GridColumnStyles.Count; nColIndex++)
			{
				this.SizeColumnToFit(nColIndex, bCellText);
			}
		}

		/// <summary>
		/// 2000.12.03 Code specific to resizing column
		/// </summary>
		/// <param name="nColIndex">the column to resize</param>
		protected void SizeColumnToFit(int nColIndex, bool bCellText)
		{
			// Using relative index of datagrid instead of
			// the lookup table.
			DataGridColumnStyle dgStyle = TableStyles[0].GridColumnStyles[nColIndex];
			// The index is a display position in the grid, which may differ from the table's
			// column order after columns are dragged.
			dgStyle.Width = GetMaximumWidth(nColIndex, bCellText);

		}

		// used to suppress message when clicking a column, then mouse-up
		protected override void OnClick(System.EventArgs e)
		{
			// The click is dropped while a column resize is in progress or right after a context
			// menu, and the ignore flag is cleared so only one click is skipped. Otherwise, a
			// click on a column header selects that column and clears all other selection.
			base.OnClick(e);
			if(this.mbResizingCol || this.mbIgnoreClick)
			{//#290720
				this.mbIgnoreClick = false;
				return;
			}
			HitTestInfo hti = this.HitTest(this.PointToClient(Control.MousePosition));
			if(hti.Type == HitTestType.ColumnHeader)
			{
				this.SelectColumn(hti.Column, true);	
			}
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// A double-click's second press returns at once, so no resize or drag state is started
			// for it.
			if(e.Clicks > 1)
				return;

			// The drag and resize flags are cleared on every fresh press, and the buddy's
			// selection is brought in line before the new press is handled.
			mbResizingRow = false;
			mnResizingRow = -1;
			mbResizingCol = false;

			mbDraggingRow = false;
			mbDraggingColumn = false;

			this.SynchronizeSelection();	//#231861

			HitTestInfo hti = this.HitTest(new Point(e.X, e.Y));

			if(hti.Type == HitTestType.RowResize)
			{
				// The row number is kept so OnMouseUp can copy that row's final height to the
				// buddy.
				mbResizingRow = true;
				mnResizingRow = hti.Row;
				return;//don't want to select or display context menu
			}
			else if(hti.Type == HitTestType.ColumnResize)
			{
				mbResizingCol = true;
				return;
			}

			// for moving rows:
			if((hti.Type == HitTestType.RowHeader) && (e.Button == MouseButtons.Left))	
			{
				// A left press on a row header starts row dragging; OnMouseMove then mirrors the
				// growing selection to the buddy.
				this.ResetColumnSelection();
				mbDraggingRow = true;
				return;
			}

			if((hti.Type == HitTestType.ColumnHeader) && (e.Button == MouseButtons.Left))
			{
				this.ResetColumnSelection();
				mbDraggingColumn = true;
				
				mnDraggingColumn = hti.Column;
				// The e.X terms cancel, so the X offset is half the column width: 50 for a column
				// 100 wide. The Y offset is the caption height, or 0 without a caption.
				mMouseDelta = new Point(e.X - (e.X - this.GetColumnWidth(hti.Column)/2), (this.CaptionVisible ? this.GetCaptionHeight() : 0));

				// The snapshot origin in screen coordinates is the cursor's X minus half the
				// column width, at the height just below the caption where the headers start.
				Point ptShellScreen =  this.PointToScreen(new Point(e.X, mMouseDelta.Y));		
				Point ptOrigin = this.PointToScreen(new Point(e.X, e.Y));
				ptOrigin.X -= mMouseDelta.X;
				ptOrigin.Y = ptShellScreen.Y;

				mDraggingColumnStyle = this.GetColumnStyle(hti.Column);

				// A whole-screen device context is opened, so every copy below uses screen
				// coordinates. The header pixels under the starting position are copied into the
				// bitmap before anything is drawn over them.
				this.CreateDisplayDC();
				// The drawn image is two pixels shorter than the saved bitmap, so the saved
				// rectangle fully covers what DrawDragImage paints.
				mDragImageSize = new Size(mDraggingColumnStyle.Width, this.ColumnHeaderHeight-2);
				mDragImage = new Bitmap(mDraggingColumnStyle.Width, this.ColumnHeaderHeight);
				mBufferGraphics = Graphics.FromImage(mDragImage);
				mpBufferDC = mBufferGraphics.GetHdc();
				WinGDI.BitBlt(mpBufferDC, 0, 0, mDragImage.Width, mDragImage.Height, mpDisplayDC, ptOrigin.X, ptOrigin.Y, (int)CopyPixelOperation.SourceCopy);
				mDragImagePos = new Point(ptOrigin.X, ptOrigin.Y);
				return;
			}

			// else for checking context menu
			if(e.Button == MouseButtons.Left)
				this.ResetColumnSelection();
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			// When dragging rows, the selection is mirrored to the buddy on every move. When
			// dragging a column, the image moves only while the cursor is over a column.
			if(this.mbDraggingRow && (e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				this.SynchronizeSelection();
			}
			else if(mbDraggingColumn)
			{
				HitTestInfo hti = HitTest(e.X, e.Y);
				if (hti.Column >= 0)
				{
					// Each step puts the saved pixels back at the old spot, saves the pixels at
					// the new spot, and then draws the image there. This order keeps the screen
					// free of old images.
					Point ptShellScreen = PointToScreen(new Point(e.X, e.Y));
					ptShellScreen.X -= mMouseDelta.X;
					ptShellScreen.Y = mDragImagePos.Y;

					// restore rectangle under the previous position of the image
					WinGDI.BitBlt(mpDisplayDC, mDragImagePos.X, mDragImagePos.Y, mDragImage.Width, mDragImage.Height, mpBufferDC, 0, 0, (int)CopyPixelOperation.SourceCopy);

					// copy rectangle where image is to be drawn in new position
					WinGDI.BitBlt(mpBufferDC, 0, 0, mDragImage.Width, mDragImage.Height, mpDisplayDC, ptShellScreen.X, ptShellScreen.Y, (int)CopyPixelOperation.SourceCopy);
					mDragImagePos = new Point(ptShellScreen.X, ptShellScreen.Y);

					DrawDragImage(mDisplayGraphics, ptShellScreen.X, ptShellScreen.Y, true);
				}
			}
			base.OnMouseMove (e);
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// The row height is read from this grid after the DataGrid has finished the resize in
			// base.OnMouseUp, then applied to the same row number in the buddy.
			if(mbResizingRow)
			{
				this.HitTest(new Point(e.X, e.Y));
				if(mBuddyGrid != null)
				{
					int nHeight = this.GetRowHeight(mnResizingRow);
					mBuddyGrid.SetRowHeight(mnResizingRow, nHeight);
				}

				mbResizingRow = false;
				mnResizingRow = -1;
			}
			if(this.mbDraggingRow && (e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				SynchronizeSelection();
			}
			if(mbDraggingColumn && (e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				// The screen under the image is always restored. The column is moved only when it
				// is dropped on a different column. Both device contexts are released at the end
				// of every column drag.
				HitTestInfo hti = HitTest(e.X, e.Y);

				// restore rectangle under the previous position of the image
				WinGDI.BitBlt(mpDisplayDC, mDragImagePos.X, mDragImagePos.Y, mDragImage.Width, mDragImage.Height, mpBufferDC, 0, 0, (int)CopyPixelOperation.SourceCopy);

				if (hti.Column >= 0 && mnDraggingColumn != hti.Column)
				{
					MoveColumn(mnDraggingColumn, hti.Column);
				}				
			
				mDraggingColumnStyle = null;
				DisposeDisplayDC();
				DisposeBufferDC();
			}
			// All drag and resize state is cleared on every mouse-up, whichever button was
			// released.
			mbDraggingRow = false;
			mbDraggingColumn = false;
			mnDraggingColumn = -1;
			mbResizingCol = false;

		}

		// Double-buffering support:
		private void CreateDisplayDC() 
		{
			// The context covers the whole display, which is why the drag image can be drawn and
			// saved at screen positions.
			mpDisplayDC = WinGDI.CreateDC("DISPLAY", null, null, IntPtr.Zero);
			mDisplayGraphics = Graphics.FromHdc(mpDisplayDC);
		}
		private DataGridColumnStyle GetColumnStyle(int columnIndex)
		{
			DataGridTableStyle dgts = TableStyles[0];
			if (columnIndex < 0 || columnIndex > dgts.GridColumnStyles.Count)
			{
				throw new ArgumentOutOfRangeException("columnIndex");
			}
			return dgts.GridColumnStyles[columnIndex];
		}

		private int GetColumnWidth(int columnIndex)
		{
			DataGridTableStyle dgts = TableStyles[0];
			if (columnIndex < 0 || columnIndex > dgts.GridColumnStyles.Count)
			{
				throw new ArgumentOutOfRangeException("columnIndex");
			}
			return dgts.GridColumnStyles[columnIndex].Width;
		}

		/// <summary>
		/// Measures the caption text in CaptionFont and adds the offset. It gives 0 when a
		/// SecurityException is thrown.
		/// </summary>
		private int GetCaptionHeight()
		{
			int nCapHeight = 0;
			try 
			{
				Graphics g = Graphics.FromHwnd(this.Handle);
				SizeF size = g.MeasureString(this.CaptionText, this.CaptionFont);
				g.Dispose();
				nCapHeight = size.ToSize().Height + CaptionHeightOffset;
			} 
			catch (System.Security.SecurityException) 
			{
				// no handle available; return a default value
				nCapHeight = 0;
			} 

			return nCapHeight;
		}

		private int GetColumnWidth(string columnName)
		{
			DataGridTableStyle dgts = TableStyles[0];
			if (!dgts.GridColumnStyles.Contains(columnName))
			{
				throw new ArgumentException(columnName, "Column Name - " + columnName + " does not exists.");
			}

			return dgts.GridColumnStyles[columnName].Width;
		}

		///////////////////////////////////////////////////////////////////////
		// Handlers:
		// Specify a reference to each method in the constructor.
		protected void MenuItem_Sort(object sender, System.EventArgs e)
		{
			// Sorts by the mapping name of the column under the context menu; a header menu always
			// sets that column.
			if(this.mnContextMenuColumn >= 0)
			{
				DataGridColumnStyle dgStyle = TableStyles[0].GridColumnStyles[mnContextMenuColumn]; // relative column index
				this.Sort(dgStyle.MappingName);
			}
		}

		//
		// Helper methods:
		//
		// Render the indicator bitmap when dragging.
		private void DrawDragImage(Graphics g, int x, int y, bool bEnabled) 
		{
			// Paints a half-transparent light fill (alpha 127) inside a one-pixel black border,
			// then the header text, centred vertically and aligned like the column. A
			// SecurityException is swallowed, and nothing more is drawn.
			try
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				
				// Render the drag image:
				Rectangle rectBackground = new Rectangle(x, y, this.mDragImageSize.Width, this.mDragImageSize.Height);
				using(Pen penBorder = new Pen(Color.Black))
				using(Brush EraseDiffBrush = new SolidBrush(Color.FromArgb(127, Color.LightSteelBlue)))
				using(Brush OpaqueBrush = new SolidBrush(Color.Black))
				{
					g.FillRectangle(EraseDiffBrush, rectBackground.Left+1, rectBackground.Top+1, rectBackground.Width-2, rectBackground.Height-2);
					g.DrawRectangle(penBorder, rectBackground.Left, rectBackground.Top, rectBackground.Width-1, rectBackground.Height-1);

					using(StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
					{
						sf.LineAlignment = StringAlignment.Center;

						if(this.mDraggingColumnStyle.Alignment == HorizontalAlignment.Center)
							sf.Alignment = StringAlignment.Center;
						else if (this.mDraggingColumnStyle.Alignment == HorizontalAlignment.Left)
							sf.Alignment = StringAlignment.Near;
						else if (this.mDraggingColumnStyle.Alignment == HorizontalAlignment.Right)
							sf.Alignment = StringAlignment.Far;

						g.DrawString(this.mDraggingColumnStyle.HeaderText, this.HeaderFont, OpaqueBrush, rectBackground, sf);
					}
				}
			}
			catch (System.Security.SecurityException)
			{
			}
		}

		/// <summary>
		/// Rebuilds the style list in a new order. Moving index 0 to 2 in A,B,C,D gives B,C,A,D, so
		/// a column moved right lands after the target. Moving 3 to 1 gives A,D,B,C, so a column
		/// moved left lands before it.
		/// </summary>
		public void MoveColumn(int fromColumn, int toColumn)
		{
			if(fromColumn == toColumn)
				return;

			DataGridTableStyle dgts = this.TableStyles[0];
			ArrayList list = new System.Collections.ArrayList();

			for(int i=0; i<dgts.GridColumnStyles.Count;i++)
			{
				if(i != fromColumn && fromColumn < toColumn)
					list.Add(dgts.GridColumnStyles[i]);
				if(i == toColumn)
					list.Add(dgts.GridColumnStyles[fromColumn]);
				if(i != fromColumn && fromColumn > toColumn)
					list.Add(dgts.GridColumnStyles[i]);
				
			}
			// The collection is cleared and refilled from the new list, because the styles cannot
			// be reordered in place.
			dgts.GridColumnStyles.Clear();
			dgts.GridColumnStyles.AddRange((DataGridColumnStyle[])list.ToArray(typeof(DataGridColumnStyle)));
		}

		/// <summary>
		/// Releases the screen context opened by CreateDisplayDC; the two are used as a pair around
		/// each column drag.
		/// </summary>
		private void DisposeDisplayDC() 
		{
			mDisplayGraphics.Dispose();
			WinGDI.DeleteDC(mpDisplayDC);
		}
		/// <summary>
		/// The device context must be released back to its Graphics before that Graphics and the
		/// bitmap are disposed.
		/// </summary>
		private void DisposeBufferDC()
		{
			mBufferGraphics.ReleaseHdc(mpBufferDC);
			mBufferGraphics.Dispose();
			mDragImage.Dispose();
			mDragImage = null;
		}

		/// <summary>
		/// Puts the remembered width back on the expanded column, with layout suppressed so the
		/// change does not expand it again. It then forgets the column, so GetColumnWidths and
		/// GetTotalColumnWidth use current widths.
		/// </summary>
		private void ResetLastColumnWidth()
		{
			if(mnLastColumnWidth >= 0 && mLastColumn != null)
			{
				this.IgnoreLayout = true;
				mLastColumn.Width = mnLastColumnWidth;
				this.IgnoreLayout = false;
			}
			
			mLastColumn = null;
			mnLastColumnWidth = -1;
		}

		/// <summary>
		/// 2001.01.23 TR - 251030 - issue with not-showing-dash-for-last-column
		/// </summary>
		private void ExpandLastColumnWidth()
		{
			// Works on a fresh state: the last column is first reset to its unexpanded width, and
			// then the space used is measured.
			if((TableStyles.Count < 1) || (TableStyles[0].GridColumnStyles.Count < 1))
				return;

			ResetLastColumnWidth();

			int nTotalWidth = GetTotalColumnWidth();
			if(nTotalWidth == 0)
				return;
				
			// Row headers and a visible vertical bar count as used space, since the columns must
			// fit beside them.
			this.IgnoreLayout = true;
			// add the row headers

			if(RowHeadersVisible)
				nTotalWidth += RowHeaderWidth;

			// account for the vertical scroll bar
			if(VertScrollBar.Visible)
				nTotalWidth += VertScrollBar.Width;

			// Example: a width of 500 with columns 80, 60 and 100 and a row header of 35 gives 275
			// used. The last column becomes max(500 - 275 + 100 - 4, 100) = 321, or 331 if the
			// buddy needs a horizontal bar. The original 100 is remembered for GetColumnWidths and
			// IsHorizScrollRequired.
			if(nTotalWidth < this.Width)
			{
				// expand the last column to the right edge.
				DataGridColumnStyle dgcs = LastColumnStyle;
			
				int nColumnWidth = dgcs.Width;

				int nNewLastColWidth = Math.Max(this.Width - nTotalWidth + nColumnWidth - 4, nColumnWidth);//TR 247114

				if(mBuddyGrid != null && mBuddyGrid.IsHorizScrollRequired())
				{
					nNewLastColWidth += 10;//additional offset so we don't get HScrollBar
				}

				if(dgcs.Width != nNewLastColWidth)
					dgcs.Width = nNewLastColWidth;

				if(mnLastColumnWidth < 0)
				{
					mLastColumn = dgcs;
					mnLastColumnWidth = nColumnWidth;
				}
			}
			this.IgnoreLayout = false;
		}

		private bool IsHorizScrollRequired()
		{
			// Uses the unexpanded last width, so the fill-to-edge expansion never counts as
			// overflow. With 240 of columns, a 35 row header and a width of 500, no bar is needed.
			int nTotalWidth = GetTotalColumnWidth(true);
			if(nTotalWidth == 0)
				return false;
				
			// add the row headers
			if(RowHeadersVisible)
				nTotalWidth += RowHeaderWidth;

			// account for the vertical scroll bar
			if(VertScrollBar.Visible)
				nTotalWidth += VertScrollBar.Width;

			return (nTotalWidth > this.Width);
		}

		#region IsXXXRow Helpers
		protected bool IsDataRow(int nRow)
		{
			// These helpers read the row-type cell, either by display position through GetRowType
			// or from a DataRow directly.
			return (this.GetRowType(nRow) == RowType.Data);
		}

		protected bool IsDataRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.Data);
		}

		protected bool IsDefaultNewRow(int nRow)
		{
			return (this.GetRowType(nRow) == RowType.DefaultNew);
		}

		protected bool IsDefaultNewRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.DefaultNew);
		}

		protected bool IsNewRow(int nRow)
		{
			return (this.GetRowType(nRow) == RowType.New);
		}

		protected bool IsNewRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.New);
		}

		protected bool IsUnmatchedRow(int nRow)
		{
			return (this.GetRowType(nRow) == RowType.Unmatched);
		}

		protected bool IsUnmatchedRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.Unmatched);
		}

		protected bool IsInvertibleRow(int nRow)
		{
			return (this.GetRowType(nRow) == RowType.Invertible);
		}

		protected bool IsInvertibleRow(DataRow dr)
		{
			return ((RowType)dr[ColumnName.RowType] == RowType.Invertible);
		}

		protected bool CanInsertRow()
		{
			//#271218 - Cannot insert a new row or a mover row
			if(mnContextMenuRow < 0)
				return false;

			// Insert is offered only when the clicked row is a Data or New row.
			return IsDataRow(mnContextMenuRow) || IsNewRow(mnContextMenuRow);
		}
		#endregion

		#region move and delete supporting methods

		protected bool CanMoveRows(int nFlag)
		{
			// Only Data and New rows count as movable. With none selected, the clicked row is
			// used. Up needs the first such row not to be at the top. Down needs the row just
			// after the last one to be a Data or New row too.
			ArrayList rows = GetSelectedRows();
			RemoveNonDataRows(rows);

			if(nFlag == 1)// move row up
			{
				int nIndex;
				if(rows.Count < 1)
					nIndex = this.mnContextMenuRow;//#271218
				else
					nIndex = this.GetIndex((DataRow)rows[0]);// get first row

				if(nIndex < 0)// user clicked on add-new or default, etc.. nIndex is then -1
					return false;

				if(!IsDataRow(nIndex) && !IsNewRow(nIndex))
					return false;

				nIndex--;// get previous row

				return (nIndex >= 0);
			}//else if
			else if(nFlag == 2)// move row down
			{
				int nIndex;
				if(rows.Count < 1)
					nIndex = this.mnContextMenuRow;//#271218
				else
					nIndex = this.GetIndex((DataRow)rows[rows.Count -1]);// get last row

				if(nIndex < 0)// user clicked on add-new or default, etc.. nIndex is then -1
					return false;
				
				if(!IsDataRow(nIndex) && !IsNewRow(nIndex))
					return false;

				nIndex++;// get next row

				return (IsDataRow(nIndex) || IsNewRow(nIndex));
			}//else if
			return false;
		}

		protected void MoveOrDeleteRows(int nFlag)
		{
			// The selected movable rows are used; if there are none, the clicked row is used and
			// the selection is not restored afterwards. Open comboboxes are hidden before the
			// table changes, and the flag picks up (1), down (2) or delete (3).
			ArrayList rows = GetSelectedRows();
			RemoveNonDataRows(rows);
			bool bHadSelectedRows = rows.Count > 0;
			if(rows.Count < 1 && mnContextMenuRow >= 0)
			{
				// Only the referenced row is to be moved
				System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
				DataView dvDataView = (DataView)cmCurrencyManager.List;
				rows.Add(dvDataView[this.mnContextMenuRow].Row);
			}

			if(rows.Count < 1)
				return;

			// hide any visible comboboxes
			if(TableStyles.Count > 0)
			{
				foreach(LookupGridColumn gc in TableStyles[0].GridColumnStyles)
					gc.HideCombobox();
			}

			if(nFlag == 1)
			{
				// Up: the rows are moved before the row just above the first one. With rows 3 and
				// 4 selected, the target is row 2, and positions 2 and 3 are selected again
				// afterwards.
				int nIndex = GetIndex((DataRow)rows[0]);// get first row
				nIndex--;// get previous row
				if(nIndex < 0)
					return;// LookupGrid_Facility.constValues - real constants, not movable

				DataRow drNext = GetRow(nIndex);
				mLookupTable.MoveRows(rows, drNext);

				if(bHadSelectedRows)
				{
					int nRowStart = nIndex;// this is the new index for the first moved row
					int nRowEnd = nRowStart + rows.Count;
					for(int i=nRowStart; i<nRowEnd; i++)
						this.Select(i);

					SynchronizeSelection();
				}
			}//if
			else if(nFlag == 2)
			{
				System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
				DataView dvDataView = (DataView)cmCurrencyManager.List;
				// Down: with rows 3 and 4 selected, the target is the row at position 6, which may
				// be null past the end. Positions 5 and 4 are then selected again, where the moved
				// rows are expected.
				int nIndex = GetIndex((DataRow)rows[rows.Count-1]);// get last row //#271218
				nIndex++;// get next row
				if(IsDataRow(nIndex-1) || IsNewRow(nIndex-1))
				{
					nIndex++;//#271218 - move down goes to next-next guys, only if current row is a Data row, or Add-new row
					DataRow drNext = GetRow(nIndex);
					mLookupTable.MoveRows(rows, drNext);
	
					if(bHadSelectedRows)
					{
						int nRowStart = nIndex - 1;// this is the new index for the last moved row
						int nRowEnd = nRowStart - rows.Count;
					
						for(int i=nRowStart; i>nRowEnd; i--)
							this.Select(i);

						SynchronizeSelection();
					}
				}//if
			}
			else if(nFlag == 3)// delete
			{
				mLookupTable.DeleteRows(rows);
			}
		}//method

		/// <summary>
		/// Filters the list in place. After a removal, i steps back so the element that shifted
		/// into slot i is checked too: with Data, Unmatched, Invertible, Data, the two middle
		/// entries are both removed.
		/// </summary>
		protected void RemoveNonDataRows(ArrayList rows)
		{
			for(int i=0; i<rows.Count; i++)
			{
				DataRow dr = (DataRow)rows[i];
				// #271218 - remove the new rows
				if(!this.IsDataRow(dr) && !IsNewRow(dr))
					rows.RemoveAt(i--);// at i-- beacause rows[i] is what we want to do a check on
			}
		}

		#endregion

		#region context menu and menu items

		/// <summary>
		/// 2000.12.03 this option automatically sizes all selected columns to fit
		/// </summary>
		protected void MenuItem_MaximizeHeadings(object sender, System.EventArgs e)
		{
			// Both Maximize items resize every column, to fit header text or cell text; they only
			// need the menu to have opened on a header.
			if(mnContextMenuColumn >= 0)
				SizeColumnToFit(false);
		}

		protected void MenuItem_MaximizeCells(object sender, System.EventArgs e)
		{
			if(mnContextMenuColumn >= 0)
				SizeColumnToFit(true);
		}

		protected void MenuItem_SizeColumnsEqually(object sender, System.EventArgs e)
		{
			if(ColumnCount < 2)
				return;
			// Splits the control width minus any row header evenly and drops the remainder. A
			// width of 520 with a 40 pixel row header and 3 columns gives 160 each.
			int nWidth = (this.Width - (RowHeadersVisible ? RowHeaderWidth : 0))/ColumnCount;
			foreach(DataGridColumnStyle def in TableStyles[0].GridColumnStyles)
				def.Width = nWidth;
		}


		protected void MenuItem_DeleteColumn(object sender, System.EventArgs e)
		{
			// Runs only when the menu opened on a column header; Delete Column is disabled on
			// popup in an output grid with one output column.
			if(mnContextMenuColumn >= 0)
				DeleteColumn(mnContextMenuColumn);
		}

		protected void MenuItem_DeleteColumnContents(object sender, System.EventArgs e)
		{
			if(mnContextMenuColumn >= 0)
			{
				// Clears the values of the column under the menu in the table, then clears the
				// column's combobox selection so it does not keep the old value.
				LookupGridColumn gc = (LookupGridColumn)this.TableStyles[0].GridColumnStyles[mnContextMenuColumn];
				mLookupTable.DeleteContents(gc.MappingName);
				gc.ClearComboboxSelection();
			}
		}

		protected void MenuItem_DeleteRow(object sender, System.EventArgs e)
		{
			this.MoveOrDeleteRows(3);// Delete Row
		}

		protected void MenuItem_DeleteCellContents(object sender, System.EventArgs e)
		{
			// The target is chosen in order: selected rows first, then every selected column, and
			// only then the single clicked cell. After clearing rows, the current cell's combobox
			// is cleared when the current row is one of those selected.
			ArrayList rows = this.GetSelectedRows();
			if(rows.Count > 0)
			{
				mLookupTable.DeleteContents(rows);
				
				// workaround since combobox display went blank and wouldn't display changes to constant value
				if(this.IsSelected(this.CurrentRowIndex))
				{
					DataGridCell dgc = this.CurrentCell;
					if(dgc.ColumnNumber >= 0 && dgc.ColumnNumber < this.ColumnCount)
					{
						DataGridTableStyle dgts = this.TableStyles[0];
						LookupGridColumn gc = (LookupGridColumn)dgts.GridColumnStyles[this.CurrentCell.ColumnNumber];
						gc.ClearComboboxSelection();
					}
				}//if
			}
			else
			{
				bool bfound = false;
				foreach(LookupGridColumn gc in TableStyles[0].GridColumnStyles)
				{
					if(gc.Selected)
					{
						mLookupTable.DeleteContents(gc.MappingName);
						gc.ClearComboboxSelection();
						bfound = true;
					}
				}//loop
				if(!bfound)
				{
					if(mnContextMenuColumn >= 0 && mnContextMenuRow >= 0)
					{
						System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
						DataView dvDataView = (DataView)cmCurrencyManager.List;
						LookupGridColumn gc = (LookupGridColumn)this.TableStyles[0].GridColumnStyles[mnContextMenuColumn];
						dvDataView[mnContextMenuRow].Row[gc.MappingName] = null;
						gc.ClearComboboxSelection();
					}
				}//if
			}

		}

		protected void MenuItem_InsertRow(object sender, System.EventArgs e)
		{
			if(mnContextMenuRow < 0)
				return;
			ArrayList rows = this.GetSelectedRows();
			System.Windows.Forms.CurrencyManager cmCurrencyManager = (System.Windows.Forms.CurrencyManager)this.BindingContext[this.DataSource, this.DataMember];
			DataView dvDataView = (DataView)cmCurrencyManager.List;
			// The new row is inserted relative to the clicked row. A previous row selection is
			// restored afterwards and copied to the buddy.
			DataRow dr = dvDataView[mnContextMenuRow].Row;

			mLookupTable.InsertNewRow(dr);
			if(rows.Count > 0)
			{
				// re-select the selected rows
				SelectRows(rows);
				SynchronizeSelection();
			}
		}//method

		protected void MenuItem_MoveRowUp(object sender, System.EventArgs e)
		{
			this.MoveOrDeleteRows(1);// Move Up
		}

		protected void MenuItem_MoveRowDown(object sender, System.EventArgs e)
		{
			this.MoveOrDeleteRows(2);// Move Down
		}

		protected void MenuItem_RangeSyntax(object sender, System.EventArgs e)
		{
			mHelpProvider.InvokeHelp("SpecifyValuesForLookupTables");
		}

		#endregion
		
		protected override bool ProcessCmdKey(ref Message msg, Keys keys)
		{
			// Special rows are unselected before the base class sees a Delete key. Tab on the last
			// column also moves the buddy's current cell to its first column in the same row. In
			// both cases the key still goes on to base processing.
			if ((keys & System.Windows.Forms.Keys.KeyCode) == System.Windows.Forms.Keys.Delete) 
			{
				if ((msg.Msg == WM_KEYDOWN)||(msg.Msg == WM_SYSKEYDOWN && Control.ModifierKeys == Keys.Alt)) 
				{	
					// we want to disallow 'Clear Contents' when deleting Default grid rows
					this.DeselectDefaultRows();
				} 
			}
			else if((keys & Keys.KeyCode) == Keys.Tab)
			{
				if(mBuddyGrid != null)
				{
					if(this.TableStyles.Count > 0 && this.TableStyles[0].GridColumnStyles.Count > 0)
					{
						System.Windows.Forms.DataGridCell dgcell = this.CurrentCell;
						if(dgcell.ColumnNumber == (this.TableStyles[0].GridColumnStyles.Count-1) && mBuddyGrid.ColumnCount > 0)
						{
							// wrap around to level 2 tolerance column
							mBuddyGrid.SetCurrentCell(this.CurrentCell.RowNumber, 0);
						}
					}
				}


			}
			return base.ProcessCmdKey (ref msg, keys);
		}

		/// <summary>
		/// Expands the last column and then updates the scroll bars, unless a width change
		/// elsewhere has IgnoreLayout set.
		/// </summary>
		private void LookupGrid_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			if(this.IgnoreLayout)
				return;

			this.ExpandLastColumnWidth();
			this.UpdateScrollbars();
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		#region Dispose Method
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
		#endregion
	}
}
