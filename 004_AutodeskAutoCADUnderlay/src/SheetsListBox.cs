using System;
using System.Windows.Forms;
using System.Drawing;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Internal.Windows;

namespace Autodesk.AutoCAD.Underlay
{
  // Summary:
  //     The custom ListBox type for Attach Raster File Dialog.
  internal class SheetsListBox : ListBox
  {
    // Summary:
    //     The ListBox row data.
    //     This class is the data unit of one row item for the underlay all|0 sheet list.
    private class LBRowData
    {
      // Summary:
      //     Constructs a LBRowData.
      //
      // Parameters:
      //   firstIndex:
      //     The first sheet index to set.
      //
      //   counts:
      //     The number of items need show for this row.
      public LBRowData(int firstIndex, int counts)
      {
        FirstIndex = firstIndex;

        // A row never holds more than LBSizeColumnsCount images; the caller passes all remaining
        // sheets, e.g. 7 sheets from index 6 give 1 image, from index 3 give 3.
        if (counts > LBSizeColumnsCount)
        {
          counts = LBSizeColumnsCount;
        }
        ImageCount = counts;
        Images = new Bitmap[ImageCount];
      }

      // Summary:
      //     The count of sheet image.
      public int ImageCount { get; private set; }

      // Summary:
      //     The first sheet index of this row.
      public int FirstIndex { get; private set; }

      // Summary:
      //     The images this row shows, loaded on demand.
      private Bitmap[] Images { get; set; }

      // Summary:
      //     The underlay's sheets.
      public static UnderlaySheets SheetItems { get; set; }

      // Summary:
      //     Gets one sheet thumbnail.
      //
      // Parameters:
      //   index:
      //     The index needs get image.
      //
      // Returns:
      //     An image, or null if there's no thumbnail image.
      public Bitmap GetSubImage(int index)
      {
        if (index < 0 || index >= ImageCount)
        {
          return null;
        }

        if (Images[index] != null)
        {
          return Images[index];
        }

        int firstIndex = FirstIndex + index;
        // SheetItems is static and shared by every row, so it must be set before rows are drawn.
        if (SheetItems == null || firstIndex >= SheetItems.Count)
        {
          return null;
        }

        // A sheet whose thumbnail read throws is cached as null and asked for again on the next
        // draw.
        try
        {
          Images[index] = SheetItems[firstIndex].Thumbnail;
        }
        catch (Autodesk.AutoCAD.Runtime.Exception)
        {
          Images[index] = null;
        }
        return Images[index];
      }

      // Summary:
      //     Returns the class string.
      //
      // Returns:
      //     The string "LBRowData".
      public override string ToString()
      {
        return "LBRowData";
      }
    }


    // Summary:
    //     Show modes enum.
    //
    // Members:
    //   ekText: Show file Name.
    //
    //   ekThumbnail: Show file thumbnail with Sheet Index prefix.
    public enum ShowModes
    {
      ekText,
      ekThumbnail
    }

    // Summary:
    //     Full size Listbox size (sizes in pixel).
    public static Size LBFullSize
    {
      get
      {
        // Width is 3 cells plus a 2 pixel border plus the scroll bar: 62*3+2+18 = 206; height is 3
        // rows of 76 = 228.
        return new Size(CellSize.Width * LBSizeColumnsCount + 2 + ScrollWidth, (CellSize.Height + 2) * LBSizeRowsCount);
      }
    }

    // Summary:
    //     ParamCellSize of a cell of(sizes in pixel).
    public static Size CellSize = new Size(62, 74);

    // Summary:
    //     The image size of a cell(sizes in pixel).
    public static Size ImageSize = new Size(60, 60);

    // Summary:
    //     The index count size(sizes in pixel).
    public static Size SheetIndexSize = new Size(60, 12);

    // Summary:
    //     Listbox column count.
    public static int LBSizeColumnsCount = 3;   // Having 3 thumbnail per row

    // Summary:
    //     Listbox row count.   
    public static int LBSizeRowsCount = 3;     // Having 3 rows (3x3 cells) in listbox

    // Summary:
    //     The list box scroll bar width.   
    public static int ScrollWidth = 18;         //Listbox's scrollbar width

    public SheetsListBox() : base()
    {
      ShowMode = ShowModes.ekText;
    }


