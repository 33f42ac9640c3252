/*
 * Shows a tooltip for the item under the mouse in a combo box's drop-down list. On the first
 * drop-down the list window is found through GetComboBoxInfo and wrapped in SubClassWnd, so its
 * messages reach DropDown_SubClassedWndProc. The list's first WM_SIZE gives the height that
 * DropDownbound needs. OnDrawItem records the highlighted item's index, mouse moves inside the
 * list show that item's IToolTipItem text, and m_iLastIndex keeps the same item from being shown
 * again. Closing the list, leaving it or losing focus hides the tooltip.
 */
namespace Autodesk.AutoCAD.Underlay
{
  using Autodesk.Internal.Windows;
  using System;
  using System.Drawing;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  public class ToolTipComboBox : ComboBox
  {
    [DllImport("user32", EntryPoint = "GetComboBoxInfo")]
    private static extern bool GetComboBoxInfo(IntPtr hwndCombo, ref COMBOBOXINFO info);

    [DllImport("user32", EntryPoint = "GetClientRect")]
    private static extern int GetClientRect(IntPtr hwnd, ref RECT lpRect);

    public const int WM_MOUSEMOVE = 0x0200;
    public const int WM_MOUSELEAVE = 0x02A3;
    public const int WM_KILLFOCUS = 0x0008;
    public const int WM_SIZE = 0x0005;  

    /// <summary>
    /// Cleanup
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_scListBox != null)
        {
          // Detaches the wrapper from the list window; the tooltip is checked through the field,
          // so disposal never creates one.
          m_scListBox.ReleaseHandle();
        }
          