    // Summary:
    //     Gets the show mode for listbox.
    public ShowModes ShowMode { get; private set; }

    // Summary:
    //     The sheets selection states.
    public bool[] SheetsSelectionStates { get; private set; }

    // Summary:
    //     The count of sheets of the listbox.
    public int SheetCount { get; private set; }

    // Summary:
    //     The count of selected sheets.
    public int SelectedCount { get; private set; }

    // Summary:
    //     Gets the rows.
    public int Rows { get; private set; }
    
    // Summary:
    //     Gets columns.
    public int Columns { get; private set; }

    // Summary:
    //     Gets a value indicating whether the (Left)Ctrl key is pressed or unpressed.
    //     Set by KeyDown/KeyUp event.
    private bool IsCtrlSelecting { get; set; }

    // Summary:
    //     Gets a value indicating whether the (Left)Shift key is pressed or unpressed.
    //     Set by KeyDown/KeyUp event.
    private bool IsShiftSelecting { get; set; }

    // Summary:
    //     Gets the index to start Shift selecting. Default : 0.
    private int ShiftIndexStart { get; set; }

    // Summary:
    //     The underlay sheet set to support thumbnail.
    //     Initialized when setting the DataSource.
    protected UnderlaySheets SheetItems { get; private set; }

    // Summary:
    //     Clean up SheetsListBox.
    public void Clear()
    {
      ShowMode = ShowModes.ekText;
      SheetCount = 0;
      SelectedCount = 0;
      Rows = 0;
      Columns = 0;
      SheetsSelectionStates = null;
      IsCtrlSelecting = false;
      IsShiftSelecting = false;
      ShiftIndexStart = 0;
      SheetItems = null;
      // Items cannot be cleared while a DataSource is bound, so the binding is dropped instead.
      if (DataSource != null)
      {
        DataSource = null;
      }
      else
      {
        Items.Clear();
      }
    }

    // Summary:
    //     Gets the data source.
    protected new Object DataSource
    {
      get
      {
        return base.DataSource;
      }
      set
      {
        base.DataSource = value;
      }
    }

    // Summary:
    //     Performs a data-binding which the sheets with thumbnails. Must used after query underlay sheets.
    //
    // Parameters:
    //   showMode:
    //     The showmode you want to show. Now support the names or thumbnails.
    //
    //   sheets:
    //     The UnderlaySheets get from UnderlayReference.
    public void SetDataSource(ShowModes showMode, UnderlaySheets sheets)
    {
      try
      {
        // Clear resets ShowMode to text, so the mode is set again afterwards.
        Clear();
        if (sheets == null)
        {
          ShowMode = ShowModes.ekText;
        }
        else
        {
          ShowMode = showMode;
        }

        // With null sheets, the Count read below throws and the catch clears the list.
        SheetsListBox.LBRowData.SheetItems = SheetItems = sheets;
        SheetCount = SheetItems.Count;
        SheetsSelectionStates = new bool[SheetCount];
        // The first sheet starts selected; an empty sheet set throws here and the list is left
        // cleared.
        SheetsSelectionStates[0] = true;
        ShiftIndexStart = 0;
        SelectedCount = 1;
        // Rows counts only full rows, e.g. 7 sheets give 2, though 3 rows are added below.
        Rows = SheetCount / LBSizeColumnsCount;
        // Columns is the sheet count capped at 3, e.g. 2 sheets give 2 columns, 5 give 3.
        Columns = SheetCount > (LBSizeColumnsCount - 1) ? LBSizeColumnsCount : SheetCount;

        if (ShowModes.ekText == ShowMode)
        {
          string[] strs = new string[SheetItems.Count];
          for (int i = 0; i < SheetItems.Count; ++i)
          {
            strs[i] = SheetItems[i].Name;
          }
          DataSource = strs;
          DrawMode = DrawMode.Normal;
        }
        else if (ShowMode == ShowModes.ekThumbnail)
        {
          this.DrawMode = DrawMode.OwnerDrawFixed;
          // Each row is one cell high plus 2 pixels for the border, matching LBFullSize.
          this.ItemHeight = CellSize.Height + 2;
          this.HorizontalScrollbar = false;

          // Each list item is one row of up to 3 thumbnails starting at sheet i.
          for (int i = 0; i < SheetCount; i = i + LBSizeColumnsCount)
          {
            LBRowData row = new LBRowData(i, SheetCount - i);
            Items.Add(row);
          }
        }
      }
      catch (System.Exception)
      {
        Clear();
        this.Refresh();
      }
    }

    // Summary:
    //     Raises the System.Windows.Forms.ListBox.DrawItem event.
    //
    // Parameters:
    //   e:
    //     A System.Windows.Forms.DrawItemEventArgs that contains the event data.
    protected override void OnDrawItem(DrawItemEventArgs e)
    {
      if (ShowMode == ShowModes.ekThumbnail)
      {
        int index = e.Index;
        LBRowData rowItem = Items[index] as LBRowData;
        Rectangle cellRect = e.Bounds;
        // The cell is inset 1 pixel, the image a further pixel, and the sheet number strip sits
        // just below the 60 pixel image.
        cellRect.Size = CellSize;
        cellRect.X += 1;
        cellRect.Y += 1;
        Rectangle imageRect = cellRect;
        imageRect.X += 1;
        imageRect.Y += 1;
        imageRect.Size = ImageSize;
        Rectangle indexRect = imageRect;
        indexRect.Size = SheetIndexSize;
        indexRect.Y += (ImageSize.Height);
        SolidBrush brush = new SolidBrush(SystemColors.ActiveBorder); // The default color, must overrided in next codes when necessarily.

        for (int subIndex = 0; subIndex < rowItem.ImageCount; subIndex++)
        {
          // Sheet index of this cell: row index times 3 plus the column.
          int realCellIndex = index * LBSizeColumnsCount + subIndex;
          Bitmap image = rowItem.GetSubImage(subIndex);
          if (image != null)
          {
            e.Graphics.DrawImage(image, imageRect);
          }

          if (SheetsSelectionStates[realCellIndex])
          {
            brush.Color = Color.SkyBlue;
          }
          else
          {
            brush.Color = SystemColors.Control;
          }

          e.Graphics.FillRectangle(brush, indexRect);

          brush.Color = Color.Black;
          // Sheet numbers are shown 1 based.
          string str = (rowItem.FirstIndex + 1 + subIndex).ToString();
          Size size = TextRenderer.MeasureText(str, e.Font);
          Rectangle fontRect = indexRect;
          int widthDiff = indexRect.Width - size.Width;
          // Text wider than the strip is clipped to the strip width and left aligned rather than
          // centred off the left edge.
          if (widthDiff < 0)
          {
            widthDiff = 0;
            size.Width = indexRect.Width;
          }
          fontRect.X += widthDiff / 2;
          fontRect.Size = size;
          e.Graphics.DrawString(str, e.Font, brush, fontRect);

          if (SheetsSelectionStates[realCellIndex])
          {
            // Draws one inner highlight frame 1 pixel inside the cell border.
            for (int i = 1; i < 2; ++i)
            {
              e.Graphics.DrawRectangle(Pens.SkyBlue, cellRect.X + i, cellRect.Y + i, cellRect.Width - 2 * i, cellRect.Height - 2 * i);
            }
          }

          e.Graphics.DrawRectangle(Pens.Black, cellRect);

          cellRect.X += (CellSize.Width);
          imageRect.X += (CellSize.Width);
          indexRect.X += (CellSize.Width);
        }
        brush.Dispose();
      }
      // Called in both modes after custom drawing so DrawItem handlers still run.
      base.OnDrawItem(e);
    }

    protected int GetSheetIndexFromPoint(Point mouseLocation)
    {
      if (ShowMode != ShowModes.ekThumbnail)
      {
        return -1;
      }

      int lbNo = IndexFromPoint(mouseLocation);
      // Clicks right of the last filled column are outside any cell.
      if (lbNo == -1 || mouseLocation.X >= (CellSize.Width * Columns))
      {
        return -1;
      }

      // Column from the X pixel, e.g. X 0..61 gives 0, 62..123 gives 1, 124..185 gives 2.
      int cellNo = mouseLocation.X / CellSize.Width;  // Which column did the click
      int sheetIndex = lbNo * LBSizeColumnsCount + cellNo;     // Find index to Sheet names using cell number

      // A point in an empty cell of the last row maps past the last sheet and gives -1.
      if (sheetIndex < SheetCount)
        return sheetIndex;

      return -1;
    }