        // close the tooltip
        if(_tooltip != null && _tooltip.IsOpen)
          _tooltip.Close(true);
      }

      base.Dispose(disposing);
    }
    
    public ControlToolTip Tooltip { 
      get {
        
        // Create tooltip lazily, rather than trying
        // to create tooltips for combo boxes which
        // may not need them.
        if( _tooltip == null )
          _tooltip = new ControlToolTip();
          
        return _tooltip; 
      }
      
      // Client can still set it if they want when creating
      // the control.
      set { _tooltip = value; }
    }
    
    public System.Drawing.Rectangle DropDownbound
    {
      get
      {
        // Computed once the list height is known, then cached; e.g. control height 21,
        // DropDownWidth 120 and list height 90 give (0, 21, 120, 90) in control client
        // coordinates, which is what MouseInDropDown compares against. Until then it stays empty
        // and MouseInDropDown is false.
        if (_dropDownbound.IsEmpty && m_bDropDownHeightReady)
        {
          _dropDownbound.X = 0;
          _dropDownbound.Y = this.Height;
          _dropDownbound.Width = this.DropDownWidth;
          _dropDownbound.Height = m_dropDownHeight;
        }
        return _dropDownbound;
      }
    }
    
    public ToolTipComboBox() 
    {
    }
      
    // HELPER METHODS
    
    /// <summary>
    /// Find handle to the dropdown of the combobox.
    /// </summary>
    public IntPtr GetDropDownHandle(System.Windows.Forms.ComboBox comboBox)
    {
      COMBOBOXINFO info = new COMBOBOXINFO();
      // cbSize must hold the structure size before the call; on failure Zero is returned and no
      // subclassing happens.
      info.cbSize = Marshal.SizeOf(info);
      if (GetComboBoxInfo(comboBox.Handle, ref info))
        return info.hwndList;
      else
        return IntPtr.Zero;
    }

    /// <summary>
    /// Create dropdown list window, override for sub-classing
    /// </summary>
    protected void SubClassDropDown()
    {
      this.DropDownWidth = this.Width;
      IntPtr hDropDownList = GetDropDownHandle(this);
      if (IntPtr.Zero != hDropDownList)
      {
        // This can run again on a later drop-down, so the previous wrapper is released before a
        // new one is attached.
        if (m_scListBox != null)
          m_scListBox.ReleaseHandle();
        m_scListBox = new SubClassWnd(hDropDownList, true);
        m_scListBox.SubClassedWndProc += new SubClassWnd.SubClassWndProcEventHandler(this.DropDown_SubClassedWndProc);
      }
    }

    /// <summary>
    /// To catch the message from the dropdown list window
    /// </summary>
    protected void DropDown_SubClassedWndProc(ref Message m)
    {
      switch (m.Msg)
      {
        case WM_SIZE:
          // Only the first WM_SIZE is measured; the client rectangle's bottom minus top becomes
          // the list height.
          if (null != m_scListBox && !m_bDropDownHeightReady)
          {
            RECT rc = new RECT();
            GetClientRect(m_scListBox.Handle, ref rc);
            this.m_dropDownHeight = rc.Bottom - rc.Top;
            this.m_bDropDownHeightReady = true;
          }
          break;
        case WM_MOUSEMOVE:
          if (MouseInDropDown())
            ShowListToolTip();
          else
            HideListToolTip(-1);
          break;
        case WM_KILLFOCUS:
        case WM_MOUSELEAVE:
          HideListToolTip(-1);
          break;
      }
    }
    protected bool MouseInDropDown()
    {
      return (this.DropDownbound.Contains(this.PointToClient(Cursor.Position)));
    }

    /// <summary>
    /// record the selected item's index
    /// </summary>
    protected override void OnDrawItem(DrawItemEventArgs e)
    {
      // An item drawn as selected outside the edit portion is the highlighted list row, and its
      // index is what ShowListToolTip uses.
      if(((e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit) &&
          ((e.State & DrawItemState.Selected) == DrawItemState.Selected))    
        this.m_iNewIndex = e.Index;
      
      base.OnDrawItem(e);
    }

    /// <summary>
    /// OnDropDown
    /// </summary>
    protected override void OnDropDown(EventArgs e)
    {
      // m_heightSum stays 0 until some IToolTipItem reports a height, so without such items the
      // list is subclassed again on each drop-down; otherwise DropDownHeight becomes the sum, e.g.
      // three items of height 20 give 60.
      if (0 == this.m_heightSum)
      {
        SubClassDropDown();
        foreach (object item in this.Items)
        {
          if (item is IToolTipItem)
            m_heightSum += ((IToolTipItem)item).Height;
        }
        if (m_heightSum > 0)
          this.DropDownHeight = m_heightSum;
      }
      base.OnDropDown(e);
    }

    /// <summary>
    /// Close Tooltip
    /// </summary>
    protected override void OnDropDownClosed(EventArgs e)
    {
      this.HideListToolTip(-1);
      base.OnDropDownClosed (e);
      // Focus goes back to the combo box once the list has closed.
      this.Focus();
    }

    protected void ShowListToolTip()
    {
      // Nothing happens while the highlighted index is unchanged; an item that is not an
      // IToolTipItem leaves m_iLastIndex as it was.
      if (m_iNewIndex != m_iLastIndex)
      {
        if (-1 != m_iNewIndex)
        {
          IToolTipItem item = this.Items[m_iNewIndex] as IToolTipItem;
          if(item != null)
          {
            string strText = item.ToolTipText;
            // There is no tooltip for the row under the mouse, hide the
            // current tooltip, if current tooltip belongs to a row with
            // ToolTip text.
            if (String.IsNullOrEmpty(strText))
              this.HideListToolTip(m_iNewIndex);
            else
            {
              this.Tooltip.Content = strText;
              this.Tooltip.Show();
            }
            this.m_iLastIndex = this.m_iNewIndex;
          }
        }
        else
          this.HideListToolTip(-1);
      }
    }
    protected void HideListToolTip(int iItem)
    {
      // Reading Tooltip creates one if none exists; only an open tooltip is closed and only then
      // is the index recorded, and -1 lets the next highlighted item show even if it was the last
      // one shown.
      if(this.Tooltip.IsOpen)
      {
        this.Tooltip.Close(true);
        this.m_iLastIndex = iItem;
      }
    }

    protected enum ComboBoxButtonState
    {
      STATE_SYSTEM_NONE = 0,
      STATE_SYSTEM_INVISIBLE = 0x00008000,
      STATE_SYSTEM_PRESSED = 0x00000008,
    }

    [StructLayout(LayoutKind.Sequential)]
    protected struct COMBOBOXINFO
    {
      /// <summary>
      /// Sequential layout keeps these fields in the order the native GetComboBoxInfo call fills
      /// them.
      /// </summary>
      public int cbSize;
      public RECT rcItem;
      public RECT rcButton;
      public ComboBoxButtonState stateButton;
      public IntPtr hwndCombo;
      public IntPtr hwndEdit;
      public IntPtr hwndList;
    }
      
    [StructLayout(LayoutKind.Sequential)]
    protected struct RECT
    {
      public int Left;
      public int Top;
      public int Right;
      public int Bottom;
    }
    /// <summary>
    /// -1 means no item; m_iNewIndex comes from OnDrawItem and m_iLastIndex is the item whose
    /// tooltip was last handled.
    /// </summary>
    private int m_iLastIndex=-1;
    private int m_iNewIndex=-1;
    private SubClassWnd m_scListBox;
    // Do not use any of these directly.
    private Autodesk.Internal.Windows.ControlToolTip _tooltip;
    private System.Drawing.Rectangle _dropDownbound = new System.Drawing.Rectangle();  
    private bool m_bDropDownHeightReady=false;
    private int m_dropDownHeight=0;
    private int m_heightSum=0;
  }
}