    /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.MouseMove"/> event.</summary>
    /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data. </param>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      if (ToolTipEnable && (ShowModes.ekThumbnail == ShowMode) && (null != Tooltip))
      {
        int index = GetSheetIndexFromPoint(e.Location);
        if (-1 != index)
        {
          // The tooltip is reopened only when the pointer moves to a different sheet, which stops
          // flicker.
          if (index != _indexTooltipLast)
          {
            string strTip = SheetItems[index].Name;
            if (Tooltip.IsOpen)
            {
              Tooltip.Close(true);
            }
            Tooltip.Content = strTip;
            Tooltip.Show();
          }
        }
        else if (Tooltip.IsOpen)
        {
          // Closed only when over a row but not over a sheet; outside all rows it stays open until
          // MouseLeave.
          int indexLB = IndexFromPoint(e.Location);
          if(-1 != indexLB)
          {
            Tooltip.Close(true);
          }
        }
        _indexTooltipLast = index;
      }
      
      base.OnMouseMove(e);
    }

    private int _indexTooltipLast = -1;

    /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.MouseLeave"/> event.</summary>
    /// <param name="e">A <see cref="T:System.EventArgs"/> containing the event data.</param>
    protected override void OnMouseLeave(EventArgs e)
    {
      if ((null != Tooltip) && Tooltip.IsOpen)
      {
        Tooltip.Close(true);
      }
      // Reset so the same sheet shows its tooltip again on re-entry.
      _indexTooltipLast = -1;
      base.OnMouseLeave(e);
    }

    // Summary:
    //     The UnderlaySheets Tooltip.
    public ControlToolTip Tooltip
    {
      get
      {
        // Created lazily, and only while tooltips are enabled; otherwise null may be returned.
        if (ToolTipEnable && (null == _tooltip))
        {
          _tooltip = new ControlToolTip();
          _tooltip.SetToolTipForChildItems(this);
        }
        return _tooltip;
      }
      set
      {
        _tooltip = value;
      }
    }

    // Summary:
    //     Whether the tooltip enable.
    public bool ToolTipEnable { get; set; }

    private ControlToolTip _tooltip; 

    /// <summary>Raises the <see cref="E:System.Windows.Forms.Control.MouseClick"/> event.</summary>
    /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data. </param>
    protected override void OnMouseClick(MouseEventArgs e)
    {
      if (ShowModes.ekThumbnail == ShowMode)
      {
        int index = GetSheetIndexFromPoint(e.Location);
        if (-1 == index)
        {
          return;
        }

        // Shift selects exactly the range between the anchor and the clicked sheet and deselects
        // everything else.
        if (IsShiftSelecting)
        {
          int startIndex = Math.Min(ShiftIndexStart, index);
          int endIndex = Math.Max(ShiftIndexStart, index);
          for (int i = 0; i < startIndex; ++i)
          {
            SetSheetSelected(i, false);
          }
          for (int i = startIndex; i <= endIndex; ++i)
          {
            SetSheetSelected(i, true);
          }
          for (int i = endIndex + 1; i < SheetCount; ++i)
          {
            SetSheetSelected(i, false);
          }
        }
        else if (IsCtrlSelecting)
        {
          // With Ctrl, the only selected sheet cannot be toggled off, so at least one sheet stays
          // selected.
          if (1 == SelectedCount)
          {
            int i = 0;
            for (; i < SheetsSelectionStates.Length; ++i)  // Find the only selected sheet index
            {
              if (SheetsSelectionStates[i])
              {
                break;
              }
            }

            if (index != i)    // If did not select the only one, then change it.
            {
              SetSheetSelected(index, !SheetsSelectionStates[index]);
            }
          }
          else
          {
            SetSheetSelected(index, !SheetsSelectionStates[index]);
          }

          // A Ctrl click moves the Shift anchor to the clicked sheet.
          ShiftIndexStart = index;
        }
        else
        {
          SelectSingleSheet(index);
        }
      }
      base.OnMouseClick(e);
    }

    // Summary:
    //     Selects only one sheet index.
    //
    // Parameters:
    //   index:
    //     The index of the sheet.
    private void SelectSingleSheet(int index)
    {
      if (ShowMode != ShowModes.ekThumbnail || index < 0 || index >= SheetCount)
      {
        return;
      }

      // Selecting first and then clearing the rest keeps a selected sheet at every step.
      SetSheetSelected(index, true);
      for (int i = 0; i < SheetsSelectionStates.Length; ++i)
      {
        if (i != index)
        {
          SetSheetSelected(i, false);
        }
      }
      // Set directly because SetSheetSelected only counts while Ctrl or Shift is held.
      SelectedCount = 1;
      ShiftIndexStart = index;
    }

    // Summary:
    //     Sets the sheet select state this index.
    //
    // Parameters:
    //   index:
    //     The index of the sheet.
    //
    //   bSelect:
    //     Whether this index is selected.
    private void SetSheetSelected(int index, bool bSelect)
    {
      if (ShowMode != ShowModes.ekThumbnail)
      {
        return;
      }
      // The index is not range checked; callers must pass 0 to SheetCount-1.
      bool bSelectOld = SheetsSelectionStates[index];
      if (bSelect != bSelectOld)
      {
        SheetsSelectionStates[index] = bSelect;
        // Counts change only during Ctrl or Shift selection; plain selection resets SelectedCount
        // itself.
        if (IsCtrlSelecting || IsShiftSelecting)
        {
          if (bSelect)
          {
            ++SelectedCount;
          }
          else
          {
            --SelectedCount;
          }
        }
        RePaintSheet(index);
      }
    }

    // Summary:
    //     Repaints sheet index.
    //
    // Parameters:
    //   index:
    //     The index of the sheet.
    private void RePaintSheet(int index)
    {
      int rowIndex = index / LBSizeColumnsCount;
      // Repaints the whole row holding the sheet, and only when it is visible.
      Rectangle rect = GetItemRectangle(rowIndex);
      if (rect.IntersectsWith(this.ClientRectangle))
      {
        this.Invalidate(rect);
        // Update paints at once so the selection shows during loops over many sheets.
        this.Update();
      }
    }

    // Summary:
    //     To handle the key down operation for shift and ctrl selecting(under thumbnail view).
    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (ShowModes.ekThumbnail == ShowMode)
      {
        switch (e.KeyCode)
        {
          case Keys.ShiftKey:
            // Shift overrides Ctrl, so a Shift click does a range selection even with Ctrl held.
            IsShiftSelecting = true;
            IsCtrlSelecting = false;
            break;

          case Keys.ControlKey:
            IsCtrlSelecting = true;
            break;

          case Keys.A:
            if (!e.Control)
            {
              break;
            }
            // Ctrl+A runs while Ctrl is held, so SetSheetSelected adds to SelectedCount for each
            // newly selected sheet.
            for (int i = 0; i < SheetCount; ++i)
            {
              SetSheetSelected(i, true);
            }
            break;

          case Keys.Up:
            // Arrows move a single selection from the anchor; moves past the first or last sheet
            // are ignored by SelectSingleSheet.
            SelectSingleSheet(ShiftIndexStart - LBSizeColumnsCount);
            break;

          case Keys.Down:
            SelectSingleSheet(ShiftIndexStart + LBSizeColumnsCount);
            break;

          case Keys.Left:
            // Left and Right stop at the row edges instead of wrapping to the next row, e.g. index
            // 3 does not move Left to 2.
            if ((ShiftIndexStart) % LBSizeColumnsCount != 0)
            {
              SelectSingleSheet(ShiftIndexStart - 1);
            }
            // Marked handled so the base ListBox does not also move its own selection.
            e.Handled = true;
            break;

          case Keys.Right:
            if ((ShiftIndexStart + 1) % LBSizeColumnsCount != 0)
            {
               SelectSingleSheet(ShiftIndexStart + 1);
            }
            e.Handled = true;
            break;
        }
      }
      base.OnKeyDown(e);
    }

    // Summary:
    //     To handle the key up operation for shift and ctrl selecting(under thumbnail view).
    protected override void OnKeyUp(KeyEventArgs e)
    {
      if (ShowModes.ekThumbnail == ShowMode)
      {
        if (e.KeyCode == Keys.ShiftKey)
        {
          IsShiftSelecting = false;
          IsCtrlSelecting = false;
        }
        else if (e.KeyCode == Keys.ControlKey)  // No Shift and Ctrl Selection
        {
          IsCtrlSelecting = false;
        }
      }
      base.OnKeyUp(e);
    }
  }
}
